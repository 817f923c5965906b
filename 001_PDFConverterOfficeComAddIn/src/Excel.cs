/*
 * Excel host add-in whose ribbon comes from the embedded UI.ExcelRibbon.xml resource.
 */
using Extensibility;

namespace PDFConverter.OfficeComAddIn
{
    public class Excel : BaseAddIn
    {
        public override string GetCustomUI(string RibbonID) => GetResourceText(typeof(Word).Namespace + ".UI.ExcelRibbon.xml");
    }
}
