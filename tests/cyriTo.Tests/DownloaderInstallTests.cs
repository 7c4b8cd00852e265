/*
 * Checks DownloaderInstall end to end against the FTP server. Each test fills a server folder V<n>
 * with Dateiliste.txt and files whose content is "Server " plus the name, and builds a local root
 * whose InstallDir holds an older list, an obsolete alt.dll and a local cyriTo.exe. It then
 * compares the returned count, the files left in InstallDir and the reported lines.
 */
using System.Collections.Generic;
using System.IO;
using solvaNex;
using Xunit;

namespace cyriTo.Tests
{
    [Collection("Ftp")]
    public class DownloaderInstallTests
    {
        private readonly FtpFixture _ftp;

        public DownloaderInstallTests(FtpFixture ftp)
        {
            _ftp = ftp;
        }

        // Installation mit Liste der Version und einer alten Datei
        private string Installation(string version)
        {
            // Each call gets a fresh root, so tests never see each other's InstallDir.
            string root = _ftp.NeuerOrdner();
            string install = Path.Combine(root, "InstallDir");
            // alt.dll is in the local list but not on the server, so its disappearance shows that
            // the old installation was cleared.
            FtpFixture.Liste(install, version, "alt.dll");
            File.WriteAllText(Path.Combine(install, "alt.dll"), "alt");
            File.WriteAllText(Path.Combine(install, "cyriTo.exe"), "lokal");
            return root;
        }

        private static DownloaderInstall Downloader(string root, int version = 0)
        {
            // quavatorRoot is set to the temp root, under which the tests then look for
            // InstallDir.
            return new DownloaderInstall(version) { quavatorRoot = root };
        }

        [Fact]
        public void NeuereListe_LaedtDateienDesKatalogs()
        {
            _ftp.ServerOrdner(16, "16.3.1", "Log4Net.dll", "Admin.zip", "cyriTo.exe", "Fremd.txt");
            string root = Installation("16.2.0");
            var lines = new List<string>();

            int anzahl = Downloader(root).DownloadInstall(lines.Add);

            string install = Path.Combine(root, "InstallDir");
            // Fremd.txt is listed and on the server, yet it is expected neither in the count nor
            // in InstallDir.
            Assert.Equal(4, anzahl); // Dateiliste.txt, cyriTo.exe, Log4Net.dll, Admin.zip
            Assert.Equal("Server Log4Net.dll", File.ReadAllText(Path.Combine(install, "Log4Net.dll")));
            Assert.Equal("Server cyriTo.exe", File.ReadAllText(Path.Combine(install, "cyriTo.exe")));
            Assert.False(File.Exists(Path.Combine(install, "alt.dll")));
            Assert.False(File.Exists(Path.Combine(install, "Fremd.txt")));
            // Version 16.3.1 is reported with the build padded to four digits.
            Assert.Contains("Neue Version: V 16.3.0001", lines);
            Assert.Contains("Neue InstDir Version: V 16.3.0001", lines);
            // Without Debug no "; " detail lines appear, and Admin.zip is counted without any line
            // naming it.
            Assert.DoesNotContain(lines, z => z.StartsWith("; ") || z.Contains("Admin.zip"));
            // Download.log is expected to hold exactly the reported lines, compared after removing
            // carriage returns and the final line break.
            Assert.Equal(string.Join("\n", lines), File.ReadAllText(Path.Combine(install, "Download.log")).Replace("\r", "").TrimEnd());
        }

        [Fact]
        public void GleicheListe_KeinUpdate_AusserMitForce()
        {
            _ftp.ServerOrdner(16, "16.2.0", "Admin.zip");
            string root = Installation("16.2.0");
            var lines = new List<string>();
            DownloaderInstall downloader = Downloader(root);

            // Equal versions give 0 and keep alt.dll.
            Assert.Equal(0, downloader.DownloadInstall(lines.Add));
            Assert.Contains("# Kein Update notwendig - neuere Version vorhanden", lines);
            Assert.True(File.Exists(Path.Combine(root, "InstallDir", "alt.dll")));

            lines.Clear();
            downloader.Force = true;
            downloader.Debug = true;
            // Force downloads anyway: 2 counts the list and Admin.zip, and Debug adds the numbered
            // "; " line.
            Assert.Equal(2, downloader.DownloadInstall(lines.Add));
            Assert.Contains("; +  2. Admin.zip", lines);
            Assert.False(File.Exists(Path.Combine(root, "InstallDir", "alt.dll")));
        }

