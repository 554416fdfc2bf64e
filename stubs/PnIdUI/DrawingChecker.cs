// Stand-in for the plant application's P&ID drawing checker (annotations checked against the
// project data, their update and revision clouds), its review dialog and the S-line regroup
// command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnIDObjects;
using Autodesk.ZenlaTro.ProjectManager;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.ZenlaTro.PnPUtilMgd
{
    public static class PnPProjectUtils
    {
        /// <summary>The name of the open project's part that has the drawing, or "".</summary>
        public static string GetProjectPartTypeFromDrawingFile(Database database)
        {
            PlantProject project = PlantApplication.CurrentProject;
            if (project != null)
            {
                foreach (Project part in project.ProjectParts)
                {
                    if (part.DataLinksManager.GetDrawingId(database) != -1)
                        return project.ProjectPartName(part);
                }
            }
            return "";
        }
    }

    public static class DrawingCheckerUtils
    {
        /// <summary>Set by the host while it closes the project's drawings: a check then ends without a result.</summary>
        public static bool m_bCancel;

        private static List<AnnotationCheckInfo> s_found = new List<AnnotationCheckInfo>();

        /// <summary>Set by the review dialog's Update button for the last check.</summary>
        internal static bool s_updateClicked;

        /// <summary>
        /// The drawing's annotations whose text differs from the annotated object's property in the
        /// P&amp;ID part's data (its data-cache row); one of a property that the object's class lacks
        /// is left out. They are kept for UpdateAnnotations.
        /// </summary>
        public static List<AnnotationCheckInfo> CheckAnnotations(Database database)
        {
            s_found = new List<AnnotationCheckInfo>();
            s_updateClicked = false;
            PnPDatabase data = DataLinksManager.GetManager("PnId")?.GetPnPDatabase();
            if (data == null)
                return s_found;
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    if (!(tr.GetObject(id, OpenMode.ForRead) is PnIdAnnotation annotation) || annotation.AnnotatedId.IsNull)
                        continue;
                    PnPRow row = tr.GetObject(annotation.AnnotatedId, OpenMode.ForRead) is IPnIdEntity annotated ? data.GetRow(annotated.CacheId) : null;
                    if (row == null)
                        continue;
                    object property;
                    try
                    {
                        property = row[annotation.PropertyName];
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    string value = Convert.ToString(property, CultureInfo.InvariantCulture) ?? "";
                    if (value != annotation.TextString)
                        s_found.Add(new AnnotationCheckInfo { AnnotationId = id, AnnotatedId = annotation.AnnotatedId, DrawingValue = annotation.TextString, ProjectValue = value });
                }
                tr.Commit();
            }
            return new List<AnnotationCheckInfo>(s_found);
        }

        /// <summary>
        /// Once Update was clicked in the review, gives the annotations of the last check their
        /// project values; true when it changed any.
        /// </summary>
        public static bool UpdateAnnotations()
        {
            if (!s_updateClicked)
                return false;
            bool updated = false;
            foreach (AnnotationCheckInfo info in s_found)
            {
                using (Transaction tr = info.AnnotationId.Database.TransactionManager.StartTransaction())
                {
                    PnIdAnnotation annotation = (PnIdAnnotation)tr.GetObject(info.AnnotationId, OpenMode.ForWrite);
                    updated |= annotation.TextString != info.ProjectValue;
                    annotation.TextString = info.ProjectValue;
                    tr.Commit();
                }
            }
            s_found = new List<AnnotationCheckInfo>();
            s_updateClicked = false;
            return updated;
        }

        /// <summary>Puts a closed cloud of arcs around each listed annotation, in its drawing's model space.</summary>
        public static void DrawRevisionClouds(List<AnnotationCheckInfo> infos)
        {
            foreach (AnnotationCheckInfo info in infos)
            {
                Database database = info.AnnotationId.Database;
                using (Transaction tr = database.TransactionManager.StartTransaction())
                {
                    PnIdAnnotation annotation = (PnIdAnnotation)tr.GetObject(info.AnnotationId, OpenMode.ForRead);
                    double h = annotation.Height, x = annotation.Position.X, y = annotation.Position.Y;
                    double right = x + h * (annotation.TextString.Length + 1);
                    Polyline cloud = new Polyline();
                    cloud.AddVertexAt(0, new Point2d(x - h, y - h), -0.5, 0, 0);
                    cloud.AddVertexAt(1, new Point2d(right, y - h), -0.5, 0, 0);
                    cloud.AddVertexAt(2, new Point2d(right, y + 2 * h), -0.5, 0, 0);
                    cloud.AddVertexAt(3, new Point2d(x - h, y + 2 * h), -0.5, 0, 0);
                    cloud.Closed = true;
                    BlockTable blocks = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);
                    ((BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(cloud);
                    tr.Commit();
                }
            }
        }
    }

    /// <summary>
    /// The review list: one line per annotation, its drawing text and the project's, and the Update
    /// button. The user answers once the message loop waits for input (that of a modal dialog, or
    /// the host's after the command): the answer is read like a prompt, Update or empty to close it.
    /// </summary>
    public class DwgCheckerReview : Form
    {
        private readonly ListBox m_list = new ListBox { Dock = DockStyle.Fill };

        public DwgCheckerReview(List<AnnotationCheckInfo> infos)
        {
            Text = "Drawing checker";
            foreach (AnnotationCheckInfo info in infos)
                m_list.Items.Add(info.DrawingValue + " -> " + info.ProjectValue);
            Button update = new Button { Text = "Update", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            update.Click += (s, e) => DrawingCheckerUtils.s_updateClicked = true;
            Controls.Add(m_list);
            Controls.Add(update);
            AcceptButton = update;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            System.Windows.Forms.Application.Idle += Answer;
        }

        private void Answer(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Idle -= Answer;
            PromptKeywordOptions options = new PromptKeywordOptions("\n" + string.Join("\n", m_list.Items.Cast<string>()) + "\nReview");
            options.Keywords.Add("Update", "Update", "Update");
            options.AllowNone = true;
            if (Application.DocumentManager.MdiActiveDocument.Editor.GetKeywords(options).Status == PromptStatus.Keyword)
                ((Button)AcceptButton).PerformClick();
            else
                Close();
        }

        protected override void Dispose(bool disposing)
        {
            System.Windows.Forms.Application.Idle -= Answer;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The regroup puts the active drawing's P&amp;ID line segments that touch end to end into one
    /// line group each: the group of their first segment that has one, else one segment's data-cache id.
    /// </summary>
    public static class SlineRegroupCommand
    {
        public static void runSlineRegroup(string commandName)
        {
            Regroup(commandName);
        }

        /// <summary>The command-line form, without the host's dialog.</summary>
        public static void runSlineRegroupCLI(string commandName)
        {
            Regroup("-" + commandName);
        }

        private static void Regroup(string commandName)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Database database = document.Database;
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);
                List<PnIdLineSegment> lines = new List<PnIdLineSegment>();
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is PnIdLineSegment line && line.NumberOfVertices > 0)
                    {
                        line.UpgradeOpen();
                        lines.Add(line);
                    }
                }
                int[] group = new int[lines.Count];
                for (int i = 0; i < lines.Count; i++)
                    group[i] = i;
                for (int i = 0; i < lines.Count; i++)
                    for (int j = 0; j < i; j++)
                        if (Touch(lines[i], lines[j]))
                            group[Root(group, i)] = Root(group, j);
                Dictionary<int, int> groupIds = new Dictionary<int, int>();
                for (int i = 0; i < lines.Count; i++)
                    if (lines[i].GroupId >= 0 && !groupIds.ContainsKey(Root(group, i)))
                        groupIds[Root(group, i)] = lines[i].GroupId;
                HashSet<int> groups = new HashSet<int>();
                for (int i = 0; i < lines.Count; i++)
                {
                    int root = Root(group, i);
                    lines[i].GroupId = groupIds.TryGetValue(root, out int groupId) ? groupId : lines[root].CacheId;
                    groups.Add(root);
                }
                tr.Commit();
                document.Editor.WriteMessage("\n" + commandName + ": " + lines.Count + " line segments in " + groups.Count + " line groups.\n");
            }
        }

        private static bool Touch(PnIdLineSegment a, PnIdLineSegment b)
        {
            Point3d[] ends = { b.GetVertexAt(0), b.GetVertexAt(b.NumberOfVertices - 1) };
            return Array.Exists(ends, p => p.IsEqualTo(a.GetVertexAt(0)) || p.IsEqualTo(a.GetVertexAt(a.NumberOfVertices - 1)));
        }

        private static int Root(int[] group, int i)
        {
            while (group[i] != i)
                i = group[i];
            return i;
        }
    }
}
