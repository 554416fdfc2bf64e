/*
 * Ties modeless WPF dialogs to AutoCAD documents through a static map from each document to a
 * MapItem that holds the dialog, a queue of interrupt events and follow state. Interrupts are
 * queued for each document and taken off by GetNextEvent, which uses the active document when none
 * is given. When a document is about to be destroyed, when its editor goes quiescent, or when a
 * dialog closes, the entry is dissociated and the dialog closed; a closing dialog also hands focus
 * back to the drawing view. DialogMoved compares the dialog's bounds in device pixels with a GDI
 * point to decide whether following stops or resumes.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.Windows
{
    internal partial class MapItem
    {
        /// <summary>
        /// Pending events, taken off in arrival order; an event whose reason is already pending is
        /// not queued again.
        /// </summary>
        protected Queue<ModelessEventBase> m_events;

        public Window Dialog;

        /// <summary>
        /// Set to true when following resumes in DialogMoved, and cleared when a moved dialog is
        /// neither following nor resuming.
        /// </summary>
        public bool NeedUpdate;

        public bool Follow;

        /// <summary>
        /// Allows a dialog that is not following to resume following when the point falls inside
        /// its bounds.
        /// </summary>
        public bool Tracking;

        public Point3d TrackPos;

        public Vector3d TrackVec;

        /// <summary>
        /// Follow and Tracking both start from bFollow, so a dialog associated without following
        /// starts with tracking off as well.
        /// </summary>
        public MapItem(Window dlg, Point3d pos, Vector3d vec, bool bFollow)
        {
            this.Dialog = dlg;
            this.m_events = new Queue<ModelessEventBase>();
            this.TrackPos = pos;
            this.TrackVec = vec;
            this.NeedUpdate = false;
            this.Follow = bFollow;
            this.Tracking = bFollow;
        }

        public void QueueEvent(ModelessEventBase e)
        {
            // Contains uses the overridden Equals, so queuing two events with reason 3 leaves only
            // one entry.
            if (!this.m_events.Contains(e))
            {
                this.m_events.Enqueue(e);
            }
            GC.KeepAlive(this);
        }

        public ModelessEventBase GetNextEvent()
        {
            // An empty queue gives null rather than throwing.
            if (this.m_events.Count > 0)
            {
                ModelessEventBase result = this.m_events.Dequeue();
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return null;
        }

        public void ClearEvents()
        {
            this.m_events.Clear();
            GC.KeepAlive(this);
        }

        public void UpdateDialogLocation()
        {
            // ActualWidth and ActualHeight are the rendered size in device-independent units and
            // are zero before the first layout.
            this.UpdateDialogLocation(new Size(this.Dialog.ActualWidth, this.Dialog.ActualHeight));
            GC.KeepAlive(this);
        }

        public void DialogMoved()
        {
            System.Drawing.Point point = default(System.Drawing.Point);
            System.Drawing.Point vecPoint = default(System.Drawing.Point);
            // When GetGDI fails, nothing changes and the flags keep their values.
            if (this.GetGDI(out point, out vecPoint))
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(this.Dialog);
                if (presentationSource != null)
                {
                    Rect screenWorkingAreaFromPoint = MapItem.GetScreenWorkingAreaFromPoint(point);
                    // TransformToDevice scales device-independent units to device pixels so the
                    // bounds can be compared with the pixel point and working area; at 150%
                    // scaling, a width of 200 becomes 300.
                    Matrix toDevice = presentationSource.CompositionTarget.TransformToDevice;
                    System.Windows.Vector deviceSize = toDevice.Transform(new System.Windows.Vector(this.Dialog.ActualWidth, this.Dialog.ActualHeight));
                    System.Windows.Point deviceTopLeft = toDevice.Transform(new System.Windows.Point(this.Dialog.Left, this.Dialog.Top));
                    Rect rect = new Rect(deviceTopLeft, deviceSize);
                    // Nothing changes when the working area is empty or the dialog's top-left lies
                    // outside it.
                    if (!screenWorkingAreaFromPoint.IsEmpty)
                    {
                        if (screenWorkingAreaFromPoint.Contains(rect.TopLeft))
                        {
                            if (this.Follow)
                            {
                                double x = point.X;
                                // Following stops once the horizontal gap between the dialog's
                                // near edge and the point is more than 192 pixels: with the right
                                // edge at 500 and the point at x 700, the gap is 200 and following
                                // stops, but at x 690 the gap is 190 and following goes on.
                                bool farRight = rect.Right < x && x - rect.Right > 192.0;
                                bool farLeft = rect.X > x && rect.X - x > 192.0;
                                if (farRight || farLeft)
                                {
                                    this.Follow = false;
                                    // The beak is hidden once following stops, but only when the
                                    // content is a BeakyBorder.
                                    if (this.Dialog.Content is BeakyBorder beakyBorder)
                                    {
                                        beakyBorder.Beak = BeakPlacement.None;
                                    }
                                }
                            }
                            else
                            {
                                // A dialog that is not following resumes only if tracking is on
                                // and the point lies inside its device bounds, and NeedUpdate is
                                // raised with it.
                                if (this.Tracking)
                                {
                                    if (rect.Contains(point.X, point.Y))
                                    {
                                        this.Follow = true;
                                        this.NeedUpdate = true;
                                        return;
                                    }
                                }
                                // In every other case both flags are cleared.
                                this.Follow = false;
                                this.NeedUpdate = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the working area, which leaves out the taskbar, of the screen holding the point,
        /// in screen pixels, or Rect.Empty when no screen is returned.
        /// </summary>
        protected static Rect GetScreenWorkingAreaFromPoint(System.Drawing.Point loc)
        {
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(loc);
            if (screen != null)
            {
                double left = (double)screen.WorkingArea.Left;
                double top = (double)screen.WorkingArea.Top;
                double width = (double)screen.WorkingArea.Width;
                double height = (double)screen.WorkingArea.Height;
                return new Rect(left, top, width, height);
            }
            return Rect.Empty;
        }
    }

    public partial class ModelessDialogManager
    {
        /// <summary>
        /// Every reader here checks the map for null first and does nothing when it is null.
        /// </summary>
        private static Dictionary<Document, MapItem> m_docWinMap;

        /// <summary>
        /// Associates with following and tracking turned on.
        /// </summary>
        public static void Associate(Window dlg, Document doc, Point3d pos, Vector3d vec)
        {
            ModelessDialogManager.Associate(dlg, doc, pos, vec, true);
        }

        /// <summary>
        /// Associates with a zero position and vector and with following and tracking turned off.
        /// </summary>
        public static void Associate(Window dlg, Document doc)
        {
            ModelessDialogManager.Associate(dlg, doc, Point3d.Origin, new Vector3d(0.0, 0.0, 0.0), false);
        }

        public static void SetNewTrackingLocation(Window dlg, Point3d pos, Vector3d vec)
        {
            ModelessDialogManager.SetNewTrackingLocation(dlg, pos, vec, false);
        }

        /// <summary>
        /// Only closes the mapped dialog; this method does not remove the map entry, and a document
        /// with no entry is ignored.
        /// </summary>
        public static void Dissociate(Document doc)
        {
            if (ModelessDialogManager.m_docWinMap != null)
            {
                MapItem mapItem = null;
                if (ModelessDialogManager.m_docWinMap.TryGetValue(doc, out mapItem))
                {
                    mapItem.Dialog.Close();
                }
            }
        }

        public static void SendModelessInterrupt(int reason, bool switchFocus)
        {
            // The overloads that take no switchFocus pass true.
            ModelessDialogManager.SendModelessInterrupt(new ModelessEventBase(reason), switchFocus);
        }

        public static void SendModelessInterrupt(int reason)
        {
            ModelessDialogManager.SendModelessInterrupt(new ModelessEventBase(reason), true);
        }

        public static void SendModelessInterrupt(ModelessEventBase e)
        {
            ModelessDialogManager.SendModelessInterrupt(e, true);
        }

        /// <summary>
        /// Returns null when the map is null, when no document is given or active, when the
        /// document has no dialog, or when its queue is empty.
        /// </summary>
        public static ModelessEventBase GetNextEvent(Document doc)
        {
            if (ModelessDialogManager.m_docWinMap != null)
            {
                if (doc == null)
                {
                    doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                }
                if (doc != null)
                {
                    MapItem mapItem = null;
                    if (ModelessDialogManager.m_docWinMap.TryGetValue(doc, out mapItem))
                    {
                        return mapItem.GetNextEvent();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Closes a document's dialog before the document is destroyed, so the dialog does not
        /// outlive it.
        /// </summary>
        protected static void OnDocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            ModelessDialogManager.Dissociate(e.Document);
        }

        /// <summary>
        /// Only an Editor sender is handled, and its document's dialog is closed; other senders are
        /// ignored.
        /// </summary>
        protected static void OnEnteringQuiescentState(object sender, EventArgs e)
        {
            if (sender is Editor editor)
            {
                ModelessDialogManager.Dissociate(editor.Document);
            }
        }

        /// <summary>
        /// Dissociates the closing window, then gives focus back to the drawing view when there is
        /// one; a null view pointer skips the focus change.
        /// </summary>
        protected unsafe static void OnClosing(object sender, CancelEventArgs e)
        {
            if (sender is Window window)
            {
                ModelessDialogManager.Dissociate(window);
                CView* view = Module1.acedGetAcadDwgView();
                if (view != null)
                {
                    Module1.SetFocusToAcad((CWnd*)view);
                }
            }
        }
    }
}
