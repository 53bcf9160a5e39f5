/*
 * Checks and repairs a PDFCreator printer using the pdfforge printing helpers. A printer counts as
 * configured only if a PDFCreator printer has the exact name and both pdfcmon port registry
 * entries name the expected program. Repair first runs the bundled PrinterHelper.exe with -e,
 * elevated. If that throws or the check still fails, it runs the same tool with -i to install.
 * Success is always judged by checking again afterwards, not by the tool's result.
 */
using pdfforge.PDFCreator.Core.Printing.Printer;
using pdfforge.PDFCreator.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PdfVirtaulPrinter
{
    class printerHelp
    {
        /// <summary>
        /// All helpers are created once in the constructor; _printerHelper is built on
        /// _systemPrinterProvider.
        /// </summary>
        ISystemPrinterProvider _systemPrinterProvider;
        IPrinterHelper _printerHelper;
        IAssemblyHelper _assemblyHelper;
        IShellExecuteHelper _shellExecuteHelper;

        SystemInterface.IO.IFile _file;
        public printerHelp()
        {
            _systemPrinterProvider = new SystemPrinterProvider();
            _printerHelper = new PrinterHelper(_systemPrinterProvider);
            // Built from this program's own assembly, so PrinterHelper.exe is looked for next to
            // this executable.
            _assemblyHelper = new AssemblyHelper(GetType().Assembly);
            _shellExecuteHelper = new ShellExecuteHelper();
            _file = new SystemWrapper.IO.FileWrap();
        }

        public bool Exists(string printName)
        {
            IEnumerable<string> printers = _printerHelper.GetPDFCreatorPrinters();
            foreach (var printer in printers)
            {
                // Case-sensitive exact match on the printer name.
                if(printer == printName)
                {
                    return true;
                }
            }
            return false;
        }

        public bool PrintSoft(string printName,string runSoft)
        {
            if(Exists(printName) == false)
            {
                return false;
            }

            // Both registry keys and their "Program" values must exist; if one is missing, an
            // exception is raised here and passes to the caller.
            RegistryKey local = Registry.LocalMachine;
            String ComPath, ViewPath;
            using (RegistryKey ComKey = local.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\pdfcmon\Ports"))
            using (RegistryKey ViewKey = local.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\pdfcmon\Ports\pdfcmon"))
            {
                ComPath = ComKey.GetValue("Program").ToString();
                ViewPath = ViewKey.GetValue("Program").ToString();
            }

            // Both paths must equal runSoft, ignoring case; a match on only one still counts as
            // not configured.
            if (ComPath.Equals(runSoft, StringComparison.OrdinalIgnoreCase) && ViewPath.Equals(runSoft, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public bool CreatePrint(string printName,string ExeFile)
        {
            try
            {
                Console.WriteLine("Repair printer: {0}", printName);
                // For printer P and file X this builds: -e "P" -o "X".
                string arguments = "-e " + QuoteArgument(printName) + " -o " + QuoteArgument(ExeFile);
                // The helper's return value is ignored; success is decided by re-reading the
                // registry through PrintSoft.
                CallPrinterHelper(arguments);
                if (PrintSoft(printName, ExeFile))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Only the repair attempt is guarded; after an exception the install step below
                // still runs.
                Console.WriteLine("error: -e failed");
            }

            Console.WriteLine("install {0}", printName);
            string installArguments = "-i " + QuoteArgument(printName) + " -o " + QuoteArgument(ExeFile);
            // The install call is not guarded, so its exceptions reach the caller.
            CallPrinterHelper(installArguments);
            return PrintSoft(printName, ExeFile);
        }

        /// <summary>
        /// Quotes a value so Windows command-line parsing reads it back unchanged. Backslashes stay
        /// literal unless they come before a quote. Null becomes "". Example: C:\a\ becomes
        /// "C:\a\\", so the closing quote is not escaped.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var text = value ?? string.Empty;
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in text)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // n backslashes before a quote become 2n+1: the pairs stay literal and the
                    // last one escapes the quote, so a"b becomes a\"b.
                    builder.Append('\\', backslashes * 2 + 1);
                    builder.Append('"');
                }
                else
                {
                    builder.Append('\\', backslashes);
                    builder.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote stays a delimiter.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private bool CallPrinterHelper(string arguments)
        {
            var pathCombine = SystemInterface.IO.PathSafe.Combine(_assemblyHelper.GetAssemblyDirectory(), "PrinterHelper.exe");
            if (!_file.Exists(pathCombine))
            {
                Console.WriteLine("not find {0}", pathCombine);
                // When the tool is missing, nothing runs and false is returned.
                return false;
            }
            return CallProgramAsAdmin(pathCombine, arguments);
        }

        private bool CallProgramAsAdmin(string path, string arguments)
        {
            var result = _shellExecuteHelper.RunAsAdmin(path, arguments);
            // Any ShellExecuteResult other than Success counts as failure.
            return result == ShellExecuteResult.Success;
        }

        public bool IsRepairRequired()
        {
            var printers = _printerHelper.GetPDFCreatorPrinters();
            // Repair is needed only when no PDFCreator printer exists at all; the name is not
            // checked.
            return !printers.Any();
        }

    }
}
