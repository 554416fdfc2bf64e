// Stand-in for the native hidden-line collector and engine behind 011's DwgHLC, and for the index
// walk of its view context. The collector is the HlrCollector of 001's stand-in. The engine hides
// nothing: each collected line or arc comes back moved along the view direction onto the plane
// through the target, visible (1), as an HlrData whose root is the collected entity; a line seen
// end-on gives nothing. Nothing builds an index, so stepping and freeing one do nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

public static unsafe partial class Module1
{
    public static AsdkHlrCollector* NewHlrCollector() => (AsdkHlrCollector*)GCHandle.ToIntPtr(GCHandle.Alloc(new HlrCollector())).ToPointer();

    public static void ClearHlrCollector(AsdkHlrCollector* collector) => Target<HlrCollector>(collector).Inputs.Clear();

    public static void AddToHlrCollector(AsdkHlrCollector* collector, AcDbEntity* entity) => Target<HlrCollector>(collector).Inputs.Add(Ent(entity));

    /// <summary>The object as an entity, or null when it is none.</summary>
    public static AcDbEntity* AsAcDbEntity(AcRxObject* obj) => Target<Entity>(obj) != null ? (AcDbEntity*)obj : null;

    public static List<HlrData> RunHlrEngine(AsdkHlrCollector* collector, Point3d target, Vector3d viewDir)
    {
        List<HlrData> output = new List<HlrData>();
        foreach (Entity entity in Target<HlrCollector>(collector).Inputs)
        {
            try
            {
                if (entity is Curve curve)
                    output.Add(new HlrData(entity, new ObjectId[0], curve.GetOrthoProjectedCurve(new Plane(target, viewDir)), 1, 1));
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
        }
        return output;
    }

    public static void StepIndexPosition(NativeRecord8B* position) { }

    public static void FreeIndexLinks(NativeRecord16F* index, IndexLink* root) { }
}
