/*
 * The other half of DwgMoniker: the placement matrix, the referenced-drawing flag and the drawing
 * Guid, each read and written in its own column of the moniker's row.
 */
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
   internal partial class DwgMoniker
   {
      public virtual Matrix3d Xform
      {
         get { return this.GetMatrix3dProperty(m_XformCOLNAME); }
         set { this.SetMatrix3dProperty(m_XformCOLNAME, value); }
      }

      public virtual bool IsReferencedDwg
      {
         get { return this.GetBooleanProperty(m_DwgReferenceCOLNAME); }
         set { this.SetBooleanProperty(m_DwgReferenceCOLNAME, value); }
      }

      public virtual string Guid
      {
         get { return this.GetStringProperty(m_GuidCOLNAME); }
         set { this.SetStringProperty(m_GuidCOLNAME, value); }
      }
   }
}
