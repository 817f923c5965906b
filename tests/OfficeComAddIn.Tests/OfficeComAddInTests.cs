// The add-in's ribbons, converter launches from ribbon clicks, and the rules of the converter lookup and the
// command handler. Registry entries written here are removed after each test; the tests expect no other
// converter entry under HKLM\SOFTWARE\evdavo.
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;
using PDFConverter.OfficeComAddIn;
using PDFConverter.OfficeComAddIn.Enums;
using PDFConverter.OfficeComAddIn.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace OfficeComAddIn.Tests
{
    public class OfficeComAddInTests : IDisposable
    {
        /// <summary>
        /// Registry path under HKLM that ends in a separator, so Install and Dispose can append a
        /// product key name directly to it.
        /// </summary>
        private const string Evdavo = @"SOFTWARE\evdavo\";
        /// <summary>
        /// Folder beside the test binaries that the launch tests register as a converter location;
        /// lookups that point here are expected to find PDFConverter.exe.
        /// </summary>
        private static readonly string ConverterFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "converter");
        /// <summary>
        /// A fresh name for each test instance, so one test never reads arguments that another
        /// test's launch recorded.
        /// </summary>
        private readonly string _argsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        /// <summary>
        /// Every product key that Install created, so that Dispose removes exactly those entries
        /// and nothing else under the registry folder.
        /// </summary>
        private readonly List<string> _keys = new List<string>();

        private class RibbonControl : IRibbonControl
        {
            public string Tag { get; set; }
        }

        public OfficeComAddInTests()
        {
            // A launched process inherits this variable, which points the converter at this test's
            // file; RecordedArgs then reads the launch arguments back from it.
            Environment.SetEnvironmentVariable("PDFCONVERTER_ARGS_FILE", _argsFile);
        }

        public void Dispose()
        {
            foreach (var key in _keys)
            {
                // Passing false means a missing key does not throw, so a key added twice, as in
                // the skip test, is deleted once and then ignored.
                Registry.LocalMachine.DeleteSubKeyTree(Evdavo + key, false);
            }
            File.Delete(_argsFile);
        }

        private void Install(string productKey, string folder)
        {
            // The key is recorded before it is created, so Dispose cleans it up even if writing
            // the Path value fails.
            _keys.Add(productKey);
            using (var key = Registry.LocalMachine.CreateSubKey(Evdavo + productKey))
            {
                key.SetValue("Path", folder);
            }
        }

        // The converter runs on its own; wait for the line it records.
        private string RecordedArgs()
        {
            // Polls every 100 ms for up to 300 tries, about 30 seconds, and stops once the file
            // ends with a newline, so a half-written line is never read.
            for (var i = 0; i < 300 && !(File.Exists(_argsFile) && File.ReadAllText(_argsFile).EndsWith("\n")); i++)
            {
                Thread.Sleep(100);
            }
            // Trim drops the final newline; null means nothing was written within the wait.
            return File.Exists(_argsFile) ? File.ReadAllText(_argsFile).Trim() : null;
        }

        private static void Click(BaseAddIn addIn, object application, string tag)
        {
            Array custom = new object[0];
            // The add-in is connected to the application object first, the way Office starts it,
            // so that the click has an active document or workbook to read from.
            addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            addIn.Button_Click_PdfConverterCommondExecute(new RibbonControl { Tag = tag });
        }

        [Theory]
        [InlineData("Word")]
        [InlineData("Excel")]
        public void Ribbon_ButtonsRunConvertTypeCommandsWithImages(string host)
        {
            var addIn = host == "Word" ? new Word() : (BaseAddIn)new Excel();
            // Buttons are matched by LocalName, so the check works whatever namespace the customUI
            // XML declares.
            var ui = XDocument.Parse(addIn.GetCustomUI(""));
            var buttons = ui.Descendants().Where(e => e.Name.LocalName == "button").ToList();

            Assert.Equal("LoadImage", (string)ui.Root.Attribute("loadImage"));
            Assert.Contains(buttons, b => (string)b.Attribute("tag") == host + "2PDF");
            foreach (var button in buttons)
            {
                // Each tag must be a ConvertType name, because the click handler receives only the
                // tag.
                Assert.True(Enum.IsDefined(typeof(ConvertType), (string)button.Attribute("tag")));
                Assert.Equal("Button_Click_PdfConverterCommondExecute", (string)button.Attribute("onAction"));
                Assert.NotNull(addIn.LoadImage((string)button.Attribute("image")));
            }
        }

        [Fact]
        public void WordClick_Word2PdfOnSavedDocument_LaunchesConverterWithDocument()
        {
            Install("PDF转换器", ConverterFolder);
            var folder = Path.GetTempPath();
            var application = new Microsoft.Office.Interop.Word.Application { ActiveDocument = new Microsoft.Office.Interop.Word.Document { Path = folder, Name = "a.docx", Saved = true } };

            Click(new Word(), application, "Word2PDF");

            // The expected line is the command and host joined by @, followed by the document's
            // full path, each part quoted.
            Assert.Equal("\"Word2PDF@WordAddIn\" \"" + Path.Combine(folder, "a.docx") + "\"", RecordedArgs());
        }

        [Fact]
        public void ExcelClick_OtherCommand_LaunchesConverterWithoutFiles()
        {
            Install("PDF转换器", ConverterFolder);
            var application = new Microsoft.Office.Interop.Excel.Application { ActiveWorkbook = new Microsoft.Office.Interop.Excel.Workbook { Path = Path.GetTempPath(), Name = "b.xlsx", Saved = true } };

            Click(new Excel(), application, "PDF2Word");

            // PDF2Word passes no file even though a saved workbook is open, so the second quoted
            // argument is empty.
            Assert.Equal("\"PDF2Word@ExcelAddIn\" \"\"", RecordedArgs());
        }

        [Fact]
        public void RunCommand_LowerCaseKey_MatchesProductName()
        {
            // The product name is registered in lower case and still matches, so the lookup does
            // not depend on letter case.
            Install("pdf转换器", ConverterFolder);

            PdfConverterHelper.RunCommand(ConvertType.PDFMerge, "WordAddIn", new string[0]);

            Assert.Equal("\"PDFMerge@WordAddIn\" \"\"", RecordedArgs());
        }

        [Fact]
        public void RunCommand_EntryWithoutConverter_IsSkipped()
        {
            var products = new[] { "PDF文档转换器", "PDF格式转换" };
            foreach (var product in products)
            {
                Install(product, ConverterFolder);
            }
            // The entry listed first points at a folder without PDFConverter.exe.
            var listed = Registry.LocalMachine.OpenSubKey(Evdavo).GetSubKeyNames().Where(n => products.Contains(n.ToUpper())).ToArray();
            // Subkeys are listed in registry order, so whichever entry comes first is repointed at
            // a folder without the converter; the launch still succeeding shows the lookup moves
            // on to the next entry.
            Install(listed[0], Path.GetTempPath());

            PdfConverterHelper.RunCommand(ConvertType.PDFSplit, "ExcelAddIn", new string[0]);

            Assert.Equal("\"PDFSplit@ExcelAddIn\" \"\"", RecordedArgs());
        }

        [Fact]
        public void RunCommand_NoConverter_ThrowsFileNotFound()
        {
            // Nothing is registered in this test, so the lookup finds no executable.
            Assert.Throws<FileNotFoundException>(() => PdfConverterHelper.RunCommand(ConvertType.Word2PDF, "WordAddIn", new string[0]));
        }

        // No converter is installed, so any launch would throw.
        [Fact]
        public void ExecuteCommand_BlankThrows_CancelledAndUnknownLaunchNothing()
        {
            var handler = new PdfConverterCommandHandler();
            var after = 0;
            handler.AfterCommandExecute += (s, e) => after++;
            // This cancels only Word2PDF, so the second call is stopped before it launches
            // anything.
            handler.BeforeCommandExecute += (s, e) => e.IsCancel = e.Command == "Word2PDF";

            Assert.Throws<ArgumentException>(() => handler.ExecuteCommand(" ", "WordAddIn"));
            handler.ExecuteCommand("Word2PDF", "WordAddIn");
            handler.ExecuteCommand("NoSuchCommand", "WordAddIn");

            // No AfterCommandExecute and no recorded command name show that none of the three
            // calls ran a command.
            Assert.Equal(0, after);
            Assert.Null(handler.LastExecutedCommandName);
        }
    }
}
