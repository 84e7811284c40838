/*
 * Tests AuthSec's licence rules, the AuthReq reader and the Credentials program, using licence
 * documents built in memory. LicenceXml writes a UTF-16 AuthReq document whose dates are relative
 * to now and whose Alpha to Delta attributes default to values that pass against ClientAid; each
 * optional argument breaks one rule. Validate encodes the document with Encoding.Unicode, to match
 * its declaration, and passes it with ClientAid to ProcessValidation. The message of the exception
 * that comes back names the rule that failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using NordaTro;
using Xunit;

namespace Tests
{
    public class NordaTroTests
    {
        /// <summary>
        /// The en-US culture with user overrides off (false) gives one fixed date format, both for
        /// the dates written here and for parsing expiresDays, whatever the machine's settings.
        /// </summary>
        static readonly CultureInfo En = new CultureInfo("en-US", false);

        static Aid ClientAid()
        {
            Aid aid = new Aid();
            aid.a = 52795;
            aid.b = 100;
            aid.g = 7634;
            aid.d = 100;
            aid.pid = "VECLIENT1.0";
            aid.reg = "Software\\TorreTro\\VoiceElementsClient\\";
            return aid;
        }

        static string LicenceXml(string pid = "VECLIENT1.0", double issuedDays = -30, string expiresDays = "30",
            double lastUseDays = 0, string alpha = "52795", string beta = "100", string gamma = "7634", string delta = "100")
        {
            // An empty expiresDays writes an empty ExpirationDate, which the sound-licence test
            // uses; "-1" gives a date one day ago, and the default "30" a date 30 days ahead.
            string expires = expiresDays == "" ? "" : DateTime.Now.AddDays(double.Parse(expiresDays, En)).ToString(En);
            return "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n" +
                "<AuthReq Alpha=\"" + alpha + "\" Beta=\"" + beta + "\" Gamma=\"" + gamma + "\" Delta=\"" + delta + "\" Epsilon=\"1234\">\r\n" +
                "  <LicenseKey ProductId=\"" + pid + "\" DateIssued=\"" + DateTime.Now.AddDays(issuedDays).ToString(En) +
                "\" ExpirationDate=\"" + expires + "\" DateOfLastUse=\"" + DateTime.Now.AddDays(lastUseDays).ToString(En) +
                "\" KeyGuid=\"{0B6F}\" LicenseStringIssued=\"Sampler\" />\r\n" +
                "  <Windows OSVersion=\"6.1.7601\" ProductId=\"00000-OEM\" />\r\n" +
                "  <Win32_Processor>\r\n    <Processor0 Name=\"CPU\" ProcessorId=\"BFEBFBFF\" />\r\n  </Win32_Processor>\r\n" +
                "  <Win32_BaseBoard>\r\n    <BaseBoard0 SerialNumber=\"MB-1\" />\r\n  </Win32_BaseBoard>\r\n" +
                "  <Win32_DiskDrive>\r\n    <DiskDrive0 SerialNumber=\"D-1\" />\r\n  </Win32_DiskDrive>\r\n" +
                "  <Win32_NetworkAdapter>\r\n    <NetworkAdapter0 MACAddress=\"00:11\" />\r\n  </Win32_NetworkAdapter>\r\n" +
                "  <DefaultUser Email=\"user@example.com\" Password=\"secret\" />\r\n" +
                "</AuthReq>\r\n";
        }

        static double Validate(string xml)
        {
            return AuthSec.ProcessValidation("License", Encoding.Unicode.GetBytes(xml), "none.LIC", null, ClientAid());
        }

        [Fact]
        public void AuthorizeWithoutALicenceLogsAndThrows()
        {
            List<string> logged = new List<string>();
            AuthSec.LogMessageDel handler = m => logged.Add(m);
            AuthSec.LogMessage += handler;
            try
            {
                // Stores ClientAid in the named data slot on this thread before Authorize is
                // called; with no licence file present, Authorize throws and logs the support
                // text.
                Thread.SetData(Thread.GetNamedDataSlot("IvlAidData"), ClientAid());
                Assert.ThrowsAny<Exception>(() => AuthSec.Authorize());
            }
            finally
            {
                // LogMessage is a static event, so the handler is removed in finally; if left
                // attached, it would keep adding to this list during later tests.
                AuthSec.LogMessage -= handler;
            }
            Assert.Contains("There is an error validating your license.  Please Email customer support.", logged);
        }

        [Theory]
        [InlineData("pid", "Bad License Key")]
        [InlineData("issued", "Bad License Key (x01)")]
        [InlineData("expired", "License Has Expired.")]
        [InlineData("lastuse", "System Date Has Changed Significantly.")]
        [InlineData("alpha", "License File Error. Wrong Product.")]
        [InlineData("beta", "License File Error. Wrong Product.")]
        [InlineData("gamma", "License File Error. Wrong Product.")]
        [InlineData("delta", "License File Error. Wrong Product.")]
        public void ProcessValidationRefusesEachBrokenRule(string broken, string message)
        {
            // Each case changes one thing: DateIssued a day in the future, ExpirationDate a day
            // past, DateOfLastUse three days ahead, a different product id, or one of Alpha to
            // Delta moved by one.
            string xml =
                broken == "pid" ? LicenceXml(pid: "VESERVER1.0") :
                broken == "issued" ? LicenceXml(issuedDays: 1) :
                broken == "expired" ? LicenceXml(expiresDays: "-1") :
                broken == "lastuse" ? LicenceXml(lastUseDays: 3) :
                broken == "alpha" ? LicenceXml(alpha: "52796") :
                broken == "beta" ? LicenceXml(beta: "101") :
                broken == "gamma" ? LicenceXml(gamma: "7635") :
                LicenceXml(delta: "99");
            Exception ex = Assert.ThrowsAny<Exception>(() => Validate(xml));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void ASoundLicenceBodyStillDoesNotPassHere()
        {
            // Past the rules come the key container and machine checks, which Mono lacks.
            Exception ex = Assert.ThrowsAny<Exception>(() => Validate(LicenceXml(expiresDays: "")));
            // Only requires that the failure comes from a later check, not from the product
            // values.
            Assert.DoesNotContain("Wrong Product", ex.Message);
        }

        [Fact]
        public void AuthReqReadsTheLicenceBody()
        {
            // IgnoreWhitespace drops the line breaks and indentation between elements, so the
            // reader sees only elements and attributes.
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.IgnoreWhitespace = true;
            XmlReader xr = XmlReader.Create(new StringReader(LicenceXml()), xrs);
            AuthReq req = new AuthReq(xr);
            xr.Close();

            Assert.Equal("user@example.com", req.DefaultUser.Email);
            Assert.Equal("secret", req.DefaultUser.Password);
            Assert.Equal("1234", req.Epsilon);
            Assert.Equal("VECLIENT1.0", req.LicenseKey.ProductId);
            Assert.Equal("BFEBFBFF", req.Win32_Processor.Win32Processors[0].ProcessorId);
            Assert.Equal("MB-1", req.Win32_BaseBoard.Win32BaseBoards[0].SerialNumber);
            Assert.Equal("D-1", req.Win32_DiskDrive.Win32DiskDrives[0].SerialNumber);
            Assert.Equal("00:11", req.Win32_NetworkAdapter.Win32NetworkAdapters[0].MACAddress);
        }

        [Fact]
        public void CredentialsEndsQuietlyWithoutALicence()
        {
            // Runs the Credentials program in an empty temporary directory with no licence. It
            // must exit with code 0, write nothing to standard error, and leave the directory
            // empty.
            string dir = Path.Combine(Path.GetTempPath(), "cred" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Credentials.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\"");
            psi.WorkingDirectory = dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            Process p = Process.Start(psi);
            // Standard error is read to the end before the wait, so a full pipe cannot block the
            // child while the test waits for it.
            string err = p.StandardError.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            // Joining the exit code and the error text makes one comparison check both, and a
            // failure shows the error text.
            Assert.Equal("0", p.ExitCode + err);
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Directory.Delete(dir, true);
        }
    }
}
