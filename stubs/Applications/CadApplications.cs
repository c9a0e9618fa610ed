// Stands in for the running AutoCAD and Inventor applications (host programs, not rebuilt): only the
// members that the retrievers read late-bound, with the active document's path given by the caller.
namespace Applications
{
    public class AutoCadApplication
    {
        public AutoCadApplication(string drawingPath) => ActiveDocument = new AutoCadDocument { FullName = drawingPath };

        public AutoCadDocument ActiveDocument { get; }
    }

    public class AutoCadDocument
    {
        public string FullName { get; set; }
    }

    public class InventorApplication
    {
        public InventorApplication(string documentPath) => ActiveDocument = new InventorDocument { FullFileName = documentPath };

        public InventorDocument ActiveDocument { get; }
    }

    public class InventorDocument
    {
        public string FullFileName { get; set; }
    }
}
