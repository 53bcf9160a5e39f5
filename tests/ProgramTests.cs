/*
 * Drives Program.Main end to end with real Ghostscript, and also tests IniFileHelp directly. Each
 * test class instance works in its own temporary folder, which is deleted on dispose. The helpers
 * write one-page PostScript prints, build a numbered INI print list, and extract a PDF's text as
 * comma-joined words so that page order and password locking can be checked. Main returns 1 on
 * success and 0 on failure.
 */
using Microsoft.Win32;
using PdfVirtaulPrinter.utilit;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PdfVirtaulPrinter.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps parallel or leftover runs apart. The space in it also
        /// checks that paths are quoted when passed to Ghostscript.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "pdfVirtaul tests " + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        string MakePrint(string name)
        {
            string file = Path.Combine(_dir, name + ".ps");
            // Each print draws its own name, so the extracted text shows which print ended up on
            // which page.
            File.WriteAllText(file, "%!PS\n/Helvetica findfont 30 scalefont setfont 72 700 moveto (" + name + ") show showpage\n");
            return file;
        }

        string MakeList(params string[] printSets)
        {
            string ini = Path.Combine(_dir, "list.ini");
            // Matches the layout that StartConvert and StartConvertInfo read: [inFile] holds
            // number=count and 1-based keys; MakeList("A","B") writes number=2, 1=A, 2=B.
            string text = "[inFile]\nnumber=" + printSets.Length + "\n";
            for (int i = 0; i < printSets.Length; i++)
            {
                text += (i + 1) + "=" + printSets[i] + "\n";
            }
            File.WriteAllText(ini, text);
            return ini;
        }

        static string Text(string pdf, string password = "")
        {
            // An empty password is passed when none is given, so an unlocked PDF opens while a
            // locked one yields no text.
            var start = new ProcessStartInfo("gs", "-q -sDEVICE=txtwrite -o - \"-sPDFPassword=" + password + "\" \"" + pdf + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process gs = Process.Start(start))
            {
                string text = gs.StandardOutput.ReadToEnd();
                gs.WaitForExit();
                // Splitting on spaces and line breaks turns two pages reading SECOND and FIRST
                // into "SECOND,FIRST".
                return string.Join(",", text.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void Main_TooFewArgumentsOrUnknownMode_ReturnsZero()
        {
            // Three arguments are too few, and an unknown mode name fails even with enough
            // arguments.
            Assert.Equal(0, Program.Main(new[] { "initprint", "printer", "loader" }));
            Assert.Equal(0, Program.Main(new[] { "print", "a.pdf", "list.ini", "1", "key" }));
        }

        [Fact]
        public void Initprint_InstallsPrinterThenRebindsItToAnotherProgram()
        {
            string printer = "pdfVirtaul " + Guid.NewGuid().ToString("N");
            // Fresh printer names and registry paths stop each run from seeing an earlier run's
            // entries.
            string regPath = @"Software\pdfVirtaulTests\" + Guid.NewGuid().ToString("N");
            string rebound = @"C:\Program Files\My App\loader.exe";

            Assert.Equal(1, Program.Main(new[] { "initprint", printer, "/usr/bin/loader", regPath }));
            // The second call repeats the mode in upper case on an existing printer, so the mode
            // is matched ignoring case. It must rebind both pdfcmon port keys to the new program.
            Assert.Equal(1, Program.Main(new[] { "INITPRINT", printer, rebound, regPath }));

            Assert.True(new printerHelp().Exists(printer));
            foreach (string port in new[] { @"Ports", @"Ports\pdfcmon" })
            {
                Assert.Equal(rebound, Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\pdfcmon\" + port).GetValue("Program"));
            }
            Assert.Equal(Path.GetTempPath() + "pdfVirtaul", Registry.CurrentUser.OpenSubKey(regPath).GetValue("WorkPath"));
        }

        [Fact]
        public void Export_JoinsPrintSetsInListOrder()
        {
            string ini = MakeList(MakePrint("FIRST"), MakePrint("SECOND"));
            string pdf = Path.Combine(_dir, "all.pdf");

            Assert.Equal(1, Program.Main(new[] { "export", pdf, ini, "2,1" }));

            // Reversed list order must give reversed page order.
            Assert.Equal("SECOND,FIRST", Text(pdf));
        }

        [Fact]
        public void Export_PsEndingWritesPostScriptAndKeyLocksThePdf()
        {
            string ini = MakeList(MakePrint("FIRST"));
            string ps = Path.Combine(_dir, "all.PS");
            string pdf = Path.Combine(_dir, "locked.pdf");

            Assert.Equal(1, Program.Main(new[] { "export", ps, ini, "1" }));
            // The upper-case .PS ending must still choose PostScript output. The fifth argument is
            // the key that locks the PDF.
            Assert.Equal(1, Program.Main(new[] { "export", pdf, ini, "1", "secret", "10" }));

            Assert.StartsWith("%!PS", File.ReadAllText(ps));
            Assert.Equal("FIRST", Text(pdf, "secret"));
            // Without the key the text must stay unreadable.
            Assert.DoesNotContain("FIRST", Text(pdf));
        }

        [Fact]
        public void Export_PrintSetOutOfRange_FailsBeforeWritingAnything()
        {
            string ini = MakeList(MakePrint("FIRST"));
            string pdf = Path.Combine(_dir, "x.pdf");

            // "1,3" has a valid first entry, so this also checks that the whole list is rejected
            // before anything is converted.
            foreach (string printSetList in new[] { "1,3", "0", "one" })
            {
                Assert.Equal(0, Program.Main(new[] { "export", pdf, ini, printSetList }));
            }

            Assert.False(File.Exists(pdf));
        }

        [Fact]
        public void Infodatafile_RegistersPrintsThatExportNamesByNumber()
        {
            string ini = Path.Combine(_dir, "list.ini");
            string a = Path.Combine(_dir, "a.pdf"), b = Path.Combine(_dir, "b.pdf"), ab = Path.Combine(_dir, "ab.pdf");
            string info = Path.Combine(_dir, "b.info");

            Assert.Equal(1, Program.Main(new[] { "infodatafile", a, ini, MakePrint("FIRST"), Path.Combine(_dir, "a.info") }));
            Assert.Equal(1, Program.Main(new[] { "infodatafile", b, ini, MakePrint("SECOND"), info }));
            // A missing source fails the conversion, so neither the list count nor b.info may
            // change from the second print.
            Assert.Equal(0, Program.Main(new[] { "infodatafile", ab, ini, Path.Combine(_dir, "none.ps"), info }));

            // Two successful registrations give count 2, and the failed third leaves it there.
            Assert.Equal(2u, IniFileHelp.ReadIniData("inFile", "number", 0, ini));
            Assert.Equal("2", IniFileHelp.ReadIniData("info", "number", "", info));
            Assert.Equal(1, Program.Main(new[] { "export", ab, ini, "1,2" }));
            Assert.Equal("FIRST,SECOND", Text(ab));
        }

        [Fact]
        public void IniFileHelp_MissingGivesDefaultNamesIgnoreCaseAndWritesInPlace()
        {
            string ini = Path.Combine(_dir, "rules.ini");
            Assert.Equal("none", IniFileHelp.ReadIniData("inFile", "1", "none", ini));
            Assert.Equal(7u, IniFileHelp.ReadIniData("inFile", "number", 7, ini));

            // The section and key case differ from the lookups, "Number=abc" is not numeric, and a
            // blank line separates the sections.
            File.WriteAllText(ini, "[Other]\nnumber=9\n\n[InFile]\nNumber=abc\n1 = a.pdf\n");
            Assert.Equal("a.pdf", IniFileHelp.ReadIniData("INFILE", "1", "", ini));
            Assert.Equal(7u, IniFileHelp.ReadIniData("infile", "number", 7, ini));
            Assert.Equal("none", IniFileHelp.ReadIniData("inFile", "2", "none", ini));
            Assert.Equal("none", IniFileHelp.ReadIniData("info", "1", "none", ini));

            // Overwriting keeps the key's new spelling, "NUMBER", in place of "number".
            IniFileHelp.WriteIniData("other", "NUMBER", "3", ini);
            IniFileHelp.WriteIniData("Other", "source", "s.ps", ini);
            IniFileHelp.WriteIniData("info", "number", "1", ini);
            // "source" is inserted before the blank line, after the last entry of [Other], and
            // [info] is appended at the end with its key.
            Assert.Equal(new[] { "[Other]", "NUMBER=3", "source=s.ps", "", "[InFile]", "Number=abc", "1 = a.pdf", "[info]", "number=1" }, File.ReadAllLines(ini));
        }
    }
}
