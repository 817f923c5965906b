/*
 * Excel host add-in whose ribbon comes from the embedded UI.ExcelRibbon.xml resource.
 */
using Extensibility;
using System.Runtime.InteropServices;

namespace PDFConverter.OfficeComAddIn
{
    [ComVisible(true), Guid("31C389FC-14C5-4528-A5C6-6D76A4EE718C"), ProgId("PDFConverter.OfficeComAddIn.Excel")]
    public class Excel : BaseAddIn
    {
        public override string GetCustomUI(string RibbonID) => GetResourceText(typeof(Excel).Namespace + ".UI.ExcelRibbon.xml");
    }
}
