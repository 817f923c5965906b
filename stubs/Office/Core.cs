// Stand-in for the Office host's ribbon types (Microsoft.Office.Core): the host asks the add-in for
// its ribbon XML and hands the clicked control to the onAction callback.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Tag { get; }
    }
}
