/*
 * Checks the hidden-line-removal wrappers. The data wrapper, built from a GCHandle pointer to an
 * HlrData, must give back the same root and result entities, ids and visibilities. The collector
 * must keep added entities, drop removed ones and be empty after clear.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.HLR;
using Xunit;

namespace Tests
{
    public class Part001Tests
    {
        /// <summary>
        /// Turns a managed object into an IntPtr through a GCHandle, which is the form the wrapper
        /// constructor takes.
        /// </summary>
        private static IntPtr Native(object o) => GCHandle.ToIntPtr(GCHandle.Alloc(o));

        [Fact]
        public void HlrWrappersGiveBackWhatTheNativeEngineHolds()
        {
            Line root = new Line(Point3d.Origin, new Point3d(1, 0, 0)), result = new Line(), other = new Line();
            ObjectId id = new ObjectId((IntPtr)7);
            // The trailing arguments 1 and 0 come back as kVisible for the entity and kInvisible
            // for the hidden-line result.
            AcMgHlrData data = new AcMgHlrData(Native(new HlrData(root, new[] { id }, result, 1, 0)));
            Assert.Same(root, data.RootEntity);
            Assert.Same(result, data.ResultEntity);
            Assert.Equal(id, data.ObjectIds[0]);
            Assert.Equal(Visibility.kVisible, data.EntityVisibility);
            Assert.Equal(Visibility.kInvisible, data.HlrVisibility);

            AcMgHlrCollector collector = new AcMgHlrCollector();
            collector.addEntity(root);
            collector.addEntity(other);
            collector.removeEntity(other);
            Assert.Same(root, Assert.Single(collector.InputEntities));
            Assert.Equal(root.ObjectId, Assert.Single(collector.InputEntityIds));
            collector.clear();
            Assert.Equal(0, collector.InputEntities.Count);
        }
    }
}
