using System;
using System.IO;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Exceptions;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnIDObjects;
using Autodesk.ZenlaTro.Styles;
using Xunit;

namespace Tests
{
    /// <summary>An open project with a P&amp;ID part and a working drawing with asset and line styles.</summary>
    public sealed class PnIdDrawing : IDisposable
    {
        public readonly Database Db = new Database();
        public readonly ObjectId PumpBlock, ValveBlock, Valve, Line;

        public PnIdDrawing()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string tables = "";
            foreach (string table in new[] { "Equipment", "Pump' Base='Equipment", "Nozzle", "Valve", "Actuator", "Lines", "PipeLine' Base='Lines", "LineGroup" })
                tables += "<Table Name='" + table + "'/>";
            File.WriteAllText(Path.Combine(dir, "Project.xml"), "<Project><Part Name='PnId'>" + tables + "</Part></Project>");
            PlantApplication.OpenProject(dir);
            HostApplicationServices.WorkingDatabase = Db;
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForWrite);
                PumpBlock = blocks.Add(new BlockTableRecord { Name = "PUMP" });
                ValveBlock = blocks.Add(new BlockTableRecord { Name = "VALVE" });
                tr.Commit();
            }
            Style.Add(Db, new AssetStyle { Name = "Pump", ClassName = "Pump", ScaleFactor = 2, BlockId = PumpBlock });
            Valve = Style.Add(Db, new AssetStyle { Name = "Gate", ClassName = "Valve", BlockId = ValveBlock });
            Style.Add(Db, new AssetStyle { Name = "Actuator", ClassName = "Actuator" });
            Style.Add(Db, new AssetStyle { Name = "Nozzle", ClassName = "Nozzle" });
            Style.Add(Db, new AssetStyle { Name = "Unmapped", ClassName = "NoSuchClass" });
            Line = Style.Add(Db, new Style { Name = "Primary Style", ClassName = "PipeLine" });
        }

        public PnPDatabase Data => PlantApplication.ProjectPart("PnId").DataLinksManager.GetPnPDatabase();

        /// <summary>The drawing's P&amp;ID object with that data-cache id.</summary>
        public T Item<T>(int cacheId) where T : Entity, IPnIdEntity
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                    if (tr.GetObject(id, OpenMode.ForRead) is T item && item.CacheId == cacheId)
                        return item;
                return null;
            }
        }

        public void Dispose()
        {
            PlantApplication.CloseProject();
            HostApplicationServices.WorkingDatabase = null;
            Db.Dispose();
        }
    }

    public class Part003Tests
    {
        [Fact]
        public void AssetsValvesAndNozzlesArePlacedWithTheirStyleAndDataRow()
        {
            using (var dwg = new PnIdDrawing())
            using (var adder = new AssetAdder(dwg.Db))
            {
                int pump = adder.Add(new Point3d(1, 2, 0), 0.5, "Pump", new Scale3d(3));
                Asset asset = dwg.Item<Asset>(pump);
                Assert.Equal(new Point3d(1, 2, 0), asset.Position);
                Assert.Equal(0.5, asset.Rotation);
                Assert.Equal(3, asset.ScaleFactors.X);
                Assert.Equal(dwg.PumpBlock, asset.BlockTableRecord);
                Assert.Contains(dwg.Data.Tables["Pump"].Rows, row => row.RowId == pump);
                Assert.Equal(2, dwg.Item<Asset>(adder.Add(Point3d.Origin, "Pump")).ScaleFactors.X);

                int valve = adder.AddControlValve(Point3d.Origin, "Gate", "Actuator");
                Assert.Equal(dwg.ValveBlock, dwg.Item<Asset>(valve).BlockTableRecord);
                Assert.Equal(valve, dwg.Item<Asset>(valve + 1).OwnerAssetId);
                Assert.Equal(pump, dwg.Item<Asset>(adder.AddNozzleToAsset(asset, "Nozzle", new Point3d(2, 2, 0))).OwnerAssetId);
            }
        }

        [Fact]
        public void AssetErrorsAreTyped()
        {
            using (var dwg = new PnIdDrawing())
            using (var adder = new AssetAdder(dwg.Db))
            {
                var unknown = Assert.Throws<PnIDUnknownStyleException>(() => adder.Add(Point3d.Origin, "Nope"));
                Assert.Equal("Unknown Style 'Nope'", unknown.Message);
                var invalid = Assert.Throws<PnIDInvalidStyleException>(() => adder.AddControlValve(Point3d.Origin, "Gate", "Primary Style"));
                Assert.Equal("Primary Style", invalid.StyleName);
                Assert.Equal("Invalid Style 'Primary Style'", invalid.Message);
                Assert.Null(dwg.Item<Asset>(1));
                Assert.Equal("Associated database object not found for data cache entry '42'",
                    Assert.Throws<PnIDDatabaseObjectNotFoundForDataCacheEntryException>(() => adder.AddNozzleToAsset(42, "Nozzle", Point3d.Origin)).Message);
                Assert.Throws<PnIDFailedCreateDataCacheEntryException>(() => adder.Add(Point3d.Origin, "Unmapped"));
                PlantApplication.CloseProject();
                Assert.Throws<PnIDInvalidDataLinksManagerException>(() => adder.Add(Point3d.Origin, "Pump"));
                adder.Dispose();
                Assert.Throws<PnIDInvalidDatabaseException>(() => adder.Add(Point3d.Origin, "Pump"));
            }
        }

        [Fact]
        public void LineSegmentIsDrawnThroughItsVerticesIntoItsGroup()
        {
            using (var dwg = new PnIdDrawing())
            using (var adder = new LineSegmentAdder(dwg.Db))
            {
                Assert.Same(PlantApplication.ProjectPart("PnId").DataLinksManager, adder.DataManager);
                PnPTable groups = dwg.Data.Tables["LineGroup"];
                PnPRow group = groups.NewRow();
                groups.Rows.Add(group);
                var points = new Point3dCollection { new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 5, 0) };
                LineSegment line = dwg.Item<LineSegment>(adder.Add(points, group.RowId));
                Assert.Equal(3, line.NumberOfVertices);
                Assert.Equal(new Point3d(5, 5, 0), line.GetVertexAt(2));
                Assert.Equal(dwg.Line, line.StyleID);
                Assert.Equal(group.RowId, line.GroupId);

                Assert.Throws<ArgumentNullException>(() => adder.Add(null, "Primary Style"));
                Assert.Throws<ArgumentException>(() => adder.Add(new Point3dCollection { Point3d.Origin }));
                var unknown = Assert.Throws<PnIDUnknownStyleException>(() => adder.Add(points, "Nope"));
                Assert.IsType<Autodesk.AutoCAD.Runtime.Exception>(unknown.InnerException);
                var grouping = Assert.Throws<PnIDLineGroupManagerFailedAddLineToGroupException>(() => adder.Add(points, 99));
                Assert.Equal($"Failed to add line '{grouping.LineId}' to group '99'", grouping.Message);
                Assert.Null(dwg.Item<LineSegment>(grouping.LineId));
            }
        }

        [Fact]
        public unsafe void ObjectsAndClassNamesAreClassified()
        {
            using (var dwg = new PnIdDrawing())
            {
                Asset asset = dwg.Item<Asset>(new AssetAdder(dwg.Db).Add(Point3d.Origin, "Pump"));
                LineSegment line = dwg.Item<LineSegment>(new LineSegmentAdder(dwg.Db).Add(new Point3dCollection { Point3d.Origin, new Point3d(1, 0, 0) }));
                AcDbObjectId assetId = new AcDbObjectId { m_id = (long)asset.ObjectId.OldIdPtr };
                AcDbObjectId lineId = new AcDbObjectId { m_id = (long)line.ObjectId.OldIdPtr };
                Assert.True(AssetUtil.IsAsset(&assetId) && LineUtil.IsLineSegment(&lineId));
                Assert.False(AssetUtil.IsAsset(&lineId) || LineUtil.IsLineSegment(&assetId));
                Assert.True(Utils.isPnIDClass(asset));
                Assert.False(Utils.isPnIDClass(new Line()));
                Assert.True(Utils.isKindOfClass("Pump", "Equipment"));
                Assert.False(Utils.isKindOfClass("Equipment", "Pump") || Utils.isKindOfClass("", "Pump"));
                PlantApplication.CloseProject();
                Assert.Throws<PnIDInvalidDataLinksManagerException>(() => Utils.isKindOfClass("Pump", "Equipment"));
            }
        }

        [Fact]
        public void StyleOverrideFlagsAreKeptAndStyleChangesReapplied()
        {
            using (var dwg = new PnIdDrawing())
            {
                Asset asset = dwg.Item<Asset>(new AssetAdder(dwg.Db).Add(Point3d.Origin, "Pump"));
                using (Transaction tr = dwg.Db.TransactionManager.StartTransaction())
                {
                    tr.GetObject(asset.ObjectId, OpenMode.ForWrite);
                    Utils.setStyleOverrideFlags(asset, 5);
                    tr.Commit();
                }
                Assert.Equal(5, Utils.getStyleOverrideFlags(asset));
                InternalUtility.ApplyStyleChanges(asset, dwg.Valve);
                Assert.Equal(dwg.ValveBlock, asset.BlockTableRecord);
                Assert.Throws<PnIDInvalidStyleException>(() => InternalUtility.ApplyStyleChanges(asset, dwg.Line));
                Assert.Equal(dwg.Valve, asset.StyleID);
                using (Transaction tr = dwg.Db.TransactionManager.StartTransaction())
                {
                    ((AssetStyle)tr.GetObject(dwg.Valve, OpenMode.ForWrite)).BlockId = dwg.PumpBlock;
                    tr.Commit();
                }
                InternalUtility.ApplyStyleChanges(asset);
                Assert.Equal(dwg.PumpBlock, asset.BlockTableRecord);
            }
        }

        [Fact]
        public void ReactorsAreSilentInsideTheScopeOnly()
        {
            int heard = 0;
            Action<ObjectId> reactor = id => heard++;
            PnIdReactors.ObjectAdded += reactor;
            try
            {
                using (var dwg = new PnIdDrawing())
                using (var adder = new AssetAdder(dwg.Db))
                {
                    using (new SilencePnIDReactors())
                    {
                        var inner = new SilencePnIDReactors();
                        inner.Dispose();
                        inner.Dispose();
                        adder.Add(Point3d.Origin, "Pump");
                    }
                    Assert.Equal(0, heard);
                    adder.Add(Point3d.Origin, "Pump");
                    Assert.Equal(1, heard);
                }
            }
            finally
            {
                PnIdReactors.ObjectAdded -= reactor;
            }
        }

        [Fact]
        public void ConnectLineErrorsWordTheirKind()
        {
            PnIDFailedConnectLineToAssetException error = new PnIDFailedConnectLineToInlineSegmentBreakerException(3, 7);
            Assert.Equal("Cannot connect segment breaking or segment group breaking asset '7' as inline asset to line '3'", error.Message);
            Assert.Equal("Failed to connect the line '3' to the asset '7'.", new PnIDFailedConnectLineToAssetException(3, 7).Message);
        }

        [Fact]
        public void SettingsRecordsCloneTemplateMergeCompareAndRoundTrip()
        {
            var size = new PropertyInfo("Size", "Nominal size", "5", "tip") { Value = "10" };
            var clone = (PropertyInfo)size.Clone();
            Assert.Equal(new[] { "Nominal size", "10", "5" }, new[] { clone.DisplayName, clone.Value, clone.DefaultValue });
            Assert.True(((BaseInfo)new BaseInfo { Name = ".Hidden" }.Clone()).IsHidden());
            PropertyInfo template = size.MakeTemplate();
            Assert.Equal(new[] { null, "10" }, new[] { template.DisplayName, template.DefaultValue });
            var merged = new PropertyInfo("Size", null, "1", null) { Value = "3" };
            merged.MergeTemplate(template);
            Assert.Equal("10", merged.Value);
            Assert.True(size.Equals(merged) && size.GetHashCode() == merged.GetHashCode());
            Assert.False(size.Equals(new PropertyInfo("Other", "Nominal size", "5", "tip")));

            var xml = new XmlSerializer(typeof(PropertyInfo));
            var text = new StringWriter();
            xml.Serialize(text, size);
            Assert.DoesNotContain("10", text.ToString());
            var read = (PropertyInfo)xml.Deserialize(new StringReader(text.ToString().Replace("DefaultValue=\"5\"", "").Replace("</Tooltip>", "</Tooltip><DefaultValueLocal>7</DefaultValueLocal>")));
            Assert.Equal(new[] { "Size", "Nominal size", "tip", "7" }, new[] { read.Name, read.DisplayName, read.Tooltip, read.Value });
        }
    }
}
