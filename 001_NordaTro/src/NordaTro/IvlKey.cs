/*
 * Holds a CryptoAPI provider handle for a named machine key container and gives read and write
 * access to that container's security descriptor. The constructor acquires the handle, the
 * IvlSecDesc property builds a descriptor object from it on first use, and SaveSecDesc writes that
 * object's DACL back. Dispose releases the descriptor before the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.AccessControl;

namespace NordaTro
{
	/// <summary>
	/// UMC Key class
	/// </summary>
	internal class IvlKey : IDisposable
	{
		IvlSecDesc m_IvlSecDesc;

		public IvlSecDesc IvlSecDesc
		{
			get 
			{
				// Created from the provider handle on first access, then cached.
				if (m_IvlSecDesc == null)
					m_IvlSecDesc = new IvlSecDesc(m_ipProvider);
				return m_IvlSecDesc;
			}
		}

		IntPtr m_ipProvider = IntPtr.Zero;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="key">name of the container</param>
		public IvlKey(string key)
		{
			// CRYPT_SILENT suppresses any UI, and no create flag is passed, so a container that
			// cannot be opened makes the constructor throw.
			if (!WinUmc.CryptAcquireContext(
				out m_ipProvider, 
				key, 
				"Microsoft Enhanced Cryptographic Provider v1.0",
				WinUmc.CRYPT_PROVIDER_TYPES.PROV_RSA_FULL, 
				(WinUmc.CRYPT_CONTEXT_CONTROL.CRYPT_MACHINE_KEYSET | WinUmc.CRYPT_CONTEXT_CONTROL.CRYPT_SILENT)))
			{
				throw new Exception("IvlKey Constructor");
			}
		}

		public void Dispose()
		{
			if (m_IvlSecDesc != null)
			{
				m_IvlSecDesc.Dispose();
				m_IvlSecDesc = null;
			}

			if (m_ipProvider != IntPtr.Zero)
			{
				// The handle is cleared even when the release fails, so a second Dispose does not
				// try again.
				if (!WinUmc.CryptReleaseContext(m_ipProvider, 0))
				{
					m_ipProvider = IntPtr.Zero;
					throw new Exception("CryptReleaseContext");
				}
			}
			m_ipProvider = IntPtr.Zero;
		}

		/// <summary>
		/// Save the security descriptor that is currently 
		/// associated with this object  
		/// </summary>
		public void SaveSecDesc()
		{
			// The descriptor only points at IvlAcl's DACL memory, which must stay valid until
			// CryptSetProvParam returns.
			IntPtr ipSecDesc = Marshal.AllocHGlobal(1000);
			try
			{
				if (!WinUmc.InitializeSecurityDescriptor(
					ipSecDesc,
					1	//WINUMC_SECURITY_DESCRIPTOR_REVISION
					))
				{
					throw new Exception("InitializeSecurityDescriptor Error: " + Marshal.GetLastWin32Error().ToString());
				}

				if (!WinUmc.SetSecurityDescriptorDacl(
					ipSecDesc,
					1, //true,   // fDaclPresent flag   
					IvlSecDesc.IvlAcl.m_ipACL,
					0    //false   // not a default DACL 
					))
				{
					throw new Exception("SetSecurityDescriptorDacl Error: " + Marshal.GetLastWin32Error().ToString());
				}
				// DACL_SECURITY_INFORMATION applies only the DACL to the container.
				if (!WinUmc.CryptSetProvParam(
					m_ipProvider,
					(uint)WinUmc.CRYPT_PARAM_TYPE.CRYPT_PT_SD,
					ipSecDesc,
					(uint)WinUmc.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION
					))
				{
					throw new Exception("CryptSetProvParam failed: " + Marshal.GetLastWin32Error().ToString());
				}
			}
			finally
			{
				Marshal.FreeHGlobal(ipSecDesc);
			}
		}

	}
}
