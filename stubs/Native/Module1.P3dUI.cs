// Stand-in for the plant application's native side of 006: the sync of drawings with the project,
// the routing UI settings with their reactors, and the drawing view with its world-to-screen mapping.
// A native object is the plain managed object below that its pointer is a GCHandle to.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

/// <summary>The project's state as drawings know it: a drawing is in sync until the project changes.</summary>
public static class NativeProjectSync
{
    private static int s_projectVersion;
    private static readonly Dictionary<Database, int> s_synched = new Dictionary<Database, int>();

    internal static void ProjectChanged() => s_projectVersion++;

    internal static void Synch(Database db) => s_synched[db] = s_projectVersion;

    public static bool IsSynched(Database db) => s_synched.TryGetValue(db, out int version) && version == s_projectVersion;
}

/// <summary>The routing UI settings of the process: a value per setting; each change is told to the reactors.</summary>
public class NativeUISettings
{
    public static readonly NativeUISettings Current = new NativeUISettings();
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    internal readonly List<Action<int>> m_reactors = new List<Action<int>>();

    public void Set(int setting, object value)
    {
        if (m_values.TryGetValue(setting, out object old) && Equals(old, value))
            return;
        m_values[setting] = value;
        foreach (Action<int> reactor in m_reactors.ToArray())
            reactor(setting);
    }
}

/// <summary>The drawing view: a plan view showing the world point Center at the middle of its screen bounds.</summary>
public class NativeDwgView
{
    /// <summary>The view of the active drawing, or null when none is shown.</summary>
    public static NativeDwgView Current = new NativeDwgView();
    public Rectangle ScreenBounds = new Rectangle(0, 0, 1280, 1024);
    public Point3d Center = Point3d.Origin;
    public double PixelsPerUnit = 1.0;
    internal readonly IntPtr Handle;

    public NativeDwgView()
    {
        Handle = GCHandle.ToIntPtr(GCHandle.Alloc(this));
    }

    internal Point WorldToScreen(Point3d p)
    {
        return new Point((int)Math.Round(ScreenBounds.Left + ScreenBounds.Width / 2.0 + (p.X - Center.X) * PixelsPerUnit),
            (int)Math.Round(ScreenBounds.Top + ScreenBounds.Height / 2.0 - (p.Y - Center.Y) * PixelsPerUnit));
    }
}

public static unsafe partial class Module1
{
    public static void AcPp3dProjectChanged()
    {
        NativeProjectSync.ProjectChanged();
    }

    public static void AcPp3dSynchDwg(AcDbDatabase* db)
    {
        NativeProjectSync.Synch((Database)RXObject.Create((IntPtr)db, false));
    }

    /// <summary>A new pointer to the process's routing UI settings; AcPp3dReleaseUISettings lets it go.</summary>
    public static AcPp3dUISettings* AcPp3dGetUISettings()
    {
        return (AcPp3dUISettings*)GCHandle.ToIntPtr(GCHandle.Alloc(NativeUISettings.Current));
    }

    public static void AcPp3dReleaseUISettings(AcPp3dUISettings* settings)
    {
        GCHandle.FromIntPtr((IntPtr)settings).Free();
    }

    /// <summary>A reactor on the settings that calls back with the number of each changed setting.</summary>
    public static AcPp3dUISettingsReactorMgd* AcPp3dAddUISettingsReactor(AcPp3dUISettings* settings, Action<int> changed)
    {
        ((NativeUISettings)GCHandle.FromIntPtr((IntPtr)settings).Target).m_reactors.Add(changed);
        return (AcPp3dUISettingsReactorMgd*)GCHandle.ToIntPtr(GCHandle.Alloc(changed));
    }

    public static void AcPp3dRemoveUISettingsReactor(AcPp3dUISettings* settings, AcPp3dUISettingsReactorMgd* reactor)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)reactor);
        ((NativeUISettings)GCHandle.FromIntPtr((IntPtr)settings).Target).m_reactors.Remove((Action<int>)handle.Target);
        handle.Free();
    }

    public static CView* acedGetAcadDwgView()
    {
        return NativeDwgView.Current == null ? null : (CView*)NativeDwgView.Current.Handle;
    }

    /// <summary>The stand-in host has no window focus to move.</summary>
    public static void SetFocusToAcad(CWnd* wnd) { }

    /// <summary>The screen pixel at which the view shows a world point.</summary>
    public static Point AcPp3dWorldToScreen(CView* view, Point3d pt)
    {
        return ((NativeDwgView)GCHandle.FromIntPtr((IntPtr)view).Target).WorldToScreen(pt);
    }
}
