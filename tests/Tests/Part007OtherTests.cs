using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PnP3dPipeSlopeMgd;
using Autodesk.ZenlaTro.PnP3dPipeSupportsUtil;
using Xunit;

namespace Tests
{
    public class Part007OtherTests
    {
        [Fact]
        public void ErrorDialogShowsOneRowPerErrorAndCloses()
        {
            using (var dlg = new AcPp3dErrorDlg())
            using (var icon = new Bitmap(16, 16))
            {
                dlg.SetWindowTitle("Check");
                dlg.SetText("Two errors:");
                dlg.SetIcon(icon);
                dlg.SetGridColumnName("Message");
                dlg.SetButtonText("Done");
                dlg.AddErrorMessage("first");
                dlg.AddErrorMessage("second");
                string seen = null;
                dlg.Shown += (s, e) =>
                {
                    Control panel = dlg.Controls["panel1"];
                    var grid = (DataGridView)panel.Controls["GridView"];
                    var close = (Button)panel.Controls["BtnClose"];
                    seen = string.Join("|", dlg.Text, panel.Controls["LabelText"].Text, ((PictureBox)panel.Controls["IconPicBox"]).Image == icon,
                        grid.Columns[0].HeaderText, close.Text, grid.Rows.Count, grid.Rows[1].Cells[0].Value);
                    close.PerformClick();
                };
                Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
                Assert.Equal("Check|Two errors:|True|Message|Done|2|second", seen);
            }
        }

        [Fact]
        public void BlockCatalogueAddsUpdatesAndRoundTripsThroughXml()
        {
            var blocks = new BlockInfoCollection();
            Assert.True(blocks.AddBlockInfo(new BlockInfo { name = "V1", portCnt = 2, imageName = "a.png" }));
            Assert.True(blocks.AddBlockInfo(new BlockInfo { name = "V2", portCnt = 1, imageName = "b.png" }));
            Assert.True(blocks.AddBlockInfo(new BlockInfo { name = "V1", portCnt = 3, imageName = "a.png" }));
            Assert.False(blocks.AddBlockInfo(new BlockInfo { name = "V1", portCnt = 3, imageName = "a.png" }));
            Assert.Equal(3, blocks["v1"].portCnt);
            Assert.Null(blocks[2]);

            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            blocks.ToXml(path);
            BlockInfoCollection loaded = BlockInfoCollection.FromXml(path);
            File.Delete(path);
            Assert.Equal(2, loaded.Count);
            Assert.Equal("V2 1 b.png", loaded[1].name + " " + loaded[1].portCnt + " " + loaded[1].imageName);
            Assert.Null(BlockInfoCollection.FromXml(path));
        }

        [Fact]
        public void SlopeMovesTheRunAndFailsOnAVerticalAngle()
        {
            var run = new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) };
            using (var helper = new PnP3dPipeSlopeHelperMgd(AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper.Create(run), true))
            {
                Assert.True(helper.doSlope(Math.Atan(0.01), PnP3dPipeSlopeHelperMgd.SlopeMode.kFromEnd, 5.0));
                Assert.Equal(new[] { 4.8, 4.9, 5.0 }, Array.ConvertAll(run, p => Math.Round(p.Z, 9)));
                Assert.False(helper.doSlope(Math.PI / 2, PnP3dPipeSlopeHelperMgd.SlopeMode.kFromStart, 5.0));
            }
        }

        [Fact]
        public void SupportTypeTablesAreBuiltOncePerKind()
        {
            DataSet elbow = PipeSupportType.GetDataSet(true);
            Assert.Same(elbow, PipeSupportType.GetDataSet(true));
            Assert.Equal("DummyLeg", elbow.Tables[0].Rows[0]["Name"]);
            Assert.Equal("Support", PipeSupportType.GetDataSet(false).Tables[0].Rows[0]["Name"]);
        }
    }
}
