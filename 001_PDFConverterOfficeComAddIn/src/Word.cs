/*
 * Word host add-in whose ribbon comes from the embedded UI.WordRibbon.xml resource.
 */
using Extensibility;

namespace PDFConverter.OfficeComAddIn
{
    public class Word : BaseAddIn
    {
        public override string GetCustomUI(string RibbonID) => GetResourceText(typeof(Word).Namespace + ".UI.WordRibbon.xml");
    }
}
