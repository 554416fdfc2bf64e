/*
 * The other halves of MapItem and ModelessDialogManager. A dialog is placed by the screen pixel of
 * its tracked point in the drawing view: beside the point on the side the tracked vector points to
 * on screen (the other side when it does not fit the working area), with the beak toward the point.
 * Associating creates the map, follows the document's destruction, its editor's quiescent state and
 * the dialog's closing and moves; dissociating a dialog removes its entry and those handlers.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.Windows
{
    internal partial class MapItem
    {
        public void UpdateDialogLocation(Size size)
        {
            System.Drawing.Point point;
            System.Drawing.Point vecPoint;
            if (!this.GetGDI(out point, out vecPoint))
            {
                return;
            }
            PresentationSource presentationSource = PresentationSource.FromVisual(this.Dialog);
            Matrix fromDevice = presentationSource != null ? presentationSource.CompositionTarget.TransformFromDevice : Matrix.Identity;
            System.Windows.Point pos = fromDevice.Transform(new System.Windows.Point(point.X, point.Y));
            Rect area = MapItem.GetScreenWorkingAreaFromPoint(point);
            if (!area.IsEmpty)
            {
                area.Transform(fromDevice);
            }
            bool left = vecPoint.X < point.X;
            if (!area.IsEmpty && (left ? pos.X - size.Width < area.Left : pos.X + size.Width > area.Right))
            {
                left = !left;
            }
            this.Dialog.Left = left ? pos.X - size.Width : pos.X;
            double top = pos.Y - size.Height / 2.0;
            if (!area.IsEmpty)
            {
                top = Math.Max(area.Top, Math.Min(top, area.Bottom - size.Height));
            }
            this.Dialog.Top = top;
            if (this.Dialog.Content is BeakyBorder beakyBorder)
            {
                beakyBorder.Beak = left ? BeakPlacement.Right : BeakPlacement.Left;
            }
        }

        /// <summary>
        /// Gives the screen pixels of TrackPos and of TrackPos + TrackVec in the drawing view, or
        /// false when there is no drawing view.
        /// </summary>
        public unsafe bool GetGDI(out System.Drawing.Point point, out System.Drawing.Point vecPoint)
        {
            point = default(System.Drawing.Point);
            vecPoint = default(System.Drawing.Point);
            CView* view = Module1.acedGetAcadDwgView();
            if (view == null)
            {
                return false;
            }
            point = Module1.AcPp3dWorldToScreen(view, this.TrackPos);
            vecPoint = Module1.AcPp3dWorldToScreen(view, this.TrackPos + this.TrackVec);
            return true;
        }
    }

    public partial class ModelessDialogManager
    {
        public static void Associate(Window dlg, Document doc, Point3d pos, Vector3d vec, bool bFollow)
        {
            if (ModelessDialogManager.m_docWinMap == null)
            {
                ModelessDialogManager.m_docWinMap = new Dictionary<Document, MapItem>();
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += ModelessDialogManager.OnDocumentToBeDestroyed;
            }
            MapItem mapItem = new MapItem(dlg, pos, vec, bFollow);
            ModelessDialogManager.m_docWinMap[doc] = mapItem;
            doc.Editor.EnteringQuiescentState -= ModelessDialogManager.OnEnteringQuiescentState;
            doc.Editor.EnteringQuiescentState += ModelessDialogManager.OnEnteringQuiescentState;
            dlg.Closing -= ModelessDialogManager.OnClosing;
            dlg.Closing += ModelessDialogManager.OnClosing;
            dlg.LocationChanged -= ModelessDialogManager.OnLocationChanged;
            dlg.LocationChanged += ModelessDialogManager.OnLocationChanged;
            if (bFollow)
            {
                mapItem.UpdateDialogLocation();
            }
        }

        /// <summary>
        /// Moves the tracked point; the dialog is placed by it when it follows, or always with bUpdate.
        /// </summary>
        public static void SetNewTrackingLocation(Window dlg, Point3d pos, Vector3d vec, bool bUpdate)
        {
            MapItem mapItem = ModelessDialogManager.Find(dlg);
            if (mapItem != null)
            {
                mapItem.TrackPos = pos;
                mapItem.TrackVec = vec;
                if (mapItem.Follow || bUpdate)
                {
                    mapItem.UpdateDialogLocation();
                }
            }
        }

        public static void Dissociate(Window dlg)
        {
            dlg.Closing -= ModelessDialogManager.OnClosing;
            dlg.LocationChanged -= ModelessDialogManager.OnLocationChanged;
            if (ModelessDialogManager.m_docWinMap != null)
            {
                foreach (Document doc in ModelessDialogManager.m_docWinMap.Where(p => p.Value.Dialog == dlg).Select(p => p.Key).ToList())
                {
                    ModelessDialogManager.m_docWinMap.Remove(doc);
                    doc.Editor.EnteringQuiescentState -= ModelessDialogManager.OnEnteringQuiescentState;
                }
            }
        }

        /// <summary>
        /// Queues the event for the active document's dialog and, with switchFocus, hands the focus
        /// to the drawing view so that the document's command takes the event.
        /// </summary>
        public unsafe static void SendModelessInterrupt(ModelessEventBase e, bool switchFocus)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            MapItem mapItem = null;
            if (ModelessDialogManager.m_docWinMap != null && doc != null && ModelessDialogManager.m_docWinMap.TryGetValue(doc, out mapItem))
            {
                mapItem.QueueEvent(e);
                if (switchFocus)
                {
                    CView* view = Module1.acedGetAcadDwgView();
                    if (view != null)
                    {
                        Module1.SetFocusToAcad((CWnd*)view);
                    }
                }
            }
        }

        private static MapItem Find(Window dlg)
        {
            return ModelessDialogManager.m_docWinMap?.Values.FirstOrDefault(item => item.Dialog == dlg);
        }

        private static void OnLocationChanged(object sender, EventArgs e)
        {
            ModelessDialogManager.Find(sender as Window)?.DialogMoved();
        }
    }
}
