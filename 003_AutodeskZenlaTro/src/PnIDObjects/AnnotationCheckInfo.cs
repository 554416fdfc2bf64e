namespace Autodesk.ZenlaTro.PnIDObjects
{
    /// <summary>
    /// One annotation whose text differs from the project data, as found by the drawing checker.
    /// </summary>
    public class AnnotationCheckInfo
    {
    }
}
