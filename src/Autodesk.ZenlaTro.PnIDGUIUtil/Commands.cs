/*
 * Runs the annotation check on the active P&ID drawing and walks the user from the result to an
 * update. The check result goes through a task dialog and an optional review dialog, then
 * annotations are updated, revision clouds are drawn and a regeneration is queued. The last
 * non-empty result is also kept in the shared static list. The auto-check command reads and writes
 * the DWGCHECKERAUTOCHECKSWITCH environment value as "1" or "0", and the regroup commands run only
 * after a busy-state check passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.PnPUtilMgd;
using Autodesk.ZenlaTro.PnPCommonUiUtils;

namespace Autodesk.ZenlaTro.PnIDGUIUtil
{
    public class Commands
    {
        private const string PnIDGUIUtilCmdGroupName = "PnIDGUIUtil";
        /// <summary>
        /// Compared case-insensitively with the drawing's project part type, so drawings of any
        /// other part type end the check silently.
        /// </summary>
        private const string PnIdProjectPart = "PnID";

        /// <summary>
        /// Set only when a check finds issues, just before the task dialog. This code never clears
        /// it, so a later clean check leaves the previous list in place.
        /// </summary>
        public static List<PnIDObjects.AnnotationCheckInfo> AnnotationCheckInfos = null;

        #region Plant Drawing Checker

        /// <summary>
        /// Plant Drawing Cheker
        /// </summary>
        [CommandMethod("PLANTDWGCHECKER")]
        public static void PlantDwgChecker()
        {
            DocumentCollection docMan = Application.DocumentManager;
            if (docMan == null || docMan.Count <= 0)
                return;

            // get the current active document and database.
            Document activeDoc = docMan.MdiActiveDocument;
            if (null == activeDoc)
                return;

            Database database = activeDoc.Database;
            if (null == database)
                return;

            //Check if this is PnID project part drawing, if Not, just return
            if (string.Compare(PnPProjectUtils.GetProjectPartTypeFromDrawingFile(database), PnIdProjectPart, true) != 0)
            {
                return;
            }

            Editor ed = activeDoc.Editor;
            if (ed == null)
            {
                return;
            }

            //Check DWG file
            List<PnIDObjects.AnnotationCheckInfo> annotationCheckInfos = DrawingCheckerUtils.CheckAnnotations(database);
            //If just closing all the drawings in the project, we should exist without
            //prompting because run the Dialog box in this case will cause the AutoCAD crashing
            if (DrawingCheckerUtils.m_bCancel)
            {
                // Ends without a message or dialog, and without touching the shared list.
                return;
            }

            //No issue found
            if (annotationCheckInfos == null || annotationCheckInfos.Count <= 0)
            {
                ed.WriteMessage(Properties.Resources.IDS_DWG_CHECKER_NO_INCONSISTENCIES_ARE_FOUND + "\n");
                return;
            }
            // Published only when there is something to review.
            AnnotationCheckInfos = annotationCheckInfos;

            //Issues Found
            int iResult;
            // Any result other than the two compared below ends the command with no message.
            iResult = PnPUtilClass.acppDWGCheckerTaskDialog();

            // "Update Annotation" button was clicked
            // Open the dialog box for reviewing
            if (iResult == MoreFunctions.FormActionOpen)
            {
                DwgCheckerReview objfrm = new DwgCheckerReview(annotationCheckInfos);
                // The dialog is shown modal, so the update below waits until the user has
                // reviewed the list and clicked Update or closed the dialog.
                Application.ShowModalDialog(null, objfrm);

                // If the "Update" button on the Review dialog box is clicked
                // Update the drawing file
                if (DrawingCheckerUtils.UpdateAnnotations())
                {
                    //Draw revision clouds
                    DrawingCheckerUtils.DrawRevisionClouds(annotationCheckInfos);
                    // Regenerate the current drawing
                    activeDoc.SendStringToExecute("_.REGEN3\r", true, false, false);
                    // SendStringToExecute only queues the regeneration, so this message is written
                    // before the regeneration runs.
                    ed.WriteMessage(Properties.Resources.IDS_DWG_CHECKER_UPDATE + "\n");
                    return;
                }
            }
            else if (iResult == MoreFunctions.FormActionExit)
            {
                // "Review Later" button was clicked and the dialog box getting closed
                ed.WriteMessage(Properties.Resources.IDS_DWG_CHECKER_REVIEW_LATER + "\n");
            }
        }

        /// <summary>
        /// Sets whether the drawing checker runs automatically.
        /// The state is saved in an environment variable.
        /// </summary>
        [CommandMethod("PLANTDWGCHECKERAUTOCHECK", CommandFlags.NoUndoMarker)]
        public static void PlantDWGCheckerAutoCheck()
        {
            Document activeDoc = Application.DocumentManager.MdiActiveDocument;
            if (null == activeDoc)
                return;

            Editor ed = activeDoc.Editor;
            if (ed == null)
                return;

            PromptKeywordOptions pko = new PromptKeywordOptions(Properties.Resources.IDS_WHETHER_TO_RUN_DWGCHECKER_AUTOMATICALLY);
            // Each keyword has a global name, which is matched below, plus localized and display
            // text from resources. Because the match uses the global name, localized input still
            // selects the right branch.
            pko.Keywords.Add("oN",
                        Properties.Resources.IDS_RUN_DWGCHECKER_AUTOMATICALLY_KWD_ON, 
                        Properties.Resources.IDS_RUN_DWGCHECKER_AUTOMATICALLY_DISPLAY_ON);

            pko.Keywords.Add("Off",
                        Properties.Resources.IDS_RUN_DWGCHECKER_AUTOMATICALLY_KWD_OFF, 
                        Properties.Resources.IDS_RUN_DWGCHECKER_AUTOMATICALLY_DISPLAY_OFF);

            // acedGetEnv fills the builder, and an empty result means the value was never set.
            StringBuilder sDWGCHECKERAUTOCHECKSWITCH = new StringBuilder();
            CommonUIUtils.acedGetEnv("DWGCHECKERAUTOCHECKSWITCH", sDWGCHECKERAUTOCHECKSWITCH);
            if (string.IsNullOrEmpty(sDWGCHECKERAUTOCHECKSWITCH.ToString()))
            {
                // On first use "1" is written, so automatic checking starts out on and later runs
                // find a stored value.
                CommonUIUtils.acedSetEnv("DWGCHECKERAUTOCHECKSWITCH", "1");
                pko.Keywords.Default = "oN";
            }
            else
            {
                try
                {
                    // For example "1" gives oN as the default, while "0" or "-2" gives Off. A
                    // non-numeric value throws, and the empty catch leaves the prompt with no
                    // default.
                    if (Convert.ToInt16(sDWGCHECKERAUTOCHECKSWITCH.ToString()) > 0)
                        pko.Keywords.Default = "oN";
                    else
                        pko.Keywords.Default = "Off";
                }
                catch
                { }
            }
            PromptResult pr = ed.GetKeywords(pko);
            // Cancelling leaves the stored switch unchanged, and so does any status other than a
            // keyword.
            if (pr.Status == PromptStatus.Cancel)
                return;

            if (pr.Status == PromptStatus.Keyword)
            {
                string strKeyword = pr.StringResult;
                if (strKeyword == "oN")
                {
                    ed.WriteMessage(Properties.Resources.IDS_DWG_CHECKER_AUTO_ON + "\n");
                    CommonUIUtils.acedSetEnv("DWGCHECKERAUTOCHECKSWITCH", "1");
                }
                else if (strKeyword == "Off")
                {
                    ed.WriteMessage(Properties.Resources.IDS_DWG_CHECKER_AUTO_OFF + "\n");
                    CommonUIUtils.acedSetEnv("DWGCHECKERAUTOCHECKSWITCH", "0");
                }
            }
        }
        #endregion

        /// <summary>
        /// Both regroup entry points share the same busy check under the "SLREGROUP" name and
        /// differ only in which runner they call.
        /// </summary>
        [CommandMethod("SLREGROUP")]
        public static void SlineRegroup()
        {
            // Check Busy State
            if (!CommandChecking.CommandCheckWarning("SLREGROUP"))
                return;

            SlineRegroupCommand.runSlineRegroup("SLREGROUP");
        }

        /// <summary>
        /// Same gate as SlineRegroup, but it hands off to the CLI runner.
        /// </summary>
        [CommandMethod("-SLREGROUP")]
        public static void SlineRegroupCLI()
        {
            // Check Busy State
            if (!CommandChecking.CommandCheckWarning("SLREGROUP"))
                return;

            SlineRegroupCommand.runSlineRegroupCLI("SLREGROUP");
        }
    }
}
