// Stand-in for the native hidden-line-removal objects and functions behind 001's HLR wrappers. A
// collector keeps the entities added to it; a result item keeps its root entity, the id path, the
// result entity and two visibility codes. Pointers are GCHandles to these objects and to entities.
// A list pointer handed out by HlrCollectorInputEntities, HlrCollectorInputEntityIds or
// HlrDataObjectIds is a GCHandle that FillDBObjectCollection or FillObjectIdCollection frees after
// reading.
// A collector is made by NewHlrCollector (Module1.Drawings2dHlc.cs).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

public struct QuamelioHlrCollector { }

public struct QuamelioHlrData { }

public struct QuamelioHlrEngine { }

public class HlrCollector
{
    public readonly List<Entity> Inputs = new List<Entity>();
    public bool DeleteState;
}

public class HlrData
{
    public HlrData(Entity root, ObjectId[] objectIds, Entity result, int entityVisibility, int hlrVisibility)
    {
        Root = root;
        ObjectIds = new List<ObjectId>(objectIds);
        Result = result;
        EntityVisibility = entityVisibility;
        HlrVisibility = hlrVisibility;
    }

    public Entity Root;
    public List<ObjectId> ObjectIds;
    public Entity Result;
    public int EntityVisibility;
    public int HlrVisibility;
}

public static unsafe partial class Module1
{
    private static T Target<T>(void* p) where T : class => GCHandle.FromIntPtr((IntPtr)p).Target as T;
    private static Entity Ent(AcDbEntity* p) => p == null ? null : (Entity)RXObject.Create((IntPtr)p, false);
    private static void* Ptr(Entity e) => e == null ? null : e.UnmanagedObject.ToPointer();
    private static void* TempList(object list) => GCHandle.ToIntPtr(GCHandle.Alloc(list)).ToPointer();

    private static T TakeList<T>(void* p) where T : class
    {
        GCHandle h = GCHandle.FromIntPtr((IntPtr)p);
        T list = (T)h.Target;
        h.Free();
        return list;
    }

    public static void* HlrDataRootEntity(QuamelioHlrData* d) => Ptr(Target<HlrData>(d).Root);
    public static void* HlrDataResultEntity(QuamelioHlrData* d) => Ptr(Target<HlrData>(d).Result);
    public static void SetHlrDataResultEntity(QuamelioHlrData* d, AcDbEntity* e) => Target<HlrData>(d).Result = Ent(e);
    public static void* HlrDataObjectIds(QuamelioHlrData* d) => TempList(Target<HlrData>(d).ObjectIds);
    public static int HlrDataEntityVisibility(QuamelioHlrData* d) => Target<HlrData>(d).EntityVisibility;
    public static int HlrDataHlrVisibility(QuamelioHlrData* d) => Target<HlrData>(d).HlrVisibility;

    public static bool HlrCollectorDeleteState(QuamelioHlrCollector* c) => Target<HlrCollector>(c).DeleteState;
    public static void SetHlrCollectorDeleteState(QuamelioHlrCollector* c, bool value) => Target<HlrCollector>(c).DeleteState = value;
    public static void* HlrCollectorInputEntities(QuamelioHlrCollector* c) => TempList(Target<HlrCollector>(c).Inputs);
    public static void* HlrCollectorInputEntityIds(QuamelioHlrCollector* c) => TempList(Target<HlrCollector>(c).Inputs.ConvertAll(e => e.ObjectId));
    public static void HlrCollectorAddEntity(QuamelioHlrCollector* c, AcDbEntity* e) => Target<HlrCollector>(c).Inputs.Add(Ent(e));
    public static void HlrCollectorRemoveEntity(QuamelioHlrCollector* c, AcDbEntity* e) => Target<HlrCollector>(c).Inputs.Remove(Ent(e));
    public static void HlrCollectorClear(QuamelioHlrCollector* c) => Target<HlrCollector>(c).Inputs.Clear();

    /// <summary>Fills the DBObjectCollection from an entity list pointer.</summary>
    public static void FillDBObjectCollection(void* collection, void* list)
    {
        DBObjectCollection objects = (DBObjectCollection)RXObject.Create((IntPtr)collection, false);
        foreach (Entity e in TakeList<List<Entity>>(list))
            objects.Add(e);
    }

    /// <summary>Fills the ObjectIdCollection from an id list pointer.</summary>
    public static void FillObjectIdCollection(void* collection, void* list)
    {
        ObjectIdCollection ids = (ObjectIdCollection)RXObject.Create((IntPtr)collection, false);
        foreach (ObjectId id in TakeList<List<ObjectId>>(list))
            ids.Add(id);
    }

    /// <summary>The stand-in engine keeps no cache, so there is nothing to clean.</summary>
    public static void CleanHlrCache(AcDbEntity* e, AcDbViewport* vp) { }
    public static void CleanHlrCache() { }

    public static void DestroyExceptionPtr(void* exceptionPtr) { }
}
