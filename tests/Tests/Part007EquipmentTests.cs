using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dEquipment;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnP3dPipeRouting;
using Xunit;

namespace Tests
{
    public class Part007EquipmentTests
    {
        [Fact]
        public void NozzleDragEndsOkModelessOrCancel()
        {
            TextReader input = Console.In;
            Console.SetIn(new StringReader("25\n'PROPERTIES\n\n^C\n"));
            try
            {
                using (var jig = new NozzleJig(ObjectId.Null))
                {
                    Assert.Equal(PromptStatus.OK, jig.Jig(1, "LIN"));
                    Assert.Equal(PromptStatus.Modeless, jig.Jig(1, "LIN"));
                    Assert.Equal(PromptStatus.OK, jig.Jig(1, "LIN"));
                    Assert.Equal(PromptStatus.Cancel, jig.Jig(1, "LIN"));
                }
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        [Fact]
        public void PipeOptionsGoToTheNativePipe()
        {
            var native = new NativePipe { MinLength = 2, MaxLength = 6000 };
            native.Points.AddRange(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0) });
            using (var size = new PartSizeProperties())
            using (var pipe = new PipeWrapper(Module1.NewNative(native), true))
            {
                pipe.PartSizeProperties = size;
                pipe.Asymmetric = pipe.KeepExactLength = pipe.UseStartLength = true;
                pipe.StartLength = 10;
                pipe.EndLength = 20;
                Assert.Equal("True True True False 10 20 2 6000", string.Join(" ", pipe.Asymmetric, pipe.KeepExactLength,
                    native.UseStartLength, native.UseEndLength, native.StartLength, native.EndLength, pipe.MinLength, pipe.MaxLength));
                Assert.Same(size, native.PartSizeProperties);
                pipe.Reverse();
                Assert.Equal(new Point3d(5, 0, 0), native.Points[0]);
                pipe.ClearPoints();
                Assert.Empty(native.Points);
            }
        }

        [Fact]
        public void BendAppendsANewElbowOfItsShapeToTheLineGroup()
        {
            using (var db = new Database(true, true))
            {
                HostApplicationServices.WorkingDatabase = db;
                try
                {
                    var bend = new BentPipe(Module1.NewNative(new NativeElbow()), true);
                    Assert.False(bend.CopyParamsFrom(new ParametricPart(IntPtr.Zero, false)));
                    Assert.True(bend.CopyParamsFrom(new ParametricPart(Module1.NewNative(new NativeElbow { ND = 4, PartSize = "4in bend", Angle = 90 }), true)));
                    bend.Radius = 150;
                    bend.L1 = 50;
                    bend.L2 = 60;
                    bend.CheckMaxAngle = true;
                    Assert.Equal("150 50 60 4 4in bend 90 True", string.Join(" ", bend.Radius, bend.L1, bend.L2, bend.ND, bend.PartSizeLongDesc, bend.Angle, bend.CheckMaxAngle));
                    Assert.Throws<UnableToAppendException>(() => bend.Append(7));

                    var size = new PartSizeProperties { Name = "Bend" };
                    bend.PartSizeProperties = size;
                    ObjectId id = bend.Append(7);
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var elbow = (ElbowWrapper)tr.GetObject(id, OpenMode.ForRead);
                        var native = (NativeElbow)GCHandle.FromIntPtr(elbow.UnmanagedObject).Target;
                        Assert.Equal(typeof(ElbowWrapper), elbow.GetType());
                        Assert.Equal("7 150 Bend", elbow.LineGroupId + " " + native.Radius + " " + native.PartSizeProperties.Name);
                        Assert.Same(size, elbow.PartSizeProperties);
                    }
                }
                finally
                {
                    HostApplicationServices.WorkingDatabase = null;
                }
            }
        }

        [Fact]
        public unsafe void BendSizesAreSavedReloadedAndRefused()
        {
            ContentPack pack = PnP3dContentConfig.GetInstance().CPackCommon;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string old = pack.Path;
            pack.Path = folder;
            try
            {
                BentPipe.ClearSizeParamCache();
                var config = new PipeBendConfig(true);
                config.SetValues(4, new PipeBendConfig.BendValues(150, 50, 50));
                config.Save();
                config.SetValues(6, new PipeBendConfig.BendValues(225, 75, 75));
                Assert.Throws<Exception>(() => config.SetValues(8, new PipeBendConfig.BendValues(0, 75, 75)));
                BentPipe.ClearSizeParamCache();
                new PipeBendConfig(false);
                var bends = (NativeBendConfig)GCHandle.FromIntPtr((IntPtr)Module1.acppberConfigMgdCreateImp()).Target;
                Assert.Equal("4:150", string.Join(",", System.Linq.Enumerable.Select(bends.Values, v => v.Key + ":" + v.Value[0])));

                pack.Path = null;
                Assert.Throws<Exception>(() => new PipeBendConfig(true));
            }
            finally
            {
                pack.Path = old;
                BentPipe.ClearSizeParamCache();
                Directory.Delete(folder, true);
            }
        }
    }
}
