using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnIDObjects
{
    /// <summary>
    /// One annotation whose text differs from the project data, as found by the drawing checker.
    /// </summary>
    public class AnnotationCheckInfo
    {
        /// <summary>The annotation in the drawing.</summary>
        public ObjectId AnnotationId { get; set; }

        /// <summary>The P&amp;ID object that it annotates.</summary>
        public ObjectId AnnotatedId { get; set; }

        /// <summary>The text that the annotation shows.</summary>
        public string DrawingValue { get; set; }

        /// <summary>The text that the project data gives.</summary>
        public string ProjectValue { get; set; }
    }
}
