using System;
using System.Diagnostics;
using System.IO;
using melvaVel.CmdLine;
using Xunit;

namespace cyriTo.Tests
{
    public class ProgMngrTests
    {
        private static ProgMngr Mngr(params string[] args)
        {
            var prog = new ProgMngr(args);
            prog.AddParam("Force", "Flag", 'B', false);
            prog.AddParam("Datum", "Datum", 'D');
            prog.AddParam("Zahl", "Zahl", 'I', 0);
            prog.AddParam("Zeile", "Text", 'S', "");
            return prog;
        }

        [Fact]
        public void Optionen_TypenAbkuerzungenUndWerte()
        {
            // Expected: "/" works like "-", unique prefixes such as Fo, Zah and Zei select their
            // parameter, a value is cut at a second "=", an unknown option is not in Values, and a
            // bare word lands in Values.
            ProgMngr prog = Mngr("prog.exe", "/Fo", "-Datum=01.02.2020", "-Zah=12", "-Zei=a=b", "-Unbekannt", "wert1");

            Assert.True(prog.GetOptions());
            Assert.Equal(true, prog["F"]);
            Assert.Equal(new DateTime(2020, 2, 1), prog["Datum"]);
            // GetAktParam returns the raw text, while the indexer gives the converted value.
            Assert.Equal("12", prog.GetAktParam("Zahl"));
            Assert.Equal("a", prog["Zeile"]);
            // "Z" matches both Zahl and Zeile, so the lookup gives null.
            Assert.Null(prog["Z"]);
            Assert.Equal(new[] { "wert1" }, prog.Values);
        }

        [Fact]
        public void Optionen_UngueltigeWerte()
        {
            ProgMngr prog = Mngr("prog.exe", "-Datum=kein", "-Zahl=abc");

            Assert.True(prog.GetOptions());
            // Unparsable values fall back to null for a date and 0 for a number, and an unset flag
            // keeps its default.
            Assert.Null(prog["Datum"]);
            Assert.Equal(0, prog["Zahl"]);
            Assert.Equal(false, prog["Force"]);
        }

        [Fact]
        public void Optionen_FlagOhneDefaultExakterNameLeereArgumente()
        {
            var prog = new ProgMngr(new[] { "prog.exe", "-Test", "-Testlauf=x" });
            // An exact name wins over a longer parameter it prefixes; a flag without a default
            // becomes true when given.
            prog.AddParam("Test", "Flag", 'B');
            prog.AddParam("Testlauf", "Text", 'S');
            // Both actions throw, so any info or error message would fail the test.
            prog.InfoAction = prog.ErrorAction = z => throw new InvalidOperationException(z);

            Assert.True(prog.GetOptions());
            Assert.Equal(true, prog["Test"]);
            Assert.Equal("x", prog["Testlauf"]);
            // Even an empty argument array, without a program name, parses successfully.
            Assert.True(new ProgMngr(new string[0]).GetOptions());
        }

        // Stop beendet den Prozess: Hilfe und mehrdeutige Option im gestarteten cyriTo
        private static string CyriTo(string arg, out int exitCode)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cyriTo.exe") + "\" " + arg)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
            };
            using (Process cyriTo = Process.Start(start))
            {
                // Closing standard input answers the "Weiter mit <CR>" prompt with end of input
                // instead of leaving the process waiting.
                cyriTo.StandardInput.Close();
                // Reading all output before WaitForExit prevents a deadlock on a full output pipe.
                string ausgabe = cyriTo.StandardOutput.ReadToEnd();
                cyriTo.WaitForExit();
                exitCode = cyriTo.ExitCode;
                return ausgabe;
            }
        }

        [Fact]
        public void Hilfe_ZeigtOptionenUndEndetMit1000()
        {
            string ausgabe = CyriTo("-?", out int exitCode);

            // The exit status keeps only its low byte, so 1000 is compared as 1000 & 0xFF.
            Assert.Equal(1000 & 0xFF, exitCode);
            Assert.Contains("#===  cyriTo V 16  ===", ausgabe);
            Assert.Contains("cyriTo -Version=Zahl -Force -Debug -Test", ausgabe);
            Assert.Matches(@"- Force +.* +\[False\]", ausgabe);
            Assert.Contains("Weiter mit <CR>", ausgabe);
        }

        [Fact]
        public void MehrdeutigeOption_NenntKandidatenUndEndet()
        {
            string ausgabe = CyriTo("/", out int exitCode);

            Assert.Equal(0, exitCode);
            // A bare "/" is an empty name that matches all four options, listed in registration
            // order; the exit code is 0.
            Assert.Equal("! cyriTo: Keine eindeutiges Kommando: - ==> [Version Force Debug Test]", ausgabe.Trim());
        }
    }
}
