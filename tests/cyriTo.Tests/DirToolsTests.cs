/*
 * Exercises the static Dir and Tools helpers on real folders: each test takes a fresh temp folder
 * from the shared fixture, builds files there, and checks return values and the resulting disk
 * state. The fixture must run first, because GetQuavatorRoot is expected to find the marker it
 * creates under /quavatorSystems.
 */
using System;
using System.IO;
using Helper.Utils;
using Xunit;

namespace cyriTo.Tests
{
    [Collection("Ftp")]
    public class DirToolsTests
    {
        private readonly FtpFixture _ftp;

        public DirToolsTests(FtpFixture ftp)
        {
            _ftp = ftp;
        }

        /// <summary>
        /// The write time is set after writing, since writing stamps the current time and would
        /// spoil the newer-or-older comparison.
        /// </summary>
        private static string Datei(string pfad, string inhalt, DateTime zeit)
        {
            File.WriteAllText(pfad, inhalt);
            File.SetLastWriteTime(pfad, zeit);
            return pfad;
        }

        [Fact]
        public void Ordner_WurzelUndStandardordner()
        {
            Assert.Equal(FtpFixture.Wurzel, Dir.GetQuavatorRoot());
            // The folder is expected to end with the platform separator, while the config file
            // name follows a literal backslash.
            Assert.Equal(Dir.ProgPfadOS + "Auftrag" + Path.DirectorySeparatorChar, Dir.LokalKonfigPfad());
            Assert.Equal(Dir.ProgPfadOS + "Auftrag\\Lokal.Config", Dir.LokalKonfigDatei("Auftrag"));
            Assert.EndsWith("quavator systems\\", Dir.UserPfadOS);
        }

        [Fact]
        public void Ordner_AnlegenUmbenennenEntfernen()
        {
            string basis = _ftp.NeuerOrdner();
            string quelle = Path.Combine(basis, "A", "B");
            string ziel = Path.Combine(basis, "C");

            Assert.True(Dir.MakePath(quelle));
            Assert.True(Dir.MakePath(Path.Combine(ziel, "alt")));
            // Renaming onto an existing folder is expected to replace it: C's subfolder alt is
            // gone afterwards.
            Assert.True(Dir.RenamePath(quelle, ziel));
            Assert.False(Directory.Exists(quelle));
            Assert.False(Directory.Exists(Path.Combine(ziel, "alt")));
            Assert.True(Dir.RemovePath(Path.Combine(basis, "A")));
            Assert.False(Directory.Exists(Path.Combine(basis, "A")));
            // Removing a missing folder counts as success, while renaming a missing folder fails.
            Assert.True(Dir.RemovePath(Path.Combine(basis, "fehlt")));
            Assert.False(Dir.RenamePath(Path.Combine(basis, "fehlt"), ziel));
            File.WriteAllText(Path.Combine(ziel, "a.txt"), "a");
            Assert.True(Dir.DeletePath(ziel));
            // GetFileSystemEntries would throw on a missing folder, so this shows DeletePath
            // empties C but keeps it.
            Assert.Empty(Directory.GetFileSystemEntries(ziel));
        }

        [Fact]
        public void FileKopieren_NurNeuereDatei()
        {
            string basis = _ftp.NeuerOrdner();
            string quelle = Datei(Path.Combine(basis, "q.txt"), "neu", new DateTime(2020, 1, 2));
            string ziel = Datei(Path.Combine(basis, "z.txt"), "alt!", new DateTime(2020, 1, 3));

            // The source is one day older than the target, so nothing is copied; once the target
            // is moved to a day before the source, the copy happens.
            Assert.False(Dir.FileKopieren(quelle, ziel));
            Assert.Equal("alt!", File.ReadAllText(ziel));
            File.SetLastWriteTime(ziel, new DateTime(2020, 1, 1));
            Assert.True(Dir.FileKopieren(quelle, ziel));
            Assert.Equal("neu", File.ReadAllText(ziel));
            // A missing source gives false rather than an exception.
            Assert.False(Dir.FileKopieren(Path.Combine(basis, "fehlt.txt"), Path.Combine(basis, "x.txt")));
        }

        [Fact]
        public void PfadKopieren_MitUnterordnern()
        {
            string basis = _ftp.NeuerOrdner();
            string quelle = Path.Combine(basis, "Q");
            Directory.CreateDirectory(Path.Combine(quelle, "Sub"));
            File.WriteAllText(Path.Combine(quelle, "a.txt"), "a");
            File.WriteAllText(Path.Combine(quelle, "Sub", "b.txt"), "b");
            var ausgabe = new System.Collections.Generic.List<string>();

            // Both files, including the one in Sub, count toward the result, and the callback
            // receives one line for each.
            Assert.Equal(2, Dir.PfadKopieren(quelle, Path.Combine(basis, "Z"), ausgabe.Add));
            Assert.Equal("b", File.ReadAllText(Path.Combine(basis, "Z", "Sub", "b.txt")));
            Assert.Equal(2, ausgabe.Count);
        }

        [Fact]
        public void Dateien_LoeschenGroesseUmbenennenText()
        {
            string basis = _ftp.NeuerOrdner();
            File.WriteAllText(Path.Combine(basis, "a.tmp"), "a");
            File.WriteAllText(Path.Combine(basis, "b.txt"), new string('x', 3000));

            Assert.Single(Dir.FDel(basis, "*.tmp"));
            Assert.False(File.Exists(Path.Combine(basis, "a.tmp")));
            // A 3000-character file is expected to report 2, so FileSize does not return bytes; a
            // missing file reports 0.
            Assert.Equal(2, Dir.FileSize(Path.Combine(basis, "b.txt")));
            Assert.Equal(0, Dir.FileSize(Path.Combine(basis, "fehlt.txt")));

            string text = Path.Combine(basis, "c.txt");
            // Reading a missing file gives an empty string, and each WriteTextFile appends a line
            // instead of replacing the file.
            Assert.Equal("", Dir.ReadTextFile(text));
            Assert.True(Dir.WriteTextFile(text, "eins"));
            Assert.True(Dir.WriteTextFile(text, "zwei"));
            // Renaming onto the existing b.txt is expected to succeed and replace it.
            Assert.True(Dir.FileRename(text, Path.Combine(basis, "b.txt")));
            Assert.Equal("eins" + Environment.NewLine + "zwei" + Environment.NewLine, Dir.ReadTextFile(Path.Combine(basis, "b.txt")));
        }

        [Fact]
        public void Tools_DienstadressenUndMaschine()
        {
            // Kind "H" and an empty kind both give the http address on port 9000, "t" gives
            // net.tcp on 8000, "R" the REST address on 6666; a third argument is appended as a
            // path segment.
            Assert.Equal("http://srv:9000/quavatorSystems", Tools.GetServiceAdress("srv", "H"));
            Assert.Equal("net.tcp://srv:8000/quavatorSystems/k", Tools.GetServiceAdress("srv", "t", "k"));
            Assert.Equal("http://srv:6666/quavatorRest", Tools.GetServiceAdress("srv", "R"));
            Assert.Equal("http://srv:9000/quavatorSystems/k", Tools.GetServiceAdress("srv", "", "k"));
            // All machine flags are expected false on a test host.
            Assert.False(Tools.IsMagic || Tools.IsIxtatec || Tools.IsTESTSRV);
            Assert.Equal(Environment.Is64BitProcess, Tools.Is64BitAppl);
        }
    }
}
