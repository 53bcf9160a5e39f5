// Stand-in for PDFCreator's PrinterHelper.exe, which is not served here.
// -i "name" -o "program" adds the printer; -e "name" -o "program" repairs one that exists (exit 1 when
// it does not); both bind the pdfcmon port to program. Other arguments exit 2.
using Microsoft.Win32;

static class PrinterHelperExe
{
    const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";
    const string PortsKey = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\pdfcmon\Ports";

    static int Main(string[] args)
    {
        if (args.Length != 4 || (args[0] != "-i" && args[0] != "-e") || args[2] != "-o")
        {
            return 2;
        }
        RegistryKey local = Registry.LocalMachine;
        if (args[0] == "-e")
        {
            using (RegistryKey printer = local.OpenSubKey(PrintersKey + args[1]))
            {
                if (printer == null || (string)printer.GetValue("Name") != args[1])
                {
                    return 1;
                }
            }
        }
        using (RegistryKey printer = local.CreateSubKey(PrintersKey + args[1]))
        {
            printer.SetValue("Name", args[1]);
            printer.SetValue("Port", "pdfcmon");
        }
        foreach (string port in new[] { PortsKey, PortsKey + @"\pdfcmon" })
        {
            using (RegistryKey key = local.CreateSubKey(port))
            {
                key.SetValue("Program", args[3]);
            }
        }
        return 0;
    }
}
