// Plays the Office host for the PDF converter add-in: registers the stand-in converter (built next to this
// program), connects the Word or Excel add-in with a stand-in application, prints the add-in's ribbon XML
// and clicks the ribbon button with the given tag. The registry entry is removed again on exit.
// Usage: OfficeHostExample <Word|Excel> <document folder> <document name> <saved: true|false> <button tag>
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;
using PDFConverter.OfficeComAddIn;
using PDFConverter.OfficeComAddIn.Helpers;
using System;

namespace OfficeHostExample
{
    public static class Program
    {
        private class RibbonControl : IRibbonControl
        {
            public string Tag { get; set; }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            var keyName = @"SOFTWARE\evdavo\" + PdfConverterHelper.GetPossibleProductNames()[0];
            using (var machineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                try
                {
                    using (var key = machineKey.CreateSubKey(keyName))
                    {
                        key.SetValue("Path", AppDomain.CurrentDomain.BaseDirectory);
                    }

                    BaseAddIn addIn;
                    object application;
                    string ribbonId;
                    if (args[0] == "Excel")
                    {
                        addIn = new Excel();
                        application = new Microsoft.Office.Interop.Excel.Application { ActiveWorkbook = new Microsoft.Office.Interop.Excel.Workbook { Path = args[1], Name = args[2], Saved = bool.Parse(args[3]) } };
                        ribbonId = "Microsoft.Excel.Workbook";
                    }
                    else
                    {
                        addIn = new Word();
                        application = new Microsoft.Office.Interop.Word.Application { ActiveDocument = new Microsoft.Office.Interop.Word.Document { Path = args[1], Name = args[2], Saved = bool.Parse(args[3]) } };
                        ribbonId = "Microsoft.Word.Document";
                    }

                    Array custom = new object[0];
                    addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
                    Console.WriteLine(addIn.GetCustomUI(ribbonId));
                    Console.WriteLine("Click: " + args[4]);
                    addIn.Button_Click_PdfConverterCommondExecute(new RibbonControl { Tag = args[4] });
                }
                finally
                {
                    machineKey.DeleteSubKeyTree(keyName, false);
                }
            }
        }
    }
}
