/*
 * Reads a license file, decrypts it with the RSA provider returned by Crypto.GetRsaCsp, passes the
 * result through AuthSec.RNNS and parses the resulting UTF-16 text as XML into an AuthReq. The
 * license folder comes from an optional registry value under HKEY_LOCAL_MACHINE. When the request
 * carries a DefaultUser, its email and password are written to Product.ini in that folder through
 * the kernel32 profile API declared in UmcLibrary. Any exception ends the run silently.
 */
using System;
using System.Windows.Forms;
using NordaTro;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace Credentials
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Aid aid = new Aid();
                aid.a = 52795;
                aid.b = 100;
                aid.g = 7634;
                aid.d = 100;

                aid.pid = "VECLIENT1.0";
                // Opened read-only under HKEY_LOCAL_MACHINE below; if the key or its
                // LicenseFileFolder value is absent, licensefileFolder stays null.
                aid.reg = "Software\\TorreTro\\VoiceElementsClient\\";

                string szLicenseName = "License.LIC";

                string licensefileFolder = null;

                RegistryKey hReg = Registry.LocalMachine;
                hReg = hReg.OpenSubKey(aid.reg, false);
                if (hReg != null)
                {
                    licensefileFolder = (string)hReg.GetValue("LicenseFileFolder", null);
                    hReg.Close();
                }

                if (licensefileFolder != null)
                {
                    // With a folder value of C:\Lic the name becomes C:\Lic\License.LIC; without
                    // one, the bare name resolves against the current directory.
                    szLicenseName = licensefileFolder + "\\" + szLicenseName;
                }

                // This is a hack to prevent people from changing the system date to get around a trial.
                TimeSpan iDayDiffChk = DateTime.Now - new DateTime(2006, 11, 21);
                // Days is negative only when the current clock reads earlier than the reference
                // date; the throw lands in the empty catch, so the program just exits.
                if (iDayDiffChk.Days < 0)
                {
                    throw new Exception("Your System Date Is Incorrect!  Please Correct And Try Again!");
                }

                // get public assymetric key
                RSACryptoServiceProvider rsaCSP = Crypto.GetRsaCsp("6548C0D3-3004-4ddb-8A6C-0B6FFFC2C250");

                FileStream fs = new FileStream(szLicenseName, FileMode.Open);
                // The whole 102400-byte buffer goes to Decrypt whatever the file's length; bytes
                // past the file's end stay zero.
                byte[] encBuf = new byte[1024 * 100];
                fs.Read(encBuf, 0, 1024 * 100);
                fs.Close();

                byte[] decBuf = Crypto.Decrypt(encBuf, rsaCSP);

                byte[] byAuthReqBuffer = NordaTro.AuthSec.RNNS(decBuf);

                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.IgnoreWhitespace = true;

                // The decoded bytes are read as UTF-16 little-endian text, so the payload must be
                // in that encoding for the XML to parse.
                string szRead = System.Text.Encoding.Unicode.GetString(byAuthReqBuffer);
                StringReader sr = new StringReader(szRead);
                XmlReader xr = XmlReader.Create(sr, xrs);
                // The reader is closed only after AuthReq's constructor has finished consuming it.
                AuthReq reqObj = new AuthReq(xr);
                xr.Close();

                // Without a DefaultUser nothing is written, and Main returns normally.
                if (reqObj.DefaultUser == null)
                {
                    return;
                }
                // The ANSI entry point with LPStr marshalling converts the email and password to
                // the system code page before they are written.
                UmcLibrary.WritePrivateProfileStringA("Product", "DefaultUser", reqObj.DefaultUser.Email, licensefileFolder + "\\Product.ini");
                UmcLibrary.WritePrivateProfileStringA("Product", "DefaultPassword", reqObj.DefaultUser.Password, licensefileFolder + "\\Product.ini");
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Main calls only WritePrivateProfileStringA from these kernel32 declarations.
    /// </summary>
    public class UmcLibrary
    {
        [DllImport("kernel32.dll")]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern int WritePrivateProfileStringA(
            [MarshalAs(UnmanagedType.LPStr)]string lpAppName,
            [MarshalAs(UnmanagedType.LPStr)]string lpKeyName,
            [MarshalAs(UnmanagedType.LPStr)]string lpString,
            [MarshalAs(UnmanagedType.LPStr)]string lpFileName);
    }
}
