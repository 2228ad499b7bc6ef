/*
 * Tests the helper classes: the ATR to PKCS#11 library mapping, logging and the PIN-blocked flag,
 * key usage text, the Akis and Java dependency checks, and the starter's error output. Tests that
 * change process-wide state (Logger.PIN_Blocked, the working directory) or build temporary folders
 * restore or delete them in finally, so later tests start clean. The Java and starter tests depend
 * on the machine: an installed Java, and a built starter run under mono.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509.Extensions;
using RemoteSignClient.Helper;
using Xunit;

namespace RemoteSignClient.Tests
{
    public class HelperTests
    {
        [Fact]
        public void TokenDllMapper_MapsKnownAtrAndRefusesUnknown()
        {
            // Matching is exact: an unknown ATR gives null, and so does the known one in lower
            // case.
            Assert.Equal(@"C:\Windows\System32\akisp11.dll", TokenDllMapper.GetDllPathByAtr(Stand.AkisAtr));
            Assert.Null(TokenDllMapper.GetDllPathByAtr("3B00"));
            Assert.Null(TokenDllMapper.GetDllPathByAtr(Stand.AkisAtr.ToLowerInvariant()));
        }

        [Fact]
        public void Logger_WritesToLogFileAndTurkishPinKilitliSetsPinBlocked()
        {
            // PIN_Blocked is static and frmSignList reads it too, so it is reset before and after
            // this test to leave other tests unaffected.
            Logger.PIN_Blocked = false;
            try
            {
                Logger.Info("HelperTests", "sıradan mesaj");
                Assert.False(Logger.PIN_Blocked);

                // The message uses the dotted capital İ; an Error with this text is expected to
                // set the flag, while the ordinary Info above left it false.
                Logger.Error("HelperTests", "İşlem durdu: PİN KİLİTLİ");
                Assert.True(Logger.PIN_Blocked);

                string log = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log"), "log_*.txt")
                    .Select(File.ReadAllText).Last(t => t.Contains("PİN KİLİTLİ"));
                Assert.Contains("Seviye   : ERROR", log);
                Assert.Contains("Fonksiyon: HelperTests", log);
            }
            finally
            {
                Logger.PIN_Blocked = false;
            }
        }

        /// <summary>
        /// This is a static method, so DoCallBack can run it in the other domain without
        /// marshalling a target object.
        /// </summary>
        private static void LogOnce() => Logger.Info("HelperTests", "log klasörü yok");

        [Fact]
        public void Logger_WithoutItsFolder_DropsTheEntryAndDoesNotThrow()
        {
            // A file named "log" where the log folder would be made, in a domain based there.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "log"), "");
            // The new domain loads assemblies from its own ApplicationBase, so the test and
            // program binaries are copied there first.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Concat(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.exe")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var domain = AppDomain.CreateDomain("log", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                // The test passes if the call returns without an exception; nothing here checks
                // where the entry went.
                domain.DoCallBack(LogOnce);
            }
            finally
            {
                // Unloading first releases the copied assemblies the domain holds, so the folder
                // can then be deleted.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void GetKeyUsageText_DigitalSignatureCodeSigningOrNeither()
        {
            var digitalSignature = new KeyUsageExtension { KeyUsage = KeyUsages.digitalSignature };
            var keyEncipherment = new KeyUsageExtension { KeyUsage = KeyUsages.keyEncipherment };
            var codeSigning = new ExtendedKeyUsageExtension();
            // 1.3.6.1.5.5.7.3.3 is the code-signing purpose, and 1.3.6.1.5.5.7.3.1 below is server
            // authentication, which is expected to count as neither.
            codeSigning.KeyPurpose.Add("1.3.6.1.5.5.7.3.3");
            var serverAuth = new ExtendedKeyUsageExtension();
            serverAuth.KeyPurpose.Add("1.3.6.1.5.5.7.3.1");

            // Builds a 30-day certificate for CN=Test with only the given extensions; with none,
            // it has no key usage at all.
            string Usage(params Mono.Security.X509.X509Extension[] extensions) =>
                CertificateHelper.GetKeyUsageText(new X509Certificate2(Stand.MakeCertificate("CN=Test", DateTime.Now.AddDays(30), extensions)));

            Assert.Equal("Dijital imzalama", Usage(digitalSignature));
            Assert.Equal("Dijital imzalama (EKU)", Usage(keyEncipherment, codeSigning));
            Assert.Equal("Tanımsız", Usage(keyEncipherment, serverAuth));
            Assert.Equal("Tanımsız", Usage());
        }

        [Fact]
        public void CheckAkis_FindsSystem32AkisDllUnderWorkingFolderOrOffersDownload()
        {
            string before = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                // CheckAkis is expected to look for System32/akisp11.dll under the working folder,
                // so an empty temp folder gives NotInstalled with a download URL.
                Environment.CurrentDirectory = dir;
                var missing = DependencyHelper.CheckAkis();
                Assert.Equal(DependencyStatus.NotInstalled, missing.Status);
                Assert.Equal("Akis middleware bulunamadı.", missing.Message);
                Assert.False(string.IsNullOrEmpty(missing.DownloadUrl));

                Directory.CreateDirectory(Path.Combine(dir, "System32"));
                // An empty file is enough for Installed, so only the file's presence is checked.
                File.WriteAllText(Path.Combine(dir, "System32", "akisp11.dll"), "");
                var found = DependencyHelper.CheckAkis();
                Assert.Equal(DependencyStatus.Installed, found.Status);
                Assert.StartsWith("Akis bulundu", found.Message);
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CheckJava_ReportsTheInstalledVersion()
        {
            var java = DependencyHelper.CheckJava();
            Assert.Equal(DependencyStatus.Installed, java.Status);
            Assert.StartsWith("Java yüklü (Versiyon ", java.Message);
        }

        [Fact]
        public void Starter_WithoutClientFolder_PrintsHataAndExpectedPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Stand.Root, "out", "RemoteSignClient_Start.exe"), Path.Combine(dir, "RemoteSignClient_Start.exe"));
            var psi = new ProcessStartInfo("mono", Path.Combine(dir, "RemoteSignClient_Start.exe")) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var starter = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child process.
                string output = starter.StandardOutput.ReadToEnd();
                starter.WaitForExit();
                Assert.Contains("HATA: RemoteSignClient.exe bulunamadı.", output);
                Assert.Contains("Beklenen yol: " + Path.Combine(dir, "RemoteSignClient_1.0.0.0", "RemoteSignClient.exe"), output);
            }
            Directory.Delete(dir, true);
        }
    }
}
