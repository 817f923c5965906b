// Stand-in for the Excel host's application object: the active workbook's folder, name and saved flag.
namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbook ActiveWorkbook { get; set; }
    }

    public class Workbook
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public bool Saved { get; set; }
    }
}
