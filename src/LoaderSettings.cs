using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace PdfVirtaulPrinter
{
    /// <summary>
    /// Saves what the program that the printer starts needs to call this converter.
    /// </summary>
    class LoaderSettings
    {
        string _regPath;

        public LoaderSettings(string regPath)
        {
            _regPath = regPath;
        }

        public void SaveSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_regPath))
            {
                key.SetValue("ExePath", Assembly.GetExecutingAssembly().Location);
                key.SetValue("WorkPath", Path.GetTempPath() + "pdfVirtaul");
            }
        }
    }
}
