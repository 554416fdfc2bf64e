/*
 * Passes two drawing-sync requests to native routines: a project-change notice with no arguments,
 * and a sync of one drawing given as its native database pointer.
 */
using System;
using System.Runtime.Versioning;

namespace Autodesk.ZenlaTro.P3dUI
{
    using Autodesk.AutoCAD.DatabaseServices;

    public class SynchDwg
    {
        public static void ProjectChanged()
        {
            Module1.AcPp3dProjectChanged();
        }

        public unsafe static void Execute(Database dwg)
        {
            Module1.AcPp3dSynchDwg((AcDbDatabase*)dwg.UnmanagedObject.ToPointer());
        }
    }
}
