/*
 * Holds the state for routing pipe from parametric equipment: a connector position and direction
 * and a string-to-string property map. Its one working helper builds a temporary continuation cap
 * in two steps, symbol first and then part, and writes the results through the caller's native
 * pointers. The structs at the end give native types a fixed managed size around opaque storage,
 * and each is released through its matching NativeMethods call.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.P3D2ACP
{    
    using System;
    using System.Drawing;
    using System.Windows;   
    using System.Windows.Media; 
    using System.Windows.Forms;
    using System.Collections.Generic;

    using Autodesk.P3D.ObjectManager;
    using Autodesk.P3D.ConnectionFramework;
    using Autodesk.ZenlaTro.PnPCommonDbx;
    using Autodesk.ZenlaTro.DataObjects;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dObjects;
    using Autodesk.ZenlaTro.DataSources;
    using Autodesk.ZenlaTro.PnP3dPipe;

    using ACET = Autodesk.ZenlaTro.AutoCADExtensionToolkit;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.Gis.Map.Utilities;
    using Autodesk.P3D.Utilities.EventHandlerProxy;
    using Autodesk.P3D.Utilities.Diagnostics;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.ZenlaTro.DataLinks;
    using Autodesk.ZenlaTro.AcPp3dObjects;
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.Internal;

    
    using Autodesk.ZenlaTro.ProjectManager;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.P3D.AsdkCommandExamples;
    using Autodesk.P3D.ContextManager;

    using Autodesk.AutoCAD.Interop;
    using Autodesk.AutoCAD.Interop.Common;
    using System.Runtime.InteropServices;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.PnP3dEquipment;
    using Autodesk.P3D.ApplicationTemplates;
    using Autodesk.ZenlaTro.PnP3dSchema;
    using Autodesk.AutoCAD.Windows;
    using System.Windows.Controls;

    #pragma warning disable 1591
    
    internal partial class PlantRouteFromACPCmd : IDisposable
    {
	    private Autodesk.AutoCAD.Geometry.Point3d m_connectorPosition;
	    private Autodesk.AutoCAD.Geometry.Vector3d m_connectorDirection;
	    private Dictionary<string, string> m_AcpProps;

	    public PlantRouteFromACPCmd ()
	    {
	    }

	    /// <summary>
	    /// Returns true only if both steps succeed. The part step runs only after the symbol step
	    /// returns true, so when the symbol step fails this method never touches assetId or rowId.
	    /// </summary>
	    private unsafe bool CreateTempContinueCap    (
		    AcDbObjectId* symbolId,
		    AcDbObjectId* assetId,
		    int* rowId)
	    {
		    if (!CreateTempContinueCapSymbol(symbolId))
		    {
			    return false;
		    }
		    // The part result passes through an int flag set to 1 or 0 and is turned back into a
		    // bool on return, so the method returns exactly what CreateTempContinueCapPart
		    // returned.
		    int rslt;
		    if (CreateTempContinueCapPart(symbolId, assetId, rowId))
		    {
			    rslt = 1;
		    }
		    else
		    {
			    rslt = 0;
		    }
		    return rslt != 0;
	    }
	    
	    protected virtual  void Dispose (bool disposing)
	    {
	    }
	    
	    /// <summary>
	    /// Dispose(true) runs the overridable cleanup, and SuppressFinalize stops a later finalizer
	    /// pass. KeepAlive keeps this object reachable until both calls have finished.
	    /// </summary>
	    public  void Dispose ()
	    {
		    Dispose(true);
		    GC.SuppressFinalize(this);
		    GC.KeepAlive(this);
	    }
    }
    #pragma warning restore 1591
}

#pragma warning disable 1591

/// <summary>
/// The declared Size of 16 bytes, not the single long field, sets how much memory the struct takes,
/// so it matches the native object's layout. Its contents are opaque to managed code.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct AcPp3dSpecPort
{
    private long storage;

    [SpecialName]
    public static  unsafe void Release(AcPp3dSpecPort* port)
    {
        NativeMethods.DestroySpecPort(port);
    }
}

/// <summary>
/// Follows the same pattern as AcPp3dSpecPort, at 24 bytes, and is released through
/// NativeMethods.DestroyValue.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct AcPpValue
{
    private long storage;

    [SpecialName]
    public static  unsafe void ReleaseValue(AcPpValue* value)
    {
        NativeMethods.DestroyValue(value);
    }
}
#pragma warning restore 1591
