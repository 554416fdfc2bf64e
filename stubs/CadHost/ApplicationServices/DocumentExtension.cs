// Stand-in for the CAD host's document extension methods: closing a drawing without saving it.
namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class DocumentExtension
    {
        public static void CloseAndDiscard(this Document doc)
        {
            Application.DocumentManager.CloseDocument(doc);
        }
    }
}
