/*
 * The contracts of the per-view projection side: the view context that projects model geometry into
 * one drawing view, the clip region's pipe-end symbol kinds, and the rules that tell insulation and
 * make open-pipe symbols.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public unsafe interface IDwgContext
    {
        Database DwgDatabase { get; }
        IDwgSettings DwgSettings { get; }
        IDwgView DwgView { get; }
        Vector3d ViewDirection { get; }
        Point3d ViewEyePoint { get; }
        Point3d ViewTarget { get; }
        bool GetViewBoundary(double* width, double* height);
        DwgHlcOutput GetHlcOutput(Dwg2dEntity modelEntity, List<GeomCompDesc> replacingGeometry, List<Entity> entitiesForHLC, bool bKeepHidden);
        DwgHlcOutput GetHlcOutput(Dwg2dEntity modelEntity, List<GeomCompDesc> geometry);
        bool DoneIndex();
        void StepIndex();
        void DestroyIndex();
    }

    public interface IDwgSetClipper
    {
        /// <summary>
        /// An open section drawn on a pipe end that faces the viewer, or a break line.
        /// </summary>
        enum OpenPipeSymbolType { kSection, kLine }
    }

    public interface IDwgRuleSet
    {
        bool IsInsulation(object geomInfo);
        uint InsulationBit();
        List<Entity> CreateOpenPipeSymbol(Point3d p, Vector3d normal, Vector3d viewdir, double size, IDwgSetClipper.OpenPipeSymbolType symbolType);
    }
}
