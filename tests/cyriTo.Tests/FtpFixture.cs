/*
 * Shared xUnit fixture for every class in the "Ftp" collection: it starts the Python FTP server
 * script on a fresh temp folder, waits until port 21 accepts connections, and makes sure
 * /quavatorSystems carries its config marker. Tests lay out server folders with ServerOrdner and
 * Liste and get scratch space from NeuerOrdner; Dispose stops the server and removes what was
 * created. Parallel runs are off for the whole assembly because all tests share this server, the
 * fixed root and the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cyriTo.Tests
{
    [CollectionDefinition("Ftp")]
    public class FtpCollection : ICollectionFixture<FtpFixture>
    {
    }

    /// <summary>
    /// Startet den FTP-Stand-in (stubs/ftpserver.py) auf einem Testordner und markiert
    /// /quavatorSystems als Installationswurzel, falls es sie noch nicht gibt.
    /// </summary>
    public class FtpFixture : IDisposable
    {
        public const string Wurzel = "/quavatorSystems";
        /// <summary>
        /// A GUID makes the folder unique per fixture instance; all test data lives below it, so
        /// Dispose deletes it in one step.
        /// </summary>
        public string Basis { get; } = Path.Combine(Path.GetTempPath(), "cyriTo-" + Guid.NewGuid().ToString("N"));
        public string Server => Path.Combine(Basis, "ftp");

        private readonly Process _ftp;
        /// <summary>
        /// Field initializers run before the constructor body creates the marker, so this records
        /// whether the root existed beforehand.
        /// </summary>
        private readonly bool _wurzelAngelegt = !Directory.Exists(Wurzel);

        public FtpFixture()
        {
            Directory.CreateDirectory(Server);
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder until a parent contains stubs/ftpserver.py.
            while (!File.Exists(Path.Combine(repo, "stubs", "ftpserver.py")))
            {
                repo = Path.GetDirectoryName(repo);
            }
            var start = new ProcessStartInfo("/usr/bin/python3",
                $"\"{Path.Combine(repo, "stubs", "ftpserver.py")}\" \"{Server}\"")
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            _ftp = Process.Start(start);
            // The empty handlers together with BeginReadLine keep draining the redirected output,
            // so the server cannot block on a full pipe.
            _ftp.ErrorDataReceived += (s, e) => { };
            _ftp.OutputDataReceived += (s, e) => { };
            _ftp.BeginErrorReadLine();
            _ftp.BeginOutputReadLine();
            // Polls up to 100 times, 100 ms apart, about ten seconds; setup continues even if the
            // port never opens.
            for (int i = 0; i < 100 && !Erreichbar(); i++)
            {
                Thread.Sleep(100);
            }
            string marker = Path.Combine(Wurzel, "Config", "quavatorService.json");
            // An existing marker is left as it is; only a missing one is written, as an empty JSON
            // object.
            if (!File.Exists(marker))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(marker));
                File.WriteAllText(marker, "{}");
            }
        }

        private static bool Erreichbar()
        {
            try
            {
                using (new TcpClient("127.0.0.1", 21))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>leert den Serverordner V&lt;version&gt; und legt Dateiliste und Dateien hinein</summary>
        public string ServerOrdner(int version, string listenVersion, params string[] dateien)
        {
            // Deleting the old folder first keeps files from an earlier test out of the new one.
            string ordner = Path.Combine(Server, "V" + version);
            if (Directory.Exists(ordner))
            {
                Directory.Delete(ordner, true);
            }
            Liste(ordner, listenVersion, dateien);
            foreach (string datei in dateien)
            {
                // The content "Server " plus the name lets tests tell server copies from local
                // files and predict their length.
                File.WriteAllText(Path.Combine(ordner, datei), "Server " + datei);
            }
            return ordner;
        }

        public static void Liste(string ordner, string version, params string[] dateien)
        {
            Directory.CreateDirectory(ordner);
            // The list starts with a version line and an install-time line, then one file name per
            // line; an existing list is overwritten.
            File.WriteAllLines(Path.Combine(ordner, "Dateiliste.txt"),
                new[] { "! Aktuell Version: V " + version, "! installiert am 28.03.2016 um 13:19:49" }.Concat(dateien));
        }

        public string NeuerOrdner()
        {
            string ordner = Path.Combine(Basis, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            return ordner;
        }

        public void Dispose()
        {
            // Waiting for exit before deleting ensures the process no longer runs in the folder
            // being removed.
            _ftp.Kill();
            _ftp.WaitForExit();
            Directory.Delete(Basis, true);
            // The root is removed only if this fixture created it.
            if (_wurzelAngelegt)
            {
                Directory.Delete(Wurzel, true);
            }
        }
    }
}
