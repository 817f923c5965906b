// Stand-in for the Word host's application object: the active document's folder, name and saved flag.
namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Document ActiveDocument { get; set; }
    }

    public class Document
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public bool Saved { get; set; }
    }
}
