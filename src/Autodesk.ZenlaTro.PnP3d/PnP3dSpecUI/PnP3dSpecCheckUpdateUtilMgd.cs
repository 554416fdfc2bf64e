/*
 * Static helpers for the spec check and update flow. They read the drawing's current spec, test
 * whether AutoCAD has input pending, find the Piping DataLinksManager of the current project and
 * decide whether a drawing belongs to that project. DrawingCanAccept3dParts depends on
 * Get3dLinksManager, which in turn needs a current project. UpdateCheckResults groups
 * PnP3dSpecCheckValueItem objects in a dictionary keyed by PnP3dSpecCheckKey, so every item with
 * the same family id, spec name and description ends up in one PnP3dSpecCheckValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Internal.PropertyInspector;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnP3dObjectsUtil;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    /// <summary>
    /// Utility routines for the 3d spec check and update.
    /// </summary>
    public sealed class PnP3dSpecCheckUpdateUtilMgd
    {
        /// <summary>
        /// Get the current spec that is set for the current drawing
        /// 
        /// </summary>
        public static unsafe string CurrentSpec
        {
            get
            {
                // Copies the native null-terminated string into a new managed string on every
                // read.
                return new string(Module1.AcPp3dGetCurrentSpec());
            }
        }

        /// <summary>
        /// This is to check to see if the AutoCAD application
        /// busy, i.e., cannot accept your command now.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsAcadBusy()
        {
            bool isPending = true;
            // Returns true exactly when acedIsInputPending reports pending input.
            return (Module1.acedIsInputPending() == isPending) ? true : false;
        }

        /// <summary>
        ///  Determines whether or not the parts can be inserted in the given drawing.
        /// 
        /// </summary>
        /// <param name="dwg">The drawing to test</param>
        /// <returns>
        /// Returns true if the parts can be inserted in the given drawing.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DrawingCanAccept3dParts(Database dwg)
        {
            try
            {
                // Every failure path gives false, whether it is a null drawing, no links manager,
                // or an exception thrown during the lookup, so callers never see an exception from
                // this check.
                if (null == dwg)
                    return false;


                DataLinksManager dlMgr = Get3dLinksManager();
                if (null == dlMgr)
                    return false;

                // A drawing id of -1 is taken to mean the drawing is not part of the project; any
                // other id, including 0, returns true.
                return (-1 == dlMgr.GetDrawingId(dwg)) ? false : true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the 3D data links manager.
        /// </summary>
        /// <returns>
        /// If successful, the DataLinksManager object corresponding to the current project. Otherwise, null.
        /// </returns>
        public static DataLinksManager Get3dLinksManager()
        {
            // Get the current part and DataLinksManager.
            PlantProject app = PlantApplication.CurrentProject;
            if (null == app)
                return null;   // there is no current project

            ProjectPartCollection projectParts = app.ProjectParts;
            // Only the project part named "Piping" is consulted; any other project parts are never
            // looked at.
            DataLinksManager dlMgr = projectParts["Piping"].DataLinksManager;

            if (null == dlMgr)      // no current part
                return null;     // there is no current part

            return dlMgr;
        }

        unsafe internal static ObjectId AcDbObjectIdToObjectId(AcDbObjectId* objId)
        {
            // Reads the first 8 bytes of the native id as a 64-bit value and wraps them as the
            // ObjectId's pointer, so objId must point to a valid native id.
            return new ObjectId(new System.IntPtr(*(long*)objId));
        }

        internal unsafe static void UpdateCheckResults(ref System.Collections.Generic.Dictionary<PnP3dSpecCheckKey, PnP3dSpecCheckValue> checkResults, string partFamilyId,
                                             string specName, string specDescription, LongDescType descType, PnP3dSpecCheckValueItem newValueItem,
                                             [MarshalAs(UnmanagedType.U1)] bool isUpdatePartsEnabled)
        {
            PnP3dSpecCheckValue checkValue = null;
            // Bad input is ignored silently. A null specDescription is still allowed, because the
            // key maps it to empty.
            if ((checkResults == null) || (partFamilyId == null) || (specName == null))
            {
                return;
            }

            PnP3dSpecCheckKey specCheckKey = new PnP3dSpecCheckKey(partFamilyId, specName, specDescription);

            checkValue = null;

            // An existing value for an equal key is taken out and reused, so its earlier items are
            // kept and the new item is appended; for example, two items for family F1, spec CS150
            // and one description end up in a single value whose Items count is 2.
            if (checkResults.ContainsKey(specCheckKey))
            {
                checkResults.TryGetValue(specCheckKey, out checkValue);

                checkResults.Remove(specCheckKey);
            }

            if (checkValue == null)
            {
                // descType and isUpdatePartsEnabled take effect only here, for the first item of a
                // key; later calls with other flags leave the existing value unchanged.
                checkValue = new PnP3dSpecCheckValue(isUpdatePartsEnabled, descType);
            }

            checkValue.Items.Add(newValueItem); // newValueItem = pointer to the spec part and new values
            // The old entry was removed above, so Add cannot hit a duplicate key, and the
            // dictionary now stores this fresh key instance.
            checkResults.Add(specCheckKey, checkValue);
        }
    }

}
