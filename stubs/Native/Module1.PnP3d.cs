// Stand-in for the native functions that 007's piping utilities call: the Piping data links manager
// and its database as native handles, the current spec and routing state, and pending input.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.ZenlaTro.DataLinks;

public static unsafe partial class Module1
{
    private static readonly Dictionary<DataLinksManager, IntPtr> s_managers = new Dictionary<DataLinksManager, IntPtr>();
    private static IntPtr s_currentSpec;

    /// <summary>The native data links manager of the open project's Piping part, or null.</summary>
    public static AcPpDataLinksManager* AcPp3dGetDataLinksManager()
    {
        DataLinksManager dlm = DataLinksManager.GetManager("Piping");
        if (dlm == null)
            return null;
        IntPtr p;
        if (!s_managers.TryGetValue(dlm, out p))
            s_managers[dlm] = p = GCHandle.ToIntPtr(GCHandle.Alloc(dlm));
        return (AcPpDataLinksManager*)p;
    }

    /// <summary>A new handle to the manager's database, for the caller to free.</summary>
    public static long GetPnPDatabaseHandle(AcPpDataLinksManager* pDlm)
    {
        DataLinksManager dlm = (DataLinksManager)GCHandle.FromIntPtr((IntPtr)pDlm).Target;
        return GCHandle.ToIntPtr(GCHandle.Alloc(dlm.GetPnPDatabase())).ToInt64();
    }

    /// <summary>Whether a pipe routing command is running; the routing command sets it.</summary>
    public static bool PipeRoutingActive { get; set; }

    public static bool AcPp3dIsPipeRoutingActive()
    {
        return PipeRoutingActive;
    }

    /// <summary>Sets the spec that routing places parts from; null clears it.</summary>
    public static void AcPp3dSetCurrentSpec(string spec)
    {
        Marshal.FreeHGlobal(s_currentSpec);
        s_currentSpec = spec == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(spec);
    }

    public static char* AcPp3dGetCurrentSpec()
    {
        return (char*)s_currentSpec;
    }

    /// <summary>Input is pending while strings sent for execution wait to be read.</summary>
    public static bool acedIsInputPending()
    {
        return Application.DocumentManager.PendingInput.Count > 0;
    }

    /// <summary>The stand-in host has no continuation cap content, so it makes no cap.</summary>
    public static bool AcPp3dCreateTempContinueCapSymbol(AcDbObjectId* symbolId)
    {
        return false;
    }

    public static bool AcPp3dCreateTempContinueCapPart(AcDbObjectId* symbolId, AcDbObjectId* assetId, int* rowId)
    {
        return false;
    }
}
