/*
 * Word host add-in whose ribbon comes from the embedded UI.WordRibbon.xml resource.
 */
using Extensibility;
using System.Runtime.InteropServices;

namespace PDFConverter.OfficeComAddIn
{
    [ComVisible(true), Guid("959EFCD9-D16B-4D0E-BE51-1B207CC8B487"), ProgId("PDFConverter.OfficeComAddIn.Word")]
    public class Word : BaseAddIn
    {
        public override string GetCustomUI(string RibbonID) => GetResourceText(typeof(Word).Namespace + ".UI.WordRibbon.xml");
    }
}
