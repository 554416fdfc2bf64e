/*
 * Hands the progress and the results of iso jobs to the host's display, the command line of the
 * active drawing, and keeps the user's iso settings that a job reports back.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public static class Commands
    {
        public static void arx_initIsoProcessForm(List<string> inputFiles, List<string> jobIds)
        {
            for (int i = 0; i < inputFiles.Count; i++)
            {
                WriteLine(jobIds[i] + " " + inputFiles[i]);
            }
        }

        /// <summary>
        /// The list holds one block per item: ###, the status, the input name and its drawings.
        /// </summary>
        public static void arx_resultsList2GUI(List<string> results, string logFile)
        {
            foreach (string result in results)
            {
                WriteLine(result);
            }

            WriteLine("Log: " + logFile);
        }

        public static void arx_results2GUI(int status, bool canceled, bool noResult, bool hasErrors)
        {
            WriteLine(string.Format("Iso job {0}: canceled {1}, no result {2}, errors {3}", status, canceled, noResult, hasErrors));
        }

        /// <summary>
        /// With no drawing open there is no command line, and the message is left out.
        /// </summary>
        private static void WriteLine(string text)
        {
            Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(text + "\n");
        }
    }

    public static class IsoUserSettings
    {
        public static string A360IsoDrawingFolderUrn { get; set; }
    }
}
