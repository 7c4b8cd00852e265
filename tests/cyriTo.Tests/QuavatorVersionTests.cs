/*
 * Checks quavatorVersion: parsing the header and file lines of Dateiliste.txt, the formatted and
 * numeric version, the comparison between a local folder and the FTP server, and the helpers for
 * clearing an install folder and naming temp files.
 */
using System;
using System.IO;
using solvaNex;
using Xunit;

namespace cyriTo.Tests
{
    [Collection("Ftp")]
    public class QuavatorVersionTests
    {
        private readonly FtpFixture _ftp;

        public QuavatorVersionTests(FtpFixture ftp)
        {
            _ftp = ftp;
        }

        [Fact]
        public void Ordner_ListeMitUnterstrichUndKomma()
        {
            string ordner = _ftp.NeuerOrdner();
            // Besides "! " comments, the name without a dot and the setup, config, vshost, log,
            // manifest, pdb and release entries are expected to be dropped; the rest get the
            // folder prepended.
            File.WriteAllLines(Path.Combine(ordner, "Dateiliste.txt"), new[]
            {
                "! Aktuell Version: V 3_54_12", "! installiert am 28.03.2016 um 13,19", "! Kommentar.txt",
                "Prog.exe", "Sub\\Daten.dll", "ohnePunkt", "Setup.exe", "Lokal.Config", "Prog.vshost.exe",
                "rdm.log", "Prog.exe.manifest", "Prog.pdb", "Prog.release"
            });

            quavatorVersion version = quavatorVersion.CreateVersion_Dir(ordner);

            // "3_54_12" parses like "3.54.12", and a comma in the time works like a colon.
            Assert.Equal(new Version(3, 54, 12), version.AktVersion);
            Assert.Equal("V 3.54.0012", version.FrmVersion());
            // 3540012 is 3 * 1000000 + 54 * 10000 + 12; FrmVersion pads the build to four digits.
            Assert.Equal(3540012, version.NumVersion());
            Assert.False(version.IsEmpty());
            Assert.Equal(new DateTime(2016, 3, 28, 13, 19, 0), version.AktDatum);
            Assert.Equal(new[] { Path.Combine(ordner, "Prog.exe"), Path.Combine(ordner, "Sub\\Daten.dll") }, version.AktDateien);
        }

        [Fact]
        public void UngueltigeListe_GibtFalseUndStandardwerte()
        {
            var version = new quavatorVersion();
            // A list with only header lines, or whose second line lacks the "!", is rejected, and
            // the defaults stay: version 16.0.0, the start of the current year, no files.
            Assert.False(version.GetVersionFromListe(new[] { "! V 3.5.1", "! am 28.03.2016 um 13:19" }));
            Assert.Equal(new Version(16, 0, 0), version.AktVersion);
            Assert.True(version.IsEmpty());
            Assert.False(version.GetVersionFromListe(new[] { "! V 3.5.1", "installiert am 28.03.2016 um 13:19", "Prog.exe" }));
            Assert.Equal(new DateTime(DateTime.Now.Year, 1, 1), version.AktDatum);
            Assert.Empty(version.AktDateien);
            // An empty folder has no list, so reading it fails.
            Assert.False(version.GetVersionFromDir(_ftp.NeuerOrdner()));
        }

        [Fact]
        public void DatumOhneKultur_GibtMinValue()
        {
            var version = new quavatorVersion();
            // With an unreadable date but a valid time, the list is still accepted and the date
            // part falls back to DateTime.MinValue.
            Assert.True(version.GetVersionFromListe(new[] { "! V 3.5.1", "! am 99.99.kein um 10:30", "Prog.exe" }));
            Assert.Equal(DateTime.MinValue.AddHours(10).AddMinutes(30), version.AktDatum);
        }

        [Fact]
        public void IsNewerVersion_GegenServer()
        {
            _ftp.ServerOrdner(16, "16.3.1", "Admin.zip");
            string install = _ftp.NeuerOrdner();

            FtpFixture.Liste(install, "16.2.0", "Prog.exe");
            // Against the server's 16.3.1, a local 16.2.0 gets the plain version, a local 15.9.0
            // with a lower major version gets it framed in "!!!", and an equal version gives "".
            Assert.Equal("V 16.3.0001", quavatorVersion.IsNewerVersion(install));
            FtpFixture.Liste(install, "15.9.0", "Prog.exe");
            Assert.Equal("!!! V 16.3.0001 !!!", quavatorVersion.IsNewerVersion(install));
            FtpFixture.Liste(install, "16.3.1", "Prog.exe");
            Assert.Equal("", quavatorVersion.IsNewerVersion(install));

            File.Delete(Path.Combine(_ftp.Server, "V16", "Dateiliste.txt"));
            FtpFixture.Liste(install, "16.2.0", "Prog.exe");
            // Without a server list the result is "", and the failure shows up in LastError
            // instead of as an exception.
            Assert.Equal("", quavatorVersion.IsNewerVersion(install));
            Assert.NotEqual("", quavatorVersion.CreateVersion_Ftp().LastError);
        }

        [Fact]
        public void DeleteInstallDir_NurDateienDerObersteEbene()
        {
            string ordner = _ftp.NeuerOrdner();
            Directory.CreateDirectory(Path.Combine(ordner, "Sub"));
            File.WriteAllText(Path.Combine(ordner, "a.exe"), "a");
            File.WriteAllText(Path.Combine(ordner, "Sub", "b.dll"), "b");

            new quavatorVersion().DeleteInstallDir(ordner);

            // Only top-level files are removed; Sub and its file survive.
            Assert.Empty(Directory.GetFiles(ordner));
            Assert.True(File.Exists(Path.Combine(ordner, "Sub", "b.dll")));
            // TempDatei drops the slash and appends "Dateiliste.txt", placing the name in the temp
            // folder.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "V16xDateiliste.txt"), quavatorVersion.TempDatei("V16/x"));
        }
    }
}
