/*
 * Checks the local prerequisites for signing (a Java runtime and the akisp11.dll library) and
 * refreshes a downloaded certificate store file. Each public check returns a DependencyCheckResult
 * with a status, a Turkish message and, where useful, a download link. Exceptions are caught and
 * reported as an Error status rather than thrown. OpenUrlInBrowser can open a result's
 * DownloadUrl. CheckJava relies on the private registry and PATH probes, then on GetJavaVersion
 * for the version text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Net;

namespace RemoteSignClient.Helper
{

    /// <summary>
    /// Outcome of one check. DownloadUrl is set whenever a fix link applies, and also on a
    /// successful store update; Exception is filled only by UpdateSertifikaDeposu.
    /// </summary>
    public class DependencyCheckResult
    {
        public string Name { get; set; }
        public DependencyStatus Status { get; set; }
        public string Message { get; set; }
        public string DownloadUrl { get; set; }
        public Exception Exception { get; set; }
    }

    public static class DependencyHelper
    {
        /// <summary>
        /// Read from application settings on every access; UpdateSertifikaDeposu uses it as both
        /// the download source and the reported DownloadUrl.
        /// </summary>
        private static string SertifikaDeposuUrl => Properties.Settings.Default.SertifikaDeposuUrl;

        public static DependencyCheckResult CheckJava()
        {

            var result = new DependencyCheckResult { Name = "Java" };

            try
            {
                // Short-circuits: java is only launched from PATH when neither registry key points
                // at an existing JavaHome directory.
                bool found = IsJavaInstalledOnKey("SOFTWARE\\JavaSoft\\Java Runtime Environment") ||
                            IsJavaInstalledOnKey("SOFTWARE\\WOW6432Node\\JavaSoft\\Java Runtime Environment") ||
                            IsJavaOnPath();

                if (found)
                {
                    string version = GetJavaVersion();
                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        Version parsed;
                        // Only the part before '_' is parsed, so "1.8.0_291" becomes 1.8.0. When
                        // TryParse fails, for example on a single-number version like "21", parsed
                        // is set to null.
                        Version.TryParse(version.Split('_')[0], out parsed);
                        var required = new Version(1, 8);

                        // A null parsed value counts as installed. 1.8.0 is not below 1.8, because
                        // build 0 compares above the unset build (-1) of the required version,
                        // while "1.7.0_80" gives 1.7.0 and fails.
                        if (parsed != null && parsed < required)
                        {
                            result.Status = DependencyStatus.Error;
                            result.Message = "Java eski (Versiyon " + version + "). Lütfen Java 1.8 veya üzeri yükleyin.";
                            result.DownloadUrl = "https://adoptium.net/temurin/releases/";
                            return result;
                        }

                        result.Status = DependencyStatus.Installed;
                        result.Message = "Java yüklü (Versiyon " + version + ")";
                        return result;
                    }

                    // Java was found but the version text could not be read, for instance because
                    // "java -version" failed even though the registry entry exists.
                    result.Status = DependencyStatus.Installed;
                    result.Message = "Java yüklü (versiyon alınamadı)";
                    return result;
                }

                result.Status = DependencyStatus.NotInstalled;
                result.Message = "Java bulunamadı.";
                result.DownloadUrl = "https://adoptium.net/temurin/releases/";
            }
            catch (Exception ex)
            {
                result.Status = DependencyStatus.Error;
                result.Message = "Java kontrol edilirken hata oluştu: " + ex.Message;
                result.DownloadUrl = "https://adoptium.net/";
            }

            return result;

        }

        private static bool IsJavaInstalledOnKey(string keyPath)
        {
            // A null key means this registry view has no such entry. The CurrentVersion value
            // names the subkey, for example "1.8", that holds JavaHome.
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key == null) return false;
                var currentVersion = key.GetValue("CurrentVersion") as string;
                if (string.IsNullOrEmpty(currentVersion)) return false;
                using (var subKey = key.OpenSubKey(currentVersion))
                {
                    if (subKey == null) return false;
                    var javaHome = subKey.GetValue("JavaHome") as string;
                    return !string.IsNullOrEmpty(javaHome) && Directory.Exists(javaHome);
                }
            }
        }

        /// <summary>
        /// Runs "java -version", which prints to stderr, and returns the text between the first and
        /// last double quote of its first non-empty line: `java version "1.8.0_291"` gives
        /// 1.8.0_291. Returns null on a launch failure or when the line has no quoted part.
        /// </summary>
        public static string GetJavaVersion()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "java",
                    Arguments = "-version",
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var p = Process.Start(psi))
                {
                    // ReadToEnd returns only after the process closes stderr, so the timed wait
                    // that follows is a short final wait for exit.
                    string output = p.StandardError.ReadToEnd();
                    p.WaitForExit(2000);
                    var firstLine = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                    if (string.IsNullOrEmpty(firstLine)) return null;
                    int start = firstLine.IndexOf("\"", StringComparison.Ordinal) + 1;
                    int end = firstLine.LastIndexOf("\"", StringComparison.Ordinal);
                    // With no quote, IndexOf gives -1 and start becomes 0, so this test rejects
                    // it. With a single quote, end equals start - 1 and is rejected too.
                    if (start > 0 && end > start)
                        return firstLine.Substring(start, end - start);
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tests only whether "java" can be launched from PATH; the output streams are redirected
        /// but never read.
        /// </summary>
        private static bool IsJavaOnPath()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "java",
                    Arguments = "-version",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var p = Process.Start(psi))
                {
                    if (p == null) return false;
                    // Exit codes 0 and 1 both count as present, as does a process still running
                    // after three seconds; a missing executable instead throws and returns false.
                    return !p.WaitForExit(3000) || p.ExitCode == 0 || p.ExitCode == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the file-version resource of the DLL; returns null when the file does not exist.
        /// </summary>
        public static string GetDllVersion(string dllPath)
        {
            if (File.Exists(dllPath))
            {
                var fvi = FileVersionInfo.GetVersionInfo(dllPath);
                return fvi.FileVersion;
            }
            return null;
        }

        public static DependencyCheckResult CheckAkis()
        {
            var result = new DependencyCheckResult { Name = "Akis / akisp11.dll" };

            try
            {
                var windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                // System32 is checked before SysWOW64, and the first file found is the one whose
                // version is reported.
                var system32 = Path.Combine(windir, "System32", "akisp11.dll");
                var sys32Wow64 = Path.Combine(windir, "SysWOW64", "akisp11.dll");

                string dllPath = null;
                if (File.Exists(system32)) dllPath = system32;
                else if (File.Exists(sys32Wow64)) dllPath = sys32Wow64;

                if (dllPath != null)
                {
                    var version = GetDllVersion(dllPath);
                    result.Status = DependencyStatus.Installed;
                    result.Message = (version != null) ? "Akis bulundu (v" + version + ")" : "Akis bulundu";
                    return result;
                }

                result.Status = DependencyStatus.NotInstalled;
                result.Message = "Akis middleware bulunamadı.";
                result.DownloadUrl = "https://kamusm.bilgem.tubitak.gov.tr/akiskart/urunler/akiskart.jsp";
            }
            catch (Exception ex)
            {
                result.Status = DependencyStatus.Error;
                result.Message = "Akis kontrol edilirken hata oluştu: " + ex.Message;
                result.DownloadUrl = "https://kamusm.bilgem.tubitak.gov.tr/";
            }

            return result;
        }

        /// <summary>
        /// Downloads the certificate store to .sertifikadeposu\SertifikaDeposu.svt under the user
        /// profile, creating the folder if needed. Every call downloads again, and errors are kept
        /// in result.Exception as well as the message.
        /// </summary>
        public static DependencyCheckResult UpdateSertifikaDeposu()
        {
            var result = new DependencyCheckResult { Name = "Sertifika Deposu" };

            try
            {
                var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var depoKlasoru = Path.Combine(userProfile, ".sertifikadeposu");
                var depoDosyasi = Path.Combine(depoKlasoru, "SertifikaDeposu.svt");

                if (!Directory.Exists(depoKlasoru))
                {
                    Directory.CreateDirectory(depoKlasoru);
                }

                // OR-ing adds TLS 1.2 to the process-wide protocol set without dropping others;
                // SignRequestService.CreateHttpClient instead assigns the whole set.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                using (var client = new WebClient())
                {
                    // A fresh copy is downloaded beside the store file on every call and replaces
                    // it only once complete, so a failed download leaves the old store in place.
                    client.DownloadFile(SertifikaDeposuUrl, depoDosyasi + ".tmp");
                }
                // Copy-with-overwrite plus Delete is used because File.Move throws when the
                // destination already exists.
                File.Copy(depoDosyasi + ".tmp", depoDosyasi, true);
                File.Delete(depoDosyasi + ".tmp");

                DateTime sonGuncelleme = File.GetLastWriteTime(depoDosyasi);
                result.Status = DependencyStatus.Installed;
                // The timestamp is the store file's last write time, shown as dd.MM.yyyy HH:mm.
                result.Message = string.Format("SVT güncellendi ({0:dd.MM.yyyy HH:mm}).", sonGuncelleme);
                result.DownloadUrl = SertifikaDeposuUrl;
            }
            catch (Exception ex)
            {
                result.Status = DependencyStatus.Error;
                result.Message = "Sertifika deposu güncellenirken hata oluştu: " + ex.Message;
                result.Exception = ex;
                result.DownloadUrl = SertifikaDeposuUrl;
            }

            return result;
        }

        /// <summary>
        /// UseShellExecute hands the URL to the shell, which opens the default handler. Blank input
        /// is ignored, and launch failures are swallowed so callers never see an exception.
        /// </summary>
        public static void OpenUrlInBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch
            {
                // ignore failures
            }
        }
    }
}
