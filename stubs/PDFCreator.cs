// Stand-in for the PDFCreator host, which is not served here: the printer list, kept in the registry
// as Windows keeps it, and the helpers printerHelp calls. There is no elevation: RunAsAdmin runs the
// program inside this process, because Mono keeps each process's registry in memory.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace pdfforge.PDFCreator.Core.Printing.Printer
{
    public interface ISystemPrinterProvider
    {
        // Each installed printer's name with its port.
        IDictionary<string, string> GetInstalledPrinters();
    }

    public class SystemPrinterProvider : ISystemPrinterProvider
    {
        public IDictionary<string, string> GetInstalledPrinters()
        {
            var installed = new Dictionary<string, string>();
            using (RegistryKey printers = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers"))
            {
                foreach (string name in printers == null ? new string[0] : printers.GetSubKeyNames())
                {
                    using (RegistryKey printer = printers.OpenSubKey(name))
                    {
                        // Mono lower-cases key names, so each printer's name is read from its Name value.
                        installed[Convert.ToString(printer.GetValue("Name"))] = Convert.ToString(printer.GetValue("Port"));
                    }
                }
            }
            return installed;
        }
    }

    public interface IPrinterHelper
    {
        IEnumerable<string> GetPDFCreatorPrinters();
    }

    public class PrinterHelper : IPrinterHelper
    {
        ISystemPrinterProvider _systemPrinterProvider;

        public PrinterHelper(ISystemPrinterProvider systemPrinterProvider)
        {
            _systemPrinterProvider = systemPrinterProvider;
        }

        public IEnumerable<string> GetPDFCreatorPrinters()
        {
            return _systemPrinterProvider.GetInstalledPrinters().Where(p => p.Value == "pdfcmon").Select(p => p.Key).ToList();
        }
    }
}

namespace pdfforge.PDFCreator.Utilities
{
    public interface IAssemblyHelper
    {
        string GetAssemblyDirectory();
    }

    public class AssemblyHelper : IAssemblyHelper
    {
        Assembly _assembly;

        public AssemblyHelper(Assembly assembly)
        {
            _assembly = assembly;
        }

        public string GetAssemblyDirectory()
        {
            return Path.GetDirectoryName(_assembly.Location);
        }
    }

    public enum ShellExecuteResult
    {
        Success,
        Failed
    }

    public interface IShellExecuteHelper
    {
        ShellExecuteResult RunAsAdmin(string path, string arguments);
    }

    public class ShellExecuteHelper : IShellExecuteHelper
    {
        public ShellExecuteResult RunAsAdmin(string path, string arguments)
        {
            int exitCode = AppDomain.CurrentDomain.ExecuteAssembly(path, SplitArguments(arguments));
            return exitCode == 0 ? ShellExecuteResult.Success : ShellExecuteResult.Failed;
        }

        // Splits a command line as the Windows parser does: the inverse of printerHelp.QuoteArgument.
        static string[] SplitArguments(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, started = false;
            int backslashes = 0;
            foreach (char c in commandLine + " ")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // 2n backslashes before a quote give n and the quote toggles; 2n+1 give n and a quote.
                    current.Append('\\', backslashes / 2);
                    if (backslashes % 2 == 1)
                    {
                        current.Append('"');
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                    started = true;
                }
                else
                {
                    current.Append('\\', backslashes);
                    started |= backslashes > 0;
                    if (char.IsWhiteSpace(c) && !quoted)
                    {
                        if (started)
                        {
                            args.Add(current.ToString());
                        }
                        current.Clear();
                        started = false;
                    }
                    else
                    {
                        current.Append(c);
                        started = true;
                    }
                }
                backslashes = 0;
            }
            return args.ToArray();
        }
    }
}
