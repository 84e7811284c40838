/*
 * Declares the advapi32 and kernel32 entry points, constants and structure layouts that IvlSecDesc
 * uses to read and rebuild a key container's DACL, plus CryptoAPI context and SID calls. Structs
 * use sequential layout so their fields line up with the native ones, and each enum or constant
 * holds the native value. The calls declared with SetLastError report failure by returning false,
 * with the cause read through Marshal.GetLastWin32Error. GetExplicitEntriesFromAcl and
 * SetEntriesInAcl instead return the error code itself, where zero means success.
 */
using System;
using System.Runtime.InteropServices;

namespace NordaTro
{
	/// <summary>
	/// Windows declarations (advapi32, kernel32) for the key container and its security descriptor.
	/// </summary>
	internal class WinUmc
	{
		public enum CRYPT_PROVIDER_TYPES : uint
		{
			PROV_RSA_FULL = 1,
			PROV_RSA_SIG = 2,
			PROV_DSS = 3,
			PROV_RSA_SCHANNEL = 12,
			PROV_DSS_DH = 13,
			PROV_RSA_AES = 24
		}

		/// <summary>
		/// Flag values meant to be combined with |; CRYPT_VERIFYCONTEXT occupies the top four bits.
		/// </summary>
		[Flags]
		public enum CRYPT_CONTEXT_CONTROL : uint
		{
			CRYPT_NEWKEYSET = 0x00000008,
			CRYPT_DELETEKEYSET = 0x00000010,
			CRYPT_MACHINE_KEYSET = 0x00000020,
			CRYPT_SILENT = 0x00000040,
			CRYPT_VERIFYCONTEXT = 0xF0000000
		}

		public enum CRYPT_PARAM_TYPE : uint
		{
			CRYPT_PT_SD = 8		//PP_KEYSET_SEC_DESCR
		}

		/// <summary>
		/// The bits passed to a call select which parts of a descriptor are read or written;
		/// IvlSecDesc asks for DACL_SECURITY_INFORMATION alone.
		/// </summary>
		[Flags]
		public enum SECURITY_INFORMATION : uint
		{
			OWNER_SECURITY_INFORMATION = 0x00000001,
			GROUP_SECURITY_INFORMATION = 0x00000002,
			DACL_SECURITY_INFORMATION = 0x00000004,
			SACL_SECURITY_INFORMATION = 0x00000008
		}

		public enum TRUSTEE_FORM : uint
		{
			TRUSTEE_IS_SID = 0,
			TRUSTEE_IS_NAME = 1,
			TRUSTEE_BAD_FORM = 2,
			TRUSTEE_IS_OBJECTS_AND_SID = 3,
			TRUSTEE_IS_OBJECTS_AND_NAME = 4
		}

		/// <summary>
		/// Raw values for EXPLICIT_ACCESS fields, which are declared as uint rather than as enums.
		/// </summary>
		public const uint TRUSTEE_IS_UNKNOWN = 0;
		public const uint GRANT_ACCESS = 1;
		public const uint NO_INHERITANCE = 0;
		public const uint GENERIC_READ = 0x80000000;

		/// <summary>
		/// ptstrName holds a SID pointer when TrusteeForm is TRUSTEE_IS_SID and a string pointer
		/// when it is TRUSTEE_IS_NAME; DropSidFromAcl compares it as a SID only in the first case.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct TRUSTEE
		{
			public IntPtr pMultipleTrustee;
			public uint MultipleTrusteeOperation;
			public uint TrusteeForm;
			public uint TrusteeType;
			public IntPtr ptstrName;
		}

		/// <summary>
		/// IvlSecDesc walks native arrays of this struct using Marshal.SizeOf as the stride, so
		/// field order and types must match the native EXPLICIT_ACCESS exactly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct EXPLICIT_ACCESS
		{
			public uint grfAccessPermissions;
			public uint grfAccessMode;
			public uint grfInheritance;
			public TRUSTEE Trustee;
		}

		/// <summary>
		/// CharSet.Unicode makes the runtime bind the W form of the function, so container and
		/// provider names are passed as UTF-16.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CryptAcquireContext(out IntPtr phProv, string pszContainer, string pszProvider, CRYPT_PROVIDER_TYPES dwProvType, CRYPT_CONTEXT_CONTROL dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptSetProvParam(IntPtr hProv, uint dwParam, IntPtr pbData, uint dwFlags);

		/// <summary>
		/// With pbData zero, the needed byte count comes back in pdwDataLen, which IvlSecDesc uses
		/// to size its buffer.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, int bDaclPresent, IntPtr pDacl, int bDaclDefaulted);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool GetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, out int bDaclPresent, out IntPtr pDacl, out int bDaclDefaulted);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool AllocateAndInitializeSid(IntPtr pIdentifierAuthority, byte nSubAuthorityCount,
			uint dwSubAuthority0, uint dwSubAuthority1, uint dwSubAuthority2, uint dwSubAuthority3,
			uint dwSubAuthority4, uint dwSubAuthority5, uint dwSubAuthority6, uint dwSubAuthority7, out IntPtr pSid);

		[DllImport("advapi32.dll")]
		public static extern int IsValidSid(IntPtr pSid);

		[DllImport("advapi32.dll")]
		public static extern bool EqualSid(IntPtr pSid1, IntPtr pSid2);

		/// <summary>
		/// These return pointers into the SID itself, one to the byte count and one to a single
		/// uint sub-authority, rather than the values.
		/// </summary>
		[DllImport("advapi32.dll")]
		public static extern IntPtr GetSidSubAuthorityCount(IntPtr pSid);

		[DllImport("advapi32.dll")]
		public static extern IntPtr GetSidSubAuthority(IntPtr pSid, uint nSubAuthority);

		[DllImport("advapi32.dll")]
		public static extern IntPtr FreeSid(IntPtr pSid);

		/// <summary>
		/// W entry points; the list and the new ACL they return are freed with LocalFree, as
		/// IvlSecDesc.Dispose does.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "GetExplicitEntriesFromAclW")]
		public static extern uint GetExplicitEntriesFromAcl(IntPtr pacl, out uint pcCountOfExplicitEntries, out IntPtr pListOfExplicitEntries);

		[DllImport("advapi32.dll", EntryPoint = "SetEntriesInAclW")]
		public static extern uint SetEntriesInAcl(int cCountOfExplicitEntries, EXPLICIT_ACCESS[] pListOfExplicitEntries, IntPtr OldAcl, out IntPtr NewAcl);

		[DllImport("kernel32.dll")]
		public static extern IntPtr LocalFree(IntPtr hMem);
	}
}
