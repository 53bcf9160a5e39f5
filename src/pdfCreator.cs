/*
 * Joins printed PostScript or PDF files into one save file by running Ghostscript (gs), with the
 * pdfwrite device or, when the save file ends in .ps, ps2write. StartConvert picks the inputs from
 * a list of print sets by number. StartConvertInfo converts one source and then records the save
 * file as the next numbered entry of the INI list through IniFileHelp. Both paths go through
 * ConvertFiles.
 */
using PdfVirtaulPrinter.utilit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PdfVirtaulPrinter
{
    /// <summary>
    /// Turns printed .ps/.pdf files into the save file, PDF or PostScript by its ending, with Ghostscript.
    /// </summary>
    class pdfCreator
    {
        string _workPath;
        string _saveFile;
        string _iniFile;
        string _pdfKey;
        int _delayTime;

        public pdfCreator(string workPath, string saveFile, string iniFile, string pdfKey, int delayTime)
        {
            _workPath = workPath;
            _saveFile = saveFile;
            _iniFile = iniFile;
            // Example: a new key lands right after "number=9" and ahead of a blank line that
            // follows it.
            _pdfKey = pdfKey;
            _delayTime = delayTime;
            // The work path holds the temporary Ghostscript output, so it must exist before the
            // first conversion.
            Directory.CreateDirectory(workPath);
        }

        /// <summary>
        /// Joins the print sets that printSetList names by INI number, such as 2,1, in that order.
        /// </summary>
        public bool StartConvert(List<string> printSets, string printSetList)
        {
            List<string> files = new List<string>();
            foreach (string item in printSetList.Split(','))
            {
                int number;
                // Numbers are 1-based indexes into printSets, and an empty entry counts as
                // missing. With two sets, "2,1" yields the second file and then the first; "0",
                // "3" or "one" is rejected.
                if (!int.TryParse(item.Trim(), out number) || number < 1 || number > printSets.Count || printSets[number - 1] == "")
                {
                    Console.WriteLine("error: no print set {0}", item);
                    // Rejecting the list before any conversion leaves the save file untouched.
                    return false;
                }
                files.Add(printSets[number - 1]);
            }
            return ConvertFiles(files);
        }

        /// <summary>
        /// Converts sourceFile, then adds the save file to the print list as the next print set and
        /// writes its number and source into infoFile.
        /// </summary>
        public bool StartConvertInfo(string infoFile, string sourceFile)
        {
            if (!ConvertFiles(new List<string> { sourceFile }))
            {
                return false;
            }
            // A missing or non-numeric count reads as 0, so the first registered print gets number
            // 1; number=2 becomes "3", and key 3 is then set to the save file.
            string number = (IniFileHelp.ReadIniData("inFile", "number", 0, _iniFile) + 1).ToString();
            IniFileHelp.WriteIniData("inFile", "number", number, _iniFile);
            IniFileHelp.WriteIniData("inFile", number, _saveFile, _iniFile);
            IniFileHelp.WriteIniData("info", "number", number, infoFile);
            IniFileHelp.WriteIniData("info", "source", sourceFile, infoFile);
            return true;
        }

        private bool ConvertFiles(List<string> files)
        {
            // The printer may still be writing its file.
            Thread.Sleep(_delayTime);
            foreach (string file in files)
            {
                if (!File.Exists(file))
                {
                    Console.WriteLine("not find {0}", file);
                    return false;
                }
            }
            bool postScript = _saveFile.EndsWith(".ps", StringComparison.OrdinalIgnoreCase);
            // Ghostscript writes to a unique GUID-named file, and the save file is replaced only
            // after an exit code of 0, so a failed run leaves any earlier save file as it was.
            string tempFile = Path.Combine(_workPath, Guid.NewGuid().ToString("N"));
            string arguments = "-q -dBATCH -dNOPAUSE -dSAFER -sDEVICE=" + (postScript ? "ps2write" : "pdfwrite");
            // Passwords apply only to PDF output, and the same key serves as both owner and user
            // password.
            if (!postScript && !string.IsNullOrEmpty(_pdfKey))
            {
                arguments += " \"-sOwnerPassword=" + _pdfKey + "\" \"-sUserPassword=" + _pdfKey + "\"";
            }
            arguments += " \"-sOutputFile=" + tempFile + "\"";
            // Input order on the command line is page order in the output.
            foreach (string file in files)
            {
                arguments += " \"" + file + "\"";
            }
            using (Process gs = Process.Start(new ProcessStartInfo("gs", arguments) { UseShellExecute = false }))
            {
                gs.WaitForExit();
                if (gs.ExitCode != 0)
                {
                    Console.WriteLine("error: gs failed {0}", gs.ExitCode);
                    File.Delete(tempFile);
                    return false;
                }
            }
            File.Copy(tempFile, _saveFile, true);
            File.Delete(tempFile);
            return true;
        }
    }
}
