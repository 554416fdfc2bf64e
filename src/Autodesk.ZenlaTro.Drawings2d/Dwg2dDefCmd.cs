/*
 * Registers a modal AutoCAD command, TestDwg2dDef, whose only work is to write a start marker to
 * the debug output. If that throws, the exception's message is written as an abort marker instead.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ZenlaTro.Drawings2d
{
   public class Dwg2dDefCmd
    {
        #region TestDwg2dDef
        /************************************************************
        * Method: TestDwg2dDef
        ***********************************************************/
        [CommandMethod("TestDwg2dDef", CommandFlags.Modal)]
        public static void TestDwg2dDef()
        {
            try
            {
                // Debug.Print calls are compiled only into debug builds, so in a release build
                // this command does nothing.
                Debug.Print(">> Start Dwg2dDefCmd::TestDwg2dDef");
            }
            catch (System.Exception e)
            {
                string msg = e.Message;
                Debug.Print(">> ABORT Dwg2dDefCmd::TestDwg2dDef: " + msg);
            }

        }

        #endregion
    }
}
