/*
 * The public faces of the 2D drawing library: a sheet (one drawing database and its list of views),
 * a view (a paper-space viewport with its map of model objects to drawn shapes), and a 3D symbol
 * definition that a view hands out for a model object. Dwg2dDbx returns sheets, and other
 * assemblies reach views only through these interfaces.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public interface IDwgSheet : IEnumerable<IDwgView>
    {
        enum BtrType { ModelSpace, PaperSpace }

        void Close(bool commit);
        IDwgView NewView(string viewName, ObjectId viewportId);
        uint NumViews { get; }
        IDwgView GetView(ObjectId viewPortId);
        IDwgView GetView(uint viewIndex);
        IDwgView GetView(string viewName);
        Database DwgDatabase { get; }
        BlockTableRecord GetDwgBtr(BtrType btrType, Transaction trans);
        string GetViewName(ObjectId vportId);
        MdObjectId GetModelObjectId(DBObject dwgRep);
        MdObjectId GetModelObjectId(ObjectId dwgRepId);
        void AddModelObjectLink(ObjectId dwgRepId, MdObjectId objId);
        void AddModelObjectLink(DBObject dwgRep, MdObjectId objId);
        void DeleteView(string viewName);
        void GetdwgRepIdsInView(string viewName, List<ObjectId> dwgRepIds);
        void RenameView(string strOldViewName, string strNewViewName);
    }

    public interface IDwgView
    {
        /// <summary>
        /// What an update draws: the model scale of the viewport, the centre and the plan size of
        /// the model cube shown, and the hidden line mode stored with the view.
        /// </summary>
        struct Setup
        {
            public double m_scale;
            public Point3d m_cubeCenterPoint;
            public double m_cubeWidth;
            public double m_cubeLength;
            public int m_hiddenLineMode;
        }

        void BeginUpdate(IDwgSheet sheet, ref Setup setup, Vector3d offset, double rotation);
        void AddDwgRepresentation(ref MdObjectId mdObjectId, BlockReference dwgRep);
        void EndUpdate(ref Setup setup);
        List<ISymbol3dDef> GetSymbol3dDefs(ref MdObjectId mdObjectId);
        MdObjectId GetModelEntity(ObjectId dwgRepId);
        ObjectId GetDwgRepresentation(ref MdObjectId modelEntityId);
        Matrix3d DCSToWCS { get; }
        Matrix3d WCSToDCS { get; }
        int HiddenLineMode { get; }
        void UpdateLayers(Transaction transaction);
        ObjectId GetModelLayerId(Entity modelEntity, bool bFastener, Database modelDb, bool bCopyLayerProps);
        ObjectId FindCloneLinetype(ObjectId linetypeId, string linetypeName);
        ObjectId FindCloneMaterial(ObjectId materialId, string materialName);
        ObjectId FindClonePlotstyle(ObjectId plotStyleId, string plotStyleName);
        ObjectId GetCreateNamedLayer(string baseLayerName, Autodesk.AutoCAD.Colors.Color color, string lineTypeName);
        string Name { get; }
        ObjectId ViewportId { get; }
        List<ObjectId> DwgRepresentations { get; }
        bool HasPipeGaps();
        bool PipeHasGaps(MdObjectId pipeId);
        List<Solid3d> GetPipeGaps(MdObjectId pipeId);
        void ClearPipeGaps();
        bool HasPipeInsulations();
        bool PipeHasInsulations(MdObjectId pipeId);
        List<Solid3d> GetPipeInsulations(MdObjectId pipeId);
        void ClearPipeInsulations();
        bool HasBOMTable { get; }
        int BOMLastUsedId { get; }
        int GetBOMTableType(ObjectId bomTableId);
        bool HasBOMTableType(int bomType);
        List<ObjectId> GetBOMTableIds(int bomType);
        bool UpdateBOM();
        StringCollection FindBOMIDs(MdObjectId modelEntId, int bomType, ref ObjectId bomTableId);
        List<MdObjectId> FindBOMEntities(string bomId, ObjectId bomTableId);
        StringCollection FrozenLayers { get; set; }
        StringCollection OffLayers { get; set; }
        Vector3d Offset { get; }
        double Rotation { get; }
    }

    public interface ISymbol3dDef
    {
        string Name { get; }
        Entity Geometry { get; }
    }
}
