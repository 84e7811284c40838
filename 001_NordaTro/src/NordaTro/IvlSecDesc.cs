/*
 * Reads the DACL of a CryptoAPI key container through its provider handle and exposes the DACL's
 * explicit entries as EXPLICIT_ACCESS structs. It can rebuild that DACL with a SID's entries
 * removed or with a read grant added. Each rebuild replaces IvlAcl.m_ipACL and rereads the
 * entries, so IvlSecDescParts tracks the latest ACL. The descriptor buffer, each entry list and
 * each rebuilt ACL are owned by the object and released together in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NordaTro
{
	/// <summary>
	/// The DACL of the key container's security descriptor
	/// </summary>
	internal class IvlAcl
	{
		public IntPtr m_ipACL = IntPtr.Zero;
	}

	/// <summary>
	/// The explicit entries of that DACL
	/// </summary>
	internal class IvlSecDescParts
	{
		public WinUmc.EXPLICIT_ACCESS[] EXPLICIT_ACCESS = new WinUmc.EXPLICIT_ACCESS[0];
	}

	/// <summary>
	/// Security descriptor of a key container, read through its provider handle
	/// </summary>
	internal class IvlSecDesc : IDisposable
	{
		public IvlAcl IvlAcl = new IvlAcl();
		public IvlSecDescParts IvlSecDescParts = new IvlSecDescParts();

		IntPtr m_ipSecDesc = IntPtr.Zero;
		// Entry lists and rebuilt ACLs stay allocated until Dispose: callers hold SIDs that point into them.
		List<IntPtr> m_LocalAllocs = new List<IntPtr>();

		public IvlSecDesc(IntPtr ipProvider)
		{
			// Two-call pattern: with a zero buffer CryptGetProvParam only writes the needed size
			// to len; the second call fills a buffer of exactly that size.
			uint len = 0;
			uint info = (uint)WinUmc.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION;
			if (!WinUmc.CryptGetProvParam(ipProvider, (uint)WinUmc.CRYPT_PARAM_TYPE.CRYPT_PT_SD, IntPtr.Zero, ref len, info))
			{
				throw new Exception("CryptGetProvParam Error: " + Marshal.GetLastWin32Error().ToString());
			}
			m_ipSecDesc = Marshal.AllocHGlobal((int)len);
			if (!WinUmc.CryptGetProvParam(ipProvider, (uint)WinUmc.CRYPT_PARAM_TYPE.CRYPT_PT_SD, m_ipSecDesc, ref len, info))
			{
				throw new Exception("CryptGetProvParam Error: " + Marshal.GetLastWin32Error().ToString());
			}

			// The DACL pointer points inside m_ipSecDesc, not into a separate allocation, so it is
			// not added to m_LocalAllocs.
			int present, defaulted;
			IntPtr acl;
			if (!WinUmc.GetSecurityDescriptorDacl(m_ipSecDesc, out present, out acl, out defaulted))
			{
				throw new Exception("GetSecurityDescriptorDacl Error: " + Marshal.GetLastWin32Error().ToString());
			}
			IvlAcl.m_ipACL = acl;
			ReadEntries();
		}

		void ReadEntries()
		{
			if (IvlAcl.m_ipACL == IntPtr.Zero)
			{
				IvlSecDescParts.EXPLICIT_ACCESS = new WinUmc.EXPLICIT_ACCESS[0];
				return;
			}

			uint count;
			IntPtr list;
			uint err = WinUmc.GetExplicitEntriesFromAcl(IvlAcl.m_ipACL, out count, out list);
			if (err != 0)
			{
				throw new Exception("GetExplicitEntriesFromAcl Error: " + err.ToString());
			}
			m_LocalAllocs.Add(list);

			// Entries are copied out by stepping size bytes per entry; if size were 32, the third
			// entry would start at list + 64.
			int size = Marshal.SizeOf(typeof(WinUmc.EXPLICIT_ACCESS));
			WinUmc.EXPLICIT_ACCESS[] entries = new WinUmc.EXPLICIT_ACCESS[count];
			for (int i = 0; i < count; i++)
			{
				entries[i] = (WinUmc.EXPLICIT_ACCESS)Marshal.PtrToStructure(new IntPtr(list.ToInt64() + i * size), typeof(WinUmc.EXPLICIT_ACCESS));
			}
			IvlSecDescParts.EXPLICIT_ACCESS = entries;
		}

		void SetEntries(WinUmc.EXPLICIT_ACCESS[] entries, IntPtr oldAcl)
		{
			IntPtr newAcl;
			// Entries are merged into oldAcl; with IntPtr.Zero the new ACL holds just these
			// entries. The result is a fresh allocation, so the older ACLs and entry lists whose
			// SIDs the entries may point into stay valid.
			uint err = WinUmc.SetEntriesInAcl(entries.Length, entries, oldAcl, out newAcl);
			if (err != 0)
			{
				throw new Exception("SetEntriesInAcl Error: " + err.ToString());
			}
			m_LocalAllocs.Add(newAcl);
			IvlAcl.m_ipACL = newAcl;
			ReadEntries();
		}

		/// <summary>
		/// Rebuilds the DACL without the entries naming this sid
		/// </summary>
		public void DropSidFromAcl(IntPtr sid)
		{
			// Only SID-form trustees are compared, so name-form entries are kept; if nothing
			// matches, the ACL is still rebuilt with the same entries.
			List<WinUmc.EXPLICIT_ACCESS> keep = new List<WinUmc.EXPLICIT_ACCESS>();
			foreach (WinUmc.EXPLICIT_ACCESS ea in IvlSecDescParts.EXPLICIT_ACCESS)
			{
				if (ea.Trustee.TrusteeForm == (uint)WinUmc.TRUSTEE_FORM.TRUSTEE_IS_SID && WinUmc.EqualSid(ea.Trustee.ptstrName, sid))
					continue;
				keep.Add(ea);
			}
			// oldAcl is Zero because keep already holds every surviving entry; merging into the
			// current ACL would leave the dropped entries in place.
			SetEntries(keep.ToArray(), IntPtr.Zero);
		}

		/// <summary>
		/// Adds a read entry for this sid to the DACL
		/// </summary>
		public void AddSidToAcl(IntPtr sid)
		{
			WinUmc.EXPLICIT_ACCESS ea = new WinUmc.EXPLICIT_ACCESS();
			ea.grfAccessPermissions = WinUmc.GENERIC_READ;
			ea.grfAccessMode = WinUmc.GRANT_ACCESS;
			ea.grfInheritance = WinUmc.NO_INHERITANCE;
			ea.Trustee.TrusteeForm = (uint)WinUmc.TRUSTEE_FORM.TRUSTEE_IS_SID;
			ea.Trustee.TrusteeType = WinUmc.TRUSTEE_IS_UNKNOWN;
			ea.Trustee.ptstrName = sid;
			// Merged into the current ACL, so existing entries stay. The sid is read during the
			// call; afterwards the refreshed entries point at the copy inside the new entry list.
			SetEntries(new WinUmc.EXPLICIT_ACCESS[] { ea }, IvlAcl.m_ipACL);
		}

		public void Dispose()
		{
			// Entries read earlier from IvlSecDescParts hold SID pointers into memory freed here
			// and must not be used afterwards; a second Dispose frees nothing more, since the list
			// is cleared and the pointer zeroed.
			foreach (IntPtr p in m_LocalAllocs)
				WinUmc.LocalFree(p);
			m_LocalAllocs.Clear();
			if (m_ipSecDesc != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(m_ipSecDesc);
				m_ipSecDesc = IntPtr.Zero;
			}
			IvlAcl.m_ipACL = IntPtr.Zero;
		}
	}
}
