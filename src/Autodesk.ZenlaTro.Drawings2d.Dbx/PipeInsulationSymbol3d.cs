/*
 * Wraps an existing entity as a 3D symbol definition. The name is always "PipeInsulationSymbol",
 * and the geometry is the same entity reference that was passed to the constructor.
 */
using Autodesk.AutoCAD.Geometry ;
using Autodesk.AutoCAD.DatabaseServices ;
using Autodesk.AutoCAD.GraphicsInterface ;
using Autodesk.AutoCAD.PlottingServices ;
using Autodesk.AutoCAD.Colors ;
using Autodesk.AutoCAD.LayerManager ;
using Autodesk.AutoCAD.ApplicationServices ;

using Autodesk.ZenlaTro.Drawings2d;
using Entity=Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Autodesk.ZenlaTro.Drawings2d
{
  public class PipeInsulationSymbol3d : ISymbol3dDef
  {
    public PipeInsulationSymbol3d(Entity ent)
    {
      m_Ent = ent;
    }

    public virtual string Name
    {
      get {return "PipeInsulationSymbol";}
    }

    public virtual Entity Geometry
    {
      get {return m_Ent;}
    }

    protected Entity m_Ent;
  }
}
