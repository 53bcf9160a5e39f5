/*
 * Command-line entry point that picks one of three modes from the first argument, compared
 * case-insensitively. "initprint" saves settings from a registry path, then makes sure the named
 * printer exists and points at the given program. "export" reads a numbered list of entries from
 * an INI file and hands it to pdfCreator. "infodatafile" also goes through pdfCreator, passing the
 * info and source file paths. Main returns 1 when the chosen mode succeeds and 0 otherwise,
 * including when arguments are too few or the mode is unknown.
 */
using PdfVirtaulPrinter.utilit;
using System;
using System.Collections.Generic;
using System.IO;

namespace PdfVirtaulPrinter
{
    class Program
    {
        /// <param name="printName">打印名称</param>
        /// <param name="runSoft">可执行文件</param>
        static public bool CheckPrint(string printName, string runSoft)
        {
            
            // PrintSoft is false when the printer is missing or its port program differs from
            // runSoft; either case leads to CreatePrint, which repairs the printer or installs it.
            printerHelp help = new printerHelp();
            if (help.PrintSoft(printName,runSoft) == false)
            {
                //修复打印机，创建打印机
                if (help.CreatePrint(printName, runSoft) == false)
                {
                    Console.WriteLine("create print failer");
                    return false;
                }else
                {
                    Console.WriteLine("create print success");
                }
            }
            else
            {
                Console.WriteLine("exists print");
            }

            // Reached when the printer was already configured or CreatePrint confirmed it.
            return true;
        }

        static public void CheckSettings(string regPath)
        {

            LoaderSettings set = new LoaderSettings(regPath);
            set.SaveSettings();
        }

        /// <summary>
        ///  打印入口
        ///  PdfVirtaulPrinter initprint printName runSoft regPath
        ///  PdfVirtaulPrinter export *.ps|*.pdf printlist.Ini printSetList [pdfkey] [delay]
        ///  PdfVirtaulPrinter infodatafile *.ps|*.pdf printlist.Ini sourceFile infoFile [pdfkey]
        /// </summary>
        static public int Main(string[] args)
        {
            int nReturn = 0;
            // A single argument, or none, skips every mode and returns 0.
            if (args.Length > 1)
            {
                string mode = args[0].ToLower();
                // initprint needs at least four arguments; any extra ones are ignored.
                if (args.Length >3 && mode == "initprint")
                {
                    bool CheckPrintStatus = false;
                    string printName = args[1];
                    string runSoft = args[2];
                    string regPath = args[3];

                    // Settings and the printer check run in separate try blocks, so a registry
                    // failure still lets the printer check run; both only print the exception.
                    try
                    {
                        CheckSettings(regPath);
                    }
                    catch (Exception e)
                    {
                       Console.WriteLine("error:保存注册表失败 {0}{1}", e.Message, e.StackTrace);
                     }
 
                    try
                    {
                        CheckPrintStatus = CheckPrint(printName, runSoft);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error:创建打印机失败 {0}{1}", e.Message, e.StackTrace);
                    }

                    // The exit code reflects only the printer check; a failed settings save does
                    // not change it.
                    nReturn = CheckPrintStatus ? 1: 0;
                }
                else if (args.Length > 3 && mode == "export")
                {
                    Console.WriteLine("////////////start print/////////////////");
                    //打印创建pdf
                    string inputFileName = args[1];
                    //保存文件
                    string iniFileName = args[2];
                    //打印集合
                    string printSetList = args[3];
                    List<string> printSets = new List<string>();
                    // Uses "number" from section "inFile" as the count, defaulting to 0, so a
                    // missing key gives an empty list.
                    uint listLen = IniFileHelp.ReadIniData("inFile", "number", 0, iniFileName);
               
                    // Keys are read as "1" through "number"; for number=3 that is "1", "2", "3". A
                    // missing key adds an empty string.
                    for (int index = 1; index <= listLen; index++)
                    {
                        string strItem = IniFileHelp.ReadIniData("inFile", index.ToString(), "", iniFileName);
                        printSets.Add(strItem);
                    }
                    // Without a fifth argument the key is null here, whereas infodatafile passes
                    // an empty string.
                    string pdfkey = args.Length > 4 ? args[4] : null;

                    // The optional delay argument must parse as an integer; otherwise int.Parse
                    // throws, and Main does not catch it.
                    int iPrintDelayTime = args.Length > 5 ? int.Parse(args[5]) : 0;

                    // Path.GetTempPath ends with a separator, so plain concatenation gives a
                    // "pdfVirtaul" folder inside the temp directory.
                    pdfCreator pconv = new pdfCreator(Path.GetTempPath() + "pdfVirtaul", inputFileName, iniFileName, pdfkey, iPrintDelayTime);
                    if (pconv.StartConvert(printSets, printSetList))
                    {
                        nReturn =  1;
                    }
                    Console.WriteLine("////////////end print/////////////////");
                }
                else if (args.Length > 4 && mode == "infodatafile")
                {
                    //读取pdf信息
                    //保存文件
                    string inputFileName = args[1];
                    //保存文件
                    string iniFileName = args[2];
                    //源文件
                    string sourceFile = args[3];
                    //info文件
                    string infoFile = args[4];
                    //授权文件
                    string pdfKeyFile = "";
                    if (args.Length > 5)
                    {
                        pdfKeyFile = args[5];
                    }

                    //打印相关
                    pdfCreator pconv = new pdfCreator(Path.GetTempPath() + "pdfVirtaul", inputFileName, iniFileName, pdfKeyFile, 0);
                    if (pconv.StartConvertInfo(infoFile, sourceFile))
                    {
                        nReturn = 1;
                    }
                }
            }
            return nReturn;
        }

    }
}