        [Fact]
        public void ImInstallDir_BleibtCyriToErhalten()
        {
            _ftp.ServerOrdner(16, "16.3.1", "cyriTo.exe", "Admin.zip");
            string root = Installation("16.2.0");
            string install = Path.Combine(root, "InstallDir");
            string vorher = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so it is restored in finally to keep later
            // tests from running inside this temp folder.
            Directory.SetCurrentDirectory(install);
            try
            {
                DownloaderInstall downloader = Downloader(root);
                // Running from inside InstallDir makes IsInTarget true, and then the listed
                // cyriTo.exe is skipped: the count is 2 and the local copy keeps "lokal".
                Assert.True(downloader.IsInTarget);
                Assert.Equal(2, downloader.DownloadInstall());
            }
            finally
            {
                Directory.SetCurrentDirectory(vorher);
            }
            Assert.Equal("lokal", File.ReadAllText(Path.Combine(install, "cyriTo.exe")));
            Assert.False(File.Exists(Path.Combine(install, "alt.dll")));
        }

        [Fact]
        public void Version14_VergleichtListeVonV14()
        {
            _ftp.ServerOrdner(16, "16.3.1", "Admin.zip");
            _ftp.ServerOrdner(14, "14.9.1", "Admin.zip");
            string root = Installation("15.0.0");
            var lines = new List<string>();

            // Version 14 reads the V14 list (14.9.1), which is older than the local 15.0.0, so
            // nothing is installed although V16 is newer.
            Assert.Equal(0, Downloader(root, 14).DownloadInstall(lines.Add));
            Assert.Contains("Ftp  Version: V 14.9.0001", lines);
            Assert.Contains("# Kein Update notwendig - neuere Version vorhanden", lines);
        }

        [Fact]
        public void DownloadTest_LaedtUndNenntGroessen()
        {
            string[] dateien = { "quavatorAufInstall.exe", "Admin.zip", "log4net.dll", "ralneVel.zip", "LLRedist.zip",
                                 "PSwoyTask.zip", "AufDB.repos", "Newtonsoft.Json.dll", "SQLSysClrTypes.msi" };
            // Only V14 exists on the server here, so any lookup under /V16 fails.
            _ftp.ServerOrdner(14, "14.9.1", dateien);
            string root = _ftp.NeuerOrdner();
            var lines = new List<string>();
            DownloaderInstall downloader = Downloader(root);
            downloader.Debug = true;

            downloader.DownloadTest(lines.Add);

            // Three "+" lines and five non-debug size lines are expected, each size being the
            // length of the "Server " content, or -1 for x.cs2, which is not on the server.
            Assert.Equal(3, lines.FindAll(z => z == "+").Count);
            Assert.True(File.Exists(Path.Combine(root, "InstallDir", "quavatorAufInstall.exe")));
            Assert.Contains("x.cs2 ==> -1", lines);
            List<string> groessen = lines.FindAll(z => !z.StartsWith(";") && z.Contains(" ==> "));
            Assert.Equal(5, groessen.Count);
            foreach (string zeile in groessen)
            {
                string name = zeile.Substring(0, zeile.IndexOf(" ==> "));
                long laenge = name == "x.cs2" ? -1 : ("Server " + name).Length;
                Assert.Equal(name + " ==> " + laenge, zeile);
            }
            // 29 is the length of "Server quavatorAufInstall.exe": 7 plus 22 characters.
            Assert.Contains("; 13 True quavatorAufInstall.exe ==> 29", lines);
            Assert.Contains("; 13 False /V16/quavatorAufInstall.exe ==> -1", lines);
        }
    }
}
