/*
 * Checks that the running product matches a license file and that the current machine still
 * resembles the machine named in that file. Authorize takes the Aid stored in the thread's named
 * data slot and finds the license file, optionally in a folder read from the registry. It decrypts
 * the file with a machine-store RSA container through Crypto and undoes the RNNS byte scramble,
 * then hands the result to ProcessValidation. ProcessValidation rejects a wrong product, bad
 * dates, or a SID missing from the key container's ACL, and for expiring licenses it rewrites the
 * file and that ACL with a new random Epsilon. It then scores WMI hardware properties through
 * SearchMgmtObject, and any failure reaches LogMessage subscribers before the exception is
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Management;
using Microsoft.Win32;

namespace NordaTro
{
	// This delegate is used to notify subscribers via an event that a log
	// message is available. The event used is defined below.
	// A delegate is conceptually similar to a callback. If you are not familiar with
	// or confortable with the concept of a callback, I suggest you do some research on
	// the topic.  I will not be able to explain the ideas in this comment.

	/// <summary>
	/// AuthSec provides a simple accessor to perform authorization of an application against
	/// its license file
	/// </summary>
	public class AuthSec
	{
		/// <summary>
		/// Each subscriber receives the message text after formatting.
		/// </summary>
		public delegate void LogMessageDel (string msg);

		/// <summary>
		/// Static, so it is shared by all threads; it stays null until the first handler is added,
		/// which AuthLog checks before invoking it.
		/// </summary>
		private static LogMessageDel logMessageHandlers;

        // This is the public event that implements the notification process
		public static event LogMessageDel LogMessage
		{
			// On a static accessor, Synchronized locks on the type, so concurrent add and remove
			// calls cannot lose an update to the shared delegate.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add 
			{
				logMessageHandlers += value ;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove 
			{
				logMessageHandlers -= value ;
			}
		}

		// This is a simple method that is used to send log
		// messages.
		internal static void AuthLog(string s, params object[] args)
		{
			// s is a composite format string, so any literal braces in it must be doubled or
			// String.Format throws; the format step runs even when nobody is subscribed.
			string res = String.Format(s, args);
			if(logMessageHandlers != null)
			{
			logMessageHandlers(res);
			}
		}

		/// <summary>
		/// Perform Authorization
		/// </summary>
		public static void Authorize () 
		{
			try
			{
				// The caller must have stored an Aid in the "IvlAidData" slot on this same thread
				// beforehand; if the slot is empty, aid is null and reading aid.reg throws, which
				// the catch logs and rethrows.
				LocalDataStoreSlot iContextStore = Thread.GetNamedDataSlot("IvlAidData");
				Aid aid = (Aid)Thread.GetData(iContextStore);

				// A relative name, so without a registry override the file is resolved against the
				// process's current directory.
				string sLicFile = "License.LIC";
				string sLicFileAlt = null;
				RegistryKey key;
				key = Registry.LocalMachine;
				// Opened read-only under HKLM at the Aid's registry base; a missing key leaves the
				// default file name in place.
				key = key.OpenSubKey(aid.reg, false);
				if(key != null)
				{
					sLicFileAlt = (string)key.GetValue("LicenseFileFolder", null);
					key.Close();
				}

				// The folder value is used as it stands with one backslash appended, e.g. C:\Lic
				// gives C:\Lic\License.LIC.
				if(sLicFileAlt != null)
				{
					sLicFile = sLicFileAlt + "\\" + sLicFile;
				}

				//check date sanity
				TimeSpan tSpan1 = DateTime.Now - new DateTime(2006, 11, 21);
				// Refuses to run when the clock reads earlier than the fixed reference date.
				if(tSpan1.Days < 0)
				{
					throw new Exception("Your System Date Is Incorrect!  Please Correct And Try Again!");
				}

				//control the machine
				RSACryptoServiceProvider rsaLocal = Crypto.GetRsaCsp("6548C0D3-3004-4ddb-8A6C-0B6FFFC2C250");

				// FileMode.Open throws if the file is missing. At most 102400 bytes are read into
				// a zeroed buffer; Decrypt takes its lengths from the header, so trailing zero
				// bytes are ignored.
				FileStream fs = new FileStream(sLicFile, FileMode.Open);
				byte[] data = new byte[102400];
				fs.Read(data, 0, 102400);
				fs.Close();

				//decrypt
				byte[] decrypted = Crypto.Decrypt(data, rsaLocal);
				// Decrypted bytes are still scrambled; RNNS reverses that so the result is UTF-16
				// XML text.
				byte[] dataToProcess = RNNS(decrypted); 

				//process the decrypted buffer
				string lic = "License"; //just use the key
				double vdRes = ProcessValidation(lic, dataToProcess, sLicFile, rsaLocal, aid);

				// The score runs from 0 to 1, so under 0.75 means less than three quarters of the
				// weighted hardware evidence matched.
				if(vdRes < 0.75)
				{
					AuthLog("Invalid License File.  Please Email Customer Support!  Exiting.", "");
					throw new Exception("Invalid License File.  Please Email Customer Support!  Exiting.");
				}
			}
			catch(Exception ex)
			{
				// Every failure, including the low-score case just above, is logged with its stack
				// trace and a generic message before being rethrown to the caller.
				AuthLog(ex.Message + "\r\n" + ex.StackTrace, "");
				AuthLog("There is an error validating your license.  Please Email customer support.", "");
				throw ex;
			}
		}
		
		//extracted from and run common on both machines
		internal static byte[] RNNS(byte[] bInput)
		{
			// Swaps the two nibbles of each byte, inverts every bit and stores the bytes in
			// reverse order. Example: {0x12, 0xAB} becomes {0x45, 0xDE}, because 0xAB swaps to
			// 0xBA and inverts to 0x45, and 0x12 swaps to 0x21 and inverts to 0xDE. Running it
			// twice gives back the input, so the same routine unscrambles after Decrypt and
			// scrambles before Encrypt.
			byte[] bOut = new byte[bInput.Length];
			
			for(int i = 0; i < bInput.Length; i++)
			{
				byte b1 = (byte)(bInput[i] & 0x0F);
				byte b2 = (byte)(bInput[i] & 0xF0);
				
				b2 >>= 4;
				b2 &= 0x0F;
				b1 <<= 4;
				b1 &= 0xF0;

				b1 |= b2;
				bOut[bInput.Length - 1 - i] = (byte)~b1;
			}
			
			return bOut;
		}

	

		/// <summary>
		/// Returns a compliance score from 0 to 1 or throws on any hard failure. It sets aid.ls,
		/// and for licenses with an expiration date it also rewrites the license file and the key
		/// container's ACL.
		/// </summary>
		internal static double ProcessValidation(string lic, byte[] data, string sLicFile, RSACryptoServiceProvider rsaLocal, Aid aid)
		{
			XmlReaderSettings xmlRSettings = new XmlReaderSettings();
			xmlRSettings.IgnoreWhitespace  = true;

			//read the license into a string --> reader --> text reader --> xmlreader
			string sData = Encoding.Unicode.GetString(data);
			StringReader strReader = new StringReader(sData);
			XmlReader xr = XmlReader.Create(strReader, xmlRSettings);
			AuthReq req = new AuthReq(xr);
			xr.Close();
			// An ordinal, case-sensitive string comparison.
			if(req.LicenseKey.ProductId != aid.pid)
			{
				throw new Exception("Bad License Key");
			}

			//check issue date agains current time minus 12 hours
			CultureInfo ci = new CultureInfo("en-US", false);

			// License dates are parsed with en-US rules so they read the same under any machine
			// culture; a malformed value throws FormatException.
			DateTime dtIssued = DateTime.Parse(req.LicenseKey.DateIssued, ci);

			// ToLocalTime treats a parsed value that has no offset as UTC.
			DateTime dtComp = dtIssued.ToLocalTime();
			dtComp = dtComp.AddHours(-12);
			// Allows an issue date up to 12 hours in the future: a license issued at 20:00 passes
			// from 08:00 the same day onward.
			if(dtComp > DateTime.Now)
			{
				throw new Exception("Bad License Key (x01)");
			}

			//had to split up to reduce line length...
			if(req.LicenseKey.ExpirationDate.Trim().Length != 0)
			{
				// If the recorded last use is more than 2.5 days ahead of the clock, the clock is
				// taken to have been turned back. Example: a last use at noon on day 10 fails
				// while the clock reads before midnight starting day 8.
				if(DateTime.Parse(req.LicenseKey.DateOfLastUse, ci).AddDays(-2.5) > DateTime.Now)
				{
					throw new Exception("System Date Has Changed Significantly.");
				}
			}

			//test expiration
			DateTime exp;
			// An empty or whitespace ExpirationDate means no expiry; it also skips the last-use
			// check above and the rewrite below.
			if(req.LicenseKey.ExpirationDate.Trim().Length != 0)
			{
				//obj string to date time
				exp = DateTime.Parse(req.LicenseKey.ExpirationDate, ci);

				if(exp < DateTime.Now)
				{
					throw new Exception("License Has Expired.");
				}
			}

			lic = req.LicenseKey.KeyGuid;
			uint aVal = Convert.ToUInt32(req.Alpha);
			uint bVal = Convert.ToUInt32(req.Beta);
			uint gVal = Convert.ToUInt32(req.Gamma);
			uint dVal = Convert.ToUInt32(req.Delta);
			uint eVal = Convert.ToUInt32(req.Epsilon);
			// The aid fields are int and these values are uint, so both widen to long and a
			// negative Aid field never matches. Epsilon is not compared with the Aid; it only
			// supplies the fifth sub-authority of the SID.
			if(aVal != aid.a)
			{
				throw new Exception("License File Error. Wrong Product.");
			}
			if(bVal != aid.b)
			{
				throw new Exception("License File Error. Wrong Product.");
			}
			if(gVal != aid.g)
			{
				throw new Exception("License File Error. Wrong Product.");
			}
			if(dVal != aid.d)
			{
				throw new Exception("License File Error. Wrong Product.");
			}

			// Builds the 6-byte identifier authority {0,0,0,0,0,9} in unmanaged memory; only the
			// first 6 of the 10 bytes are written.
			IntPtr pIdentifierAuthority = Marshal.AllocHGlobal(10);
			Marshal.WriteByte(pIdentifierAuthority, 0, 0);
			Marshal.WriteByte(pIdentifierAuthority, 1, 0);
			Marshal.WriteByte(pIdentifierAuthority, 2, 0);
			Marshal.WriteByte(pIdentifierAuthority, 3, 0);
			Marshal.WriteByte(pIdentifierAuthority, 4, 0);
			Marshal.WriteByte(pIdentifierAuthority, 5, 9);

			IntPtr pSid;
			// The license's Alpha through Epsilon become the SID's five sub-authorities; pSid must
			// be released with FreeSid, which the finally below does.
			if(!WinUmc.AllocateAndInitializeSid(
				pIdentifierAuthority, 5, aVal, bVal, gVal, dVal, eVal, 0, 0, 0, out pSid))
			{
				throw new Exception("License File Error.");
			}
			
			try
			{
				//sync
				//verify security descriptor on the container
				using (IvlKey ivlKey = new IvlKey( "6548C0D3-3004-4ddb-8A6C-0B6FFFC2C250"))
				{
					// Looks for an ACL trustee that is a valid SID with exactly five
					// sub-authorities, all equal to pSid's; bFound is set only when index 4 also
					// matches, so all five agree. A file whose Epsilon is not in the ACL fails
					// with a sync error.
					bool bFound = false;
					foreach (WinUmc.EXPLICIT_ACCESS ea in ivlKey.IvlSecDesc.IvlSecDescParts.EXPLICIT_ACCESS)
					{
						if(	(ea.Trustee.TrusteeForm == (uint)WinUmc.TRUSTEE_FORM.TRUSTEE_IS_SID) &&
							(WinUmc.IsValidSid(ea.Trustee.ptstrName) != 0)
							)
						{
							// Returns a pointer to the count byte, hence the ReadByte.
							IntPtr psubauthc = WinUmc.GetSidSubAuthorityCount(ea.Trustee.ptstrName);
							Byte subauthc = Marshal.ReadByte(psubauthc);
							
							if(subauthc == (Byte)5)
							{
								for(uint i = 0; i < 5; i++)
								{
									IntPtr p1 = WinUmc.GetSidSubAuthority(ea.Trustee.ptstrName, i);
									IntPtr p2 = WinUmc.GetSidSubAuthority(pSid, i);
									// Both sides are read as int, and signedness does not affect
									// the equality test.
									int i1 = Marshal.ReadInt32(p1);
									int i2 = Marshal.ReadInt32(p2);
									if(i1 != i2)
									{
										break;
									}
									else if(i == 4)
									{
										bFound = true;
									}
								}
							}

							if(bFound)
							{
								break;
							}
						}
					}

					if(!bFound)
					{
						throw new Exception("License File Sync Error.");
					}	

					// For expiring licenses, each successful run writes a new random Epsilon into
					// both the file and the ACL; the two must stay in step or the next run fails
					// the sync check.
					if(req.LicenseKey.ExpirationDate.Trim().Length != 0)
					{
						//update the lastuse attribute
						Random rnd = new Random();
						// Next(Int32.MaxValue) yields 0 to 2147483646, so the cast to uint never
						// wraps.
						uint rval = (uint)rnd.Next(Int32.MaxValue);
						string str = Encoding.Unicode.GetString(data);
						// These are plain text replacements on the decrypted XML and match only
						// attributes written exactly as Name="value"; if the text is not found,
						// Replace leaves the string unchanged.
						string fnoldStr = "Epsilon=\"" + req.Epsilon + "\"";
						string fnnewStr = "Epsilon=\"" + rval.ToString() + "\"";
						str = str.Replace(fnoldStr, fnnewStr);

						fnoldStr = "DateOfLastUse=\"" + req.LicenseKey.DateOfLastUse + "\"";
						// Written with the same en-US culture that parses it on the next run.
						fnnewStr = "DateOfLastUse=\"" + DateTime.Now.ToString(ci) + "\"";
						str = str.Replace(fnoldStr, fnnewStr);
					
						byte[] bstr = Encoding.Unicode.GetBytes(str);
						
						//replace the file encrypted

						//encrypt
						byte[] bNobraineer = RNNS(bstr);
						// Scramble then encrypt, the reverse of Authorize's decrypt then RNNS, so
						// the next run can read the file back.
						byte[] encrypted = Crypto.Encrypt(bNobraineer, rsaLocal);
						// FileMode.Create truncates the old file. The file is written before the
						// ACL changes, so if a later step throws, the file holds the new Epsilon
						// while the ACL still holds the old one.
						FileStream fsw = new FileStream(sLicFile, FileMode.Create);
						fsw.Write(encrypted, 0, encrypted.Length);
						fsw.Close();

						//update the acl
						foreach (WinUmc.EXPLICIT_ACCESS ea in ivlKey.IvlSecDesc.IvlSecDescParts.EXPLICIT_ACCESS)
						{
							// This second pass drops entries whose first four sub-authorities
							// match, whatever their fifth, so every earlier Epsilon for this
							// product is removed, not just the current one.
							if(	(ea.Trustee.TrusteeForm == (uint)WinUmc.TRUSTEE_FORM.TRUSTEE_IS_SID) &&
								(WinUmc.IsValidSid(ea.Trustee.ptstrName) != 0)
								)
							{
								IntPtr psubauthc = WinUmc.GetSidSubAuthorityCount(ea.Trustee.ptstrName);
								Byte subauthc = Marshal.ReadByte(psubauthc);
							
								if(subauthc == (Byte)5)
								{
									for(uint i = 0; i < 5; i++)
									{
										IntPtr p1 = WinUmc.GetSidSubAuthority(ea.Trustee.ptstrName, i);
										IntPtr p2 = WinUmc.GetSidSubAuthority(pSid, i);
										int i1 = Marshal.ReadInt32(p1);
										int i2 = Marshal.ReadInt32(p2);
										if(i1 != i2)
										{
											break;
										}
										else if(i == 3)
										{
											//for random-fold
											//remove acl for orig key
											ivlKey.IvlSecDesc.DropSidFromAcl(ea.Trustee.ptstrName);
										}
									}
								}
							}
						}

						//add new sid to the acl
						IntPtr nSid;
						// Same four product numbers, with the new random value as the fifth
						// sub-authority to match the Epsilon just written to the file.
						if(!WinUmc.AllocateAndInitializeSid(
							pIdentifierAuthority, 5, aVal, bVal, gVal, dVal, rval, 0, 0, 0, out nSid))
						{
							throw new Exception("License File Error 2.");
						}
						try
						{
							ivlKey.IvlSecDesc.AddSidToAcl(nSid);
						}
						finally
						{
							WinUmc.FreeSid(nSid);
						}

						// Writes the edited DACL back to the key container through SaveSecDesc.
						ivlKey.SaveSecDesc();
					}
				}
			}
			finally
			{
				// Runs on every path, including the sync-error throw.
				WinUmc.FreeSid(pSid);
			}

			//finish loading into struct

			//obj licensestrissued
			aid.ls = req.LicenseKey.LicenseStringIssued;

			//validate the licenses
			int windowsOK = 0;
			int cpuOK = 0;
			int mboardOK = 0;
			int diskOK = 0;
			int phydevOK = 0;

			int windowsNot = 0;
			int cpuNot = 0;
			int mboardNot = 0;
			int diskNot = 0;
			int phydevNot = 0;
			
			// All five hardware sections must be present, even if they hold no children, or
			// validation fails outright.
			if(req.Windows == null)
			{
				throw new Exception("Windows Object is Null");
			}

			if(req.Win32_Processor == null)
			{
				throw new Exception("Win32_Processor Object is Null");
			}

			if(req.Win32_BaseBoard == null)
			{
				throw new Exception("Win32_BaseBoard Object is Null");
			}

			if(req.Win32_DiskDrive == null)
			{
				throw new Exception("Win32_DiskDrive Object is Null");
			}

			if(req.Win32_NetworkAdapter == null)
			{
				throw new Exception("Win32_NetworkAdapter Object is Null");
			}

			//get os version
			OperatingSystem osver = System.Environment.OSVersion;
			RegistryKey rk = null;
			// Major versions 5 and 6 read the product id from the Windows NT key, and any other
			// major version reads the older Windows key; if the key is absent, rk is null and
			// GetValue below throws.
			switch(osver.Version.Major)
			{
				case 6:
					rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
					break;
				case 5:
					rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
					break;
				default:
					rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion");
					break;
			}

			// Windows always adds 100 possible. A matching major.minor.build version (e.g.
			// 6.1.7601) scores 100 with the same product id and 0 with a different one. A
			// different version scores 90 with the same product id and 50 otherwise.
			if(req.Windows.OSVersion.Trim() == osver.Version.ToString(3).Trim())
			{
				windowsNot += 100;
				if(req.Windows.ProductId == Convert.ToString(rk.GetValue("ProductId")))
				{
					windowsOK += 100;
				}
			}
			else
			{
				windowsNot += 100;
				if(req.Windows.ProductId == Convert.ToString(rk.GetValue("ProductId")))
				{
					windowsOK += 90;
				}
				else
				{
					windowsOK += 50;
				}
			}

			SelectQuery Query;
			ManagementObjectSearcher Searcher;
			ManagementObjectCollection Collection;

			//Win32_Processor
			Query = new SelectQuery("Win32_Processor");
			Searcher = new ManagementObjectSearcher(Query);
			Collection = Searcher.Get();

			foreach(Win32_ProcessorChild childel in req.Win32_Processor.Win32Processors)
			{
				//Win32_Processor
				SearchMgmtObject(Collection, "AddressWidth", childel.AddressWidth, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "Architecture", childel.Architecture, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "Caption", childel.Caption, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "DataWidth", childel.DataWidth, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "Description", childel.Description, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "DeviceID", childel.DeviceID, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "Family", childel.Family, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "L2CacheSize", childel.L2CacheSize, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "L2CacheSpeed", childel.L2CacheSpeed, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "L3CacheSize", childel.L3CacheSize, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "L3CacheSpeed", childel.L3CacheSpeed, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "Level", childel.Level, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "Manufacturer", childel.Manufacturer, ref cpuOK, ref cpuNot, 10);
				SearchMgmtObject(Collection, "MaxClockSpeed", childel.MaxClockSpeed, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "Name", childel.Name, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "NumberOfCores", childel.NumberOfCores, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "NumberOfLogicalProcessors", childel.NumberOfLogicalProcessors, ref cpuOK, ref cpuNot, 5);
				// At 100, ProcessorId outweighs all the other CPU properties combined (81).
				SearchMgmtObject(Collection, "ProcessorId", childel.ProcessorId, ref cpuOK, ref cpuNot, 100);
				SearchMgmtObject(Collection, "ProcessorType", childel.ProcessorType, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "Revision", childel.Revision, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "Role", childel.Role, ref cpuOK, ref cpuNot, 1);
				SearchMgmtObject(Collection, "SocketDesignation", childel.SocketDesignation, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "Stepping", childel.Stepping, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "UniqueId", childel.UniqueId, ref cpuOK, ref cpuNot, 5);
				SearchMgmtObject(Collection, "Version", childel.Version, ref cpuOK, ref cpuNot, 1);
			}

			//Win32_BaseBoard
			Query = new SelectQuery("Win32_BaseBoard");
			Searcher = new ManagementObjectSearcher(Query);
			Collection = Searcher.Get();

			foreach(Win32_BaseBoardChild childel in req.Win32_BaseBoard.Win32BaseBoards)
			{
				//Win32_BaseBoard
				SearchMgmtObject(Collection, "Caption", childel.Caption, ref mboardOK, ref mboardNot, 1);
				SearchMgmtObject(Collection, "Description", childel.Description, ref mboardOK, ref mboardNot, 5);
				SearchMgmtObject(Collection, "Manufacturer", childel.Manufacturer, ref mboardOK, ref mboardNot, 10);
				SearchMgmtObject(Collection, "Model", childel.Model, ref mboardOK, ref mboardNot, 10);
				SearchMgmtObject(Collection, "Name", childel.Name, ref mboardOK, ref mboardNot, 1);
				SearchMgmtObject(Collection, "OtherIdentifyingInfo", childel.OtherIdentifyingInfo, ref mboardOK, ref mboardNot, 5);
				SearchMgmtObject(Collection, "PartNumber", childel.PartNumber, ref mboardOK, ref mboardNot, 1);
				SearchMgmtObject(Collection, "Product", childel.Product, ref mboardOK, ref mboardNot, 1);
				// The serial number, at 60, dominates the board score.
				SearchMgmtObject(Collection, "SerialNumber", childel.SerialNumber, ref mboardOK, ref mboardNot, 60);
				SearchMgmtObject(Collection, "SKU", childel.SKU, ref mboardOK, ref mboardNot, 5);
				SearchMgmtObject(Collection, "Tag", childel.Tag, ref mboardOK, ref mboardNot, 1);
				SearchMgmtObject(Collection, "Version", childel.Version, ref mboardOK, ref mboardNot, 1);
			}

			//Win32_DiskDrive
			Query = new SelectQuery("Win32_DiskDrive");
			Searcher = new ManagementObjectSearcher(Query);
			Collection = Searcher.Get();

			foreach(Win32_DiskDriveChild childel in req.Win32_DiskDrive.Win32DiskDrives)
			{
				//Win32_DiskDrive
				SearchMgmtObject(Collection, "BytesPerSector", childel.BytesPerSector, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "Caption", childel.Caption, ref diskOK, ref diskNot, 5);
				SearchMgmtObject(Collection, "Description", childel.Description, ref diskOK, ref diskNot, 5);
				SearchMgmtObject(Collection, "DeviceID", childel.DeviceID, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "FirmwareRevision", childel.FirmwareRevision, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "Index", childel.Index, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "InterfaceType", childel.InterfaceType, ref diskOK, ref diskNot, 5);
				SearchMgmtObject(Collection, "Manufacturer", childel.Manufacturer, ref diskOK, ref diskNot, 10);
				SearchMgmtObject(Collection, "MediaType", childel.MediaType, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "Model", childel.Model, ref diskOK, ref diskNot, 10);
				SearchMgmtObject(Collection, "Name", childel.Name, ref diskOK, ref diskNot, 5);
				SearchMgmtObject(Collection, "Partitions", childel.Partitions, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "PNPDeviceID", childel.PNPDeviceID, ref diskOK, ref diskNot, 10);
				SearchMgmtObject(Collection, "SCSIBus", childel.SCSIBus, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "SCSILogicalUnit", childel.SCSILogicalUnit, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "SCSIPort", childel.SCSIPort, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "SCSITargetId", childel.SCSITargetId, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "SectorsPerTrack", childel.SectorsPerTrack, ref diskOK, ref diskNot, 1);
				// The serial number, at 80, dominates the disk score.
				SearchMgmtObject(Collection, "SerialNumber", childel.SerialNumber, ref diskOK, ref diskNot, 80);
				SearchMgmtObject(Collection, "Signature", childel.Signature, ref diskOK, ref diskNot, 10);
				SearchMgmtObject(Collection, "Size", childel.Size, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "TotalCylinders", childel.TotalCylinders, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "TotalHeads", childel.TotalHeads, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "TotalSectors", childel.TotalSectors, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "TotalTracks", childel.TotalTracks, ref diskOK, ref diskNot, 1);
				SearchMgmtObject(Collection, "TracksPerCylinder", childel.TracksPerCylinder, ref diskOK, ref diskNot, 1);
			}

			//Win32_NetworkAdapter
			Query = new SelectQuery("Win32_NetworkAdapter"); 
			Searcher = new ManagementObjectSearcher(Query);
			Collection = Searcher.Get();

			foreach(Win32_NetworkAdapterChild childel in req.Win32_NetworkAdapter.Win32NetworkAdapters)
			{	
				//Win32_NetworkAdapter				
				SearchMgmtObject(Collection, "AdapterType", childel.AdapterType, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "AdapterTypeId", childel.AdapterTypeId, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "Caption", childel.Caption, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "Description", childel.Description, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "DeviceID", childel.DeviceID, ref phydevOK, ref phydevNot, 1);
				SearchMgmtObject(Collection, "GUID", childel.GUID, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "Installed", childel.Installed, ref phydevOK, ref phydevNot, 1);
				// The MAC address, at 60, dominates the network score; with several adapters, a
				// value matches if any instance has it.
				SearchMgmtObject(Collection, "MACAddress", childel.MACAddress, ref phydevOK, ref phydevNot, 60);
				SearchMgmtObject(Collection, "Manufacturer", childel.Manufacturer, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "Name", childel.Name, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "PhysicalAdapter", childel.PhysicalAdapter, ref phydevOK, ref phydevNot, 1);
				SearchMgmtObject(Collection, "PNPDeviceID", childel.PNPDeviceID, ref phydevOK, ref phydevNot, 5);
				SearchMgmtObject(Collection, "ProductName", childel.ProductName, ref phydevOK, ref phydevNot, 5);
			}

			// A category where no property was scored, because all its values were empty, counts
			// as a full match.
			double wStatus = 1d;
			double cpuStatus = 1d;
			double mStatus = 1d;
			double dStatus = 1d;
			double pStatus = 1d;

			if(windowsNot > 0){ wStatus = Convert.ToDouble(windowsOK)/Convert.ToDouble(windowsNot);}
			if(cpuNot > 0){ cpuStatus = Convert.ToDouble(cpuOK)/Convert.ToDouble(cpuNot);}
			if(mboardNot > 0){ mStatus = Convert.ToDouble(mboardOK)/Convert.ToDouble(mboardNot);}
			if(diskNot > 0){ dStatus = Convert.ToDouble(diskOK)/Convert.ToDouble(diskNot);}
			if(phydevNot > 0){ pStatus = Convert.ToDouble(phydevOK)/Convert.ToDouble(phydevNot);}

			// The five categories weigh 20 each out of 100, so compliance is their plain average.
			// Example: 1.0, 1.0, 1.0, 0.5 and 0.4 give (20+20+20+10+8)/100 = 0.78, which passes.
			double thoroughness = 100d;

			//cast to double
			double totalscore = 20*wStatus;
			totalscore += 20*cpuStatus;
			totalscore += 20*mStatus;
			totalscore += 20*dStatus;
			totalscore += 20*pStatus;
			double compliance = totalscore/thoroughness;

			return compliance;
		}

		//Goes to level stored in DOM //end device
		internal static void SearchMgmtObject(ManagementObjectCollection coll, string element, string val, ref int matchcount, ref int count, int weight)
		{
			// Null or blank licensed values return without touching either total. Otherwise weight
			// is added to count, and also to matchcount if any instance's property equals the
			// value after trimming and ignoring case. Example: " ABC " with weight 10 matches
			// "abc" and adds 10 to both. A licensed "null", in any case, matches an instance whose
			// property is null.
			if(val == null)
			{
				return;
			}
			if(val.Trim().Length == 0)
			{
				return;
			}
			// count rises before the search, so a value that is not found lowers the ratio.
			count += weight;
			// Any exception, such as a property name the WMI class lacks, is swallowed after count
			// was raised, so it counts as a mismatch.
			try
			{
				foreach(ManagementObject mb in coll)
				{
					if(mb.Properties[element].Value == null)
					{
						// A null property matches only the literal "null"; otherwise the search
						// moves on to the next instance.
						if(val.ToLower().Trim() != "null")
						{
							continue;
						}
						else
						{
							matchcount += weight;
							return;
						}
					}
					if(mb.Properties[element].Value.ToString().ToLower().Trim() == val.ToLower().Trim())
					{
						matchcount += weight;
						return;
					}
				}
			}
			catch(Exception)
			{ 	
			}
		}
		

	}
}
