/*
 * Exercises the P&ID layer against a saved drawing in a temporary project. PnIdDrawing builds a
 * project with a PnId part and its tables, plus a working database holding PUMP and VALVE blocks
 * and asset and line styles, and saves it as the part's drawing. Each test creates one in a using
 * block, so the project and the global working database are released afterward. Tests place
 * assets, control valves, nozzles and line segments through the adders, then find them again by
 * data-cache id with Item. They check geometry, styles, data rows and links, the typed exceptions
 * on bad input, class tests, override flags, reactor silencing and the PropertyInfo settings
 * record.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Exceptions;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnIDObjects;
using Autodesk.ZenlaTro.Styles;
using Xunit;

namespace Tests
{
    /// <summary>An open project with a P&amp;ID part, and a working drawing with asset and line styles.</summary>
    public sealed class PnIdDrawing : IDisposable
    {
        /// <summary>
        /// A fresh database that the constructor makes the working database before it adds blocks
        /// and styles.
        /// </summary>
        public readonly Database Db = new Database();
        /// <summary>
        /// PumpBlock and ValveBlock are the block records added in the constructor. Valve holds the
        /// id of the "Gate" style and Line the id of "Primary Style"; tests compare style and block
        /// ids against these.
        /// </summary>
        public readonly ObjectId PumpBlock, ValveBlock, Valve, Line;
        /// <summary>
        /// Pump has Base='Equipment', which the isKindOfClass assertions depend on. Table names
        /// match the style class names, except "None", which the "Unmapped" style uses and has no
        /// table; adding that style is expected to throw PnIDFailedCreateDataCacheEntryException.
        /// </summary>
        private readonly TempProject m_project = new TempProject("<Part Name='PnId'><Drawing Id='1' Guid='g' Path='pid.dwg'/><Table Name='Equipment'/><Table Name='Pump' Base='Equipment'/>"
            + "<Table Name='Valve'/><Table Name='Nozzle'/><Table Name='PipeLine'/><Table Name='LineGroup'/></Part>");

        public PnIdDrawing()
        {
            // Set first because the block and style calls below, and the adders used by tests,
            // work on the working database; Dispose clears it again.
            HostApplicationServices.WorkingDatabase = Db;
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                // The blocks are added in a committed transaction so that their ids exist before
                // the styles below refer to them.
                BlockTable blocks = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForWrite);
                PumpBlock = blocks.Add(new BlockTableRecord { Name = "PUMP" });
                ValveBlock = blocks.Add(new BlockTableRecord { Name = "VALVE" });
                tr.Commit();
            }
            // The Pump style's ScaleFactor of 2 is what an Add without an explicit scale gives.
            // "Actuator" has no block, and "Primary Style" is a plain Style rather than an
            // AssetStyle, so asset operations reject it with PnIDInvalidStyleException.
            Style.Add(Db, new AssetStyle { Name = "Pump", ClassName = "Pump", ScaleFactor = 2, BlockId = PumpBlock });
            Valve = Style.Add(Db, new AssetStyle { Name = "Gate", ClassName = "Valve", BlockId = ValveBlock });
            Style.Add(Db, new AssetStyle { Name = "Actuator", ClassName = "Valve" });
            Style.Add(Db, new AssetStyle { Name = "Nozzle", ClassName = "Nozzle" });
            Style.Add(Db, new AssetStyle { Name = "Unmapped", ClassName = "None" });
            Line = Style.Add(Db, new Style { Name = "Primary Style", ClassName = "PipeLine" });
            // The part folder must exist before SaveAs. The file goes into that folder under the
            // name the project XML gives for drawing 1.
            Directory.CreateDirectory(m_project.In("PnId"));
            Db.SaveAs(m_project.In("PnId", "pid.dwg"), DwgVersion.Current);
        }

        /// <summary>
        /// Resolved on every access, so it always reflects whichever project is open at the time.
        /// </summary>
        public DataLinksManager Links => PlantApplication.ProjectPart("PnId").DataLinksManager;

        public PnPTables Tables => PlantApplication.ProjectPart("PnId").DataLinksManager.GetPnPDatabase().Tables;

        /// <summary>The drawing's P&amp;ID object with that data-cache id.</summary>
        public T Item<T>(int cacheId) where T : Entity, IPnIdEntity
        {
            // The transaction is only read from and is never committed, so the lookup changes
            // nothing in the drawing.
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                // Walks every entity in model space and returns the first one that is of type T
                // and carries the requested cache id; entities of other types are skipped.
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                    if (tr.GetObject(id, OpenMode.ForRead) is T item && item.CacheId == cacheId)
                        return item;
                // No match gives null, as the error test checks with cache id -1.
                return null;
            }
        }

        public void Dispose()
        {
            // The project is released first, then the global working database is cleared before Db
            // is disposed, so the disposed database is never left as the working one.
            m_project.Dispose();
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
                // The explicit Scale3d(3) overrides the style's factor of 2. The returned int is
                // the cache id, which the next lines show is also the Pump row id and the row
                // linked to the entity.
                int pump = adder.Add(new Point3d(1, 2, 0), 0.5, "Pump", new Scale3d(3));
                Asset asset = dwg.Item<Asset>(pump);
                Assert.Equal(new object[] { new Point3d(1, 2, 0), 0.5, 3.0, dwg.PumpBlock }, new object[] { asset.Position, asset.Rotation, asset.ScaleFactors.X, asset.BlockTableRecord });
                Assert.Contains(dwg.Tables["Pump"].Rows, row => row.RowId == pump);
                Assert.Equal(pump, dwg.Links.FindAcPpRowId(asset.ObjectId));
                // Without a scale argument, the Pump style's ScaleFactor of 2 is used.
                Assert.Equal(2, dwg.Item<Asset>(adder.Add(Point3d.Origin, "Pump")).ScaleFactors.X);
                // The valve body takes the Gate style's VALVE block. The actuator gets the next
                // cache id, valve + 1, and lists the valve as its owner.
                int valve = adder.AddControlValve(Point3d.Origin, "Gate", "Actuator");
                Assert.Equal(dwg.ValveBlock, dwg.Item<Asset>(valve).BlockTableRecord);
                Assert.Equal(valve, dwg.Item<Asset>(valve + 1).OwnerAssetId);
                // A nozzle added to the pump asset gets the pump's cache id as its owner.
                Assert.Equal(pump, dwg.Item<Asset>(adder.AddNozzleToAsset(asset, "Nozzle", Point3d.Origin)).OwnerAssetId);
            }
        }

        [Fact]
        public void AssetErrorsAreTypedAndLeaveNothingBehind()
        {
            using (var dwg = new PnIdDrawing())
            using (var adder = new AssetAdder(dwg.Db))
            {
                // An unknown style name is reported with the name quoted in the message.
                Assert.Equal("Unknown Style 'Nope'", Assert.Throws<PnIDUnknownStyleException>(() => adder.Add(Point3d.Origin, "Nope")).Message);
                // "Primary Style" exists but is not an asset style, so it is rejected as invalid,
                // and the exception carries its StyleName.
                var invalid = Assert.Throws<PnIDInvalidStyleException>(() => adder.AddControlValve(Point3d.Origin, "Gate", "Primary Style"));
                Assert.Equal("Primary Style/Invalid Style 'Primary Style'", invalid.StyleName + "/" + invalid.Message);
                // 42 is the cache id of no object in the drawing, so no owner can be found for the
                // nozzle.
                Assert.Equal("Associated database object not found for data cache entry '42'",
                    Assert.Throws<PnIDDatabaseObjectNotFoundForDataCacheEntryException>(() => adder.AddNozzleToAsset(42, "Nozzle", Point3d.Origin)).Message);
                // The "Unmapped" style's class "None" has no table in the project, so no data row
                // can be created.
                Assert.Throws<PnIDFailedCreateDataCacheEntryException>(() => adder.Add(Point3d.Origin, "Unmapped"));
                int line = new LineSegmentAdder(dwg.Db).Add(new Point3dCollection { Point3d.Origin, new Point3d(1, 0, 0) });
                // A line segment cannot hold a nozzle, and the exception's ItemId is the line's
                // cache id.
                Assert.Equal(line, Assert.Throws<PnIDItemInvalidForNozzleConnectionException>(() => adder.AddNozzleToAsset(line, "Nozzle", Point3d.Origin)).ItemId);
                // None of the failed nozzle attempts above left a Nozzle row behind.
                Assert.Empty(dwg.Tables["Nozzle"].Rows);
                Assert.Null(dwg.Item<Asset>(-1));
                // The adder is disposed early, so the next Add throws
                // PnIDInvalidDatabaseException. The using block then disposes it a second time,
                // and the test expects that second Dispose not to throw.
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
                // A LineGroup row is created first so its RowId can be passed as the group of the
                // new line.
                PnPRow group = dwg.Tables["LineGroup"].NewRow();
                dwg.Tables["LineGroup"].Rows.Add(group);
                var points = new Point3dCollection { Point3d.Origin, new Point3d(5, 0, 0), new Point3d(5, 5, 0) };
                // No style name is given, and the asserts show the line takes "Primary Style"
                // (dwg.Line). Three vertices give NumberOfVertices 3, and vertex index 2 is
                // (5,5,0).
                LineSegment line = dwg.Item<LineSegment>(adder.Add(points, group.RowId));
                Assert.Equal(new object[] { 3, new Point3d(5, 5, 0), dwg.Line, group.RowId }, new object[] { line.NumberOfVertices, line.GetVertexAt(2), line.StyleID, line.GroupId });
                Assert.Equal(line.CacheId, dwg.Links.FindAcPpRowId(line.ObjectId));

                // Null points throw ArgumentNullException, and a single point throws
                // ArgumentException; the two-point lines elsewhere in these tests succeed.
                Assert.Throws<ArgumentNullException>(() => adder.Add(null, "Primary Style"));
                Assert.Throws<ArgumentException>(() => adder.Add(new Point3dCollection { Point3d.Origin }));
                // An unknown line style is reported as PnIDUnknownStyleException that wraps the
                // runtime exception as its InnerException.
                Assert.IsType<Autodesk.AutoCAD.Runtime.Exception>(Assert.Throws<PnIDUnknownStyleException>(() => adder.Add(points, "Nope")).InnerException);
                // Group 99 does not exist. The exception reports the attempted line id, and the
                // next asserts show neither an entity nor a row for it remains.
                var grouping = Assert.Throws<PnIDLineGroupManagerFailedAddLineToGroupException>(() => adder.Add(points, 99));
                Assert.Equal($"Failed to add line '{grouping.LineId}' to group '99'", grouping.Message);
                Assert.Null(dwg.Item<LineSegment>(grouping.LineId));
                // Only the first successful line owns a PipeLine row; every failing Add above left
                // none.
                Assert.Single(dwg.Tables["PipeLine"].Rows);
            }
        }

        /// <summary>
        /// Unsafe because the class checks take pointers to native object-id structs.
        /// </summary>
        [Fact]
        public unsafe void ObjectsAndClassNamesAreClassified()
        {
            using (var dwg = new PnIdDrawing())
            {
                Asset asset = dwg.Item<Asset>(new AssetAdder(dwg.Db).Add(Point3d.Origin, "Pump"));
                LineSegment line = dwg.Item<LineSegment>(new LineSegmentAdder(dwg.Db).Add(new Point3dCollection { Point3d.Origin, new Point3d(1, 0, 0) }));
                // Each native id is built from the managed id's OldIdPtr value.
                var assetId = new AcDbObjectId { m_id = (long)asset.ObjectId.OldIdPtr };
                var lineId = new AcDbObjectId { m_id = (long)line.ObjectId.OldIdPtr };
                Assert.True(AssetUtil.IsAsset(&assetId) && LineUtil.IsLineSegment(&lineId) && Utils.isPnIDClass(asset));
                Assert.False(AssetUtil.IsAsset(&lineId) || LineUtil.IsLineSegment(&assetId) || Utils.isPnIDClass(new Line()));
                // Pump derives from Equipment through the table's Base, so the check holds in that
                // direction only. An empty class name gives false.
                Assert.True(Utils.isKindOfClass("Pump", "Equipment"));
                Assert.False(Utils.isKindOfClass("Equipment", "Pump") || Utils.isKindOfClass("", "Pump"));
                // After the project closes there is no data-links manager, so the class check
                // throws instead of returning false.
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
                    // The asset must be open for write inside the transaction when the flags are
                    // set, and the commit keeps the value 5 for the read below.
                    tr.GetObject(asset.ObjectId, OpenMode.ForWrite);
                    Utils.setStyleOverrideFlags(asset, 5);
                    tr.Commit();
                }
                Assert.Equal(5, Utils.getStyleOverrideFlags(asset));
                // Applying the Gate style swaps the asset's block to VALVE. The line style is then
                // refused, and StyleID stays the Gate style.
                InternalUtility.ApplyStyleChanges(asset, dwg.Valve);
                Assert.Equal(dwg.ValveBlock, asset.BlockTableRecord);
                Assert.Throws<PnIDInvalidStyleException>(() => InternalUtility.ApplyStyleChanges(asset, dwg.Line));
                Assert.Equal(dwg.Valve, asset.StyleID);
            }
        }

        [Fact]
        public void ReactorsAreSilentInsideTheScopeOnly()
        {
            // Counts ObjectAdded events. The handler is removed in finally because the event is
            // static and outlives the test.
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
                        // An inner scope created and disposed twice, inside the outer one, leaves
                        // the outer silence in place: the Add below still raises nothing, so heard
                        // stays 0.
                        var inner = new SilencePnIDReactors();
                        inner.Dispose();
                        inner.Dispose();
                        adder.Add(Point3d.Origin, "Pump");
                    }
                    Assert.Equal(0, heard);
                    // Once the outer scope ends, the same Add raises exactly one event.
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
            // Read through the base exception type. The constructor takes (3, 7), and the message
            // words them as asset '7' and line '3'.
            PnIDFailedConnectLineToAssetException error = new PnIDFailedConnectLineToInlineSegmentBreakerException(3, 7);
            Assert.Equal("Cannot connect segment breaking or segment group breaking asset '7' as inline asset to line '3'", error.Message);
        }

        [Fact]
        public void SettingsRecordsCloneTemplateMergeAndRoundTrip()
        {
            // Constructor arguments are name, display name, default value and tooltip. Value is
            // set separately, and Clone copies all of them.
            var size = new PropertyInfo("Size", "Nominal size", "5", "tip") { Value = "10" };
            var clone = (PropertyInfo)size.Clone();
            Assert.Equal(new[] { "Nominal size", "10", "5" }, new[] { clone.DisplayName, clone.Value, clone.DefaultValue });
            // A template drops DisplayName and takes the current Value "10" as its DefaultValue.
            PropertyInfo template = size.MakeTemplate();
            Assert.Equal(new[] { null, "10" }, new[] { template.DisplayName, template.DefaultValue });
            // Merging the template replaces Value 3 with "10". The result equals size and has the
            // same hash even though its display name, default and tooltip differ, while a
            // different Name makes two records unequal.
            var merged = new PropertyInfo("Size", null, "1", null) { Value = "3" };
            merged.MergeTemplate(template);
            Assert.True(merged.Value == "10" && size.Equals(merged) && size.GetHashCode() == merged.GetHashCode());
            Assert.False(size.Equals(new PropertyInfo("Other", "Nominal size", "5", "tip")));

            // Value is not written to the XML, so "10" never appears. With the DefaultValue
            // attribute removed and a DefaultValueLocal element of 7 added, the record reads back
            // with Value "7".
            var xml = new XmlSerializer(typeof(PropertyInfo));
            var text = new StringWriter();
            xml.Serialize(text, size);
            Assert.DoesNotContain("10", text.ToString());
            var read = (PropertyInfo)xml.Deserialize(new StringReader(text.ToString().Replace("DefaultValue=\"5\"", "").Replace("</Tooltip>", "</Tooltip><DefaultValueLocal>7</DefaultValueLocal>")));
            Assert.Equal(new[] { "Size", "Nominal size", "tip", "7" }, new[] { read.Name, read.DisplayName, read.Tooltip, read.Value });
        }
    }
}
