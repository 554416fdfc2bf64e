// Stand-in for the native objects behind 007's pipe, elbow and bend wrappers, the bend sizes of the
// local parts library, the nozzle move command and the project's linear unit, and the Module1
// functions that drive them. A native object is the plain managed object below (the native pipe is
// NativePipe, in the Plant stand-in, as the pipe entity reads its size) that its pointer is a
// GCHandle to (NewNative); the bend sizes are one object for the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dObjects;

public struct AcPp3dPipeWrapper { }
public struct AcPp3dElbowWrapper { }
public struct AcPp3dCutbackElbow { }
public struct AcPp3dBentPipe { }
public struct AcPp3dParametricPart { }
public struct AcPp3dPartSizeProperties { }
public struct AcPp3dPipeBendConfig { }
public struct AcPp3dEquipmentNozzleMoveCmd { }
public struct EquipmentIdRecord { }

public struct AcEdJig
{
    public enum DragStatus { kNormal, kCancel, kNull, kModeless }
}

/// <summary>A native elbow, cutback elbow, bent pipe or parametric part: its shape and size.</summary>
public class NativeElbow
{
    public double Angle, OuterDiameter, Radius, L1, L2, ND;
    public bool Asymmetric, Reversed, CheckMaxAngle;
    public string PartSize = "";
    public PartSizeProperties PartSizeProperties;
    internal IntPtr PartSizeText;

    internal NativeElbow Copy()
    {
        NativeElbow e = (NativeElbow)MemberwiseClone();
        e.PartSizeText = IntPtr.Zero;
        return e;
    }
}

/// <summary>The bend sizes of the local parts library: radius, L1 and L2 per nominal size.</summary>
public class NativeBendConfig
{
    public SortedDictionary<double, double[]> Values = new SortedDictionary<double, double[]>();
    public bool Success;

    /// <summary>The bend file in the folder of the common content pack.</summary>
    internal static string FileName
    {
        get
        {
            string folder = PnP3dContentConfig.GetInstance().CPackCommon.Path;
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? null : Path.Combine(folder, "PipeBends.txt");
        }
    }
}

public static unsafe partial class NativeMethods
{
    public static Units AcPp3dGetCurrentLinearUnit()
    {
        return (Units)ProjectUnits.CurrentLinearUnit;
    }
}

public static unsafe partial class Module1
{
    private static IntPtr s_bendConfig;

    /// <summary>A new native object: a GCHandle to the managed object that is it.</summary>
    public static IntPtr NewNative(object obj)
    {
        return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
    }

    private static T Native<T>(void* p) where T : class
    {
        return p == null ? null : GCHandle.FromIntPtr((IntPtr)p).Target as T;
    }

    // Pipe

    public static void AcPp3dSetPartSizeProperties(AcPp3dPipeWrapper* pipe, AcPp3dPartSizeProperties* props) => Native<NativePipe>(pipe).PartSizeProperties = Native<PartSizeProperties>(props);
    public static bool AcPp3dGetAsymmetric(AcPp3dPipeWrapper* pipe) => Native<NativePipe>(pipe).Asymmetric;
    public static void AcPp3dSetAsymmetric(AcPp3dPipeWrapper* pipe, bool value) => Native<NativePipe>(pipe).Asymmetric = value;
    public static double AcPp3dGetMaxLength(AcPp3dPipeWrapper* pipe) => Native<NativePipe>(pipe).MaxLength;
    public static double AcPp3dGetMinLength(AcPp3dPipeWrapper* pipe) => Native<NativePipe>(pipe).MinLength;
    public static void AcPp3dSetStartLength(AcPp3dPipeWrapper* pipe, double value) => Native<NativePipe>(pipe).StartLength = value;
    public static void AcPp3dSetUseStartLength(AcPp3dPipeWrapper* pipe, bool value) => Native<NativePipe>(pipe).UseStartLength = value;
    public static void AcPp3dSetEndLength(AcPp3dPipeWrapper* pipe, double value) => Native<NativePipe>(pipe).EndLength = value;
    public static void AcPp3dSetUseEndLength(AcPp3dPipeWrapper* pipe, bool value) => Native<NativePipe>(pipe).UseEndLength = value;
    public static bool AcPp3dGetKeepExactLength(AcPp3dPipeWrapper* pipe) => Native<NativePipe>(pipe).KeepExactLength;
    public static void AcPp3dSetKeepExactLength(AcPp3dPipeWrapper* pipe, bool value) => Native<NativePipe>(pipe).KeepExactLength = value;
    public static void AcPp3dClearPoints(AcPp3dPipeWrapper* pipe) => Native<NativePipe>(pipe).Points.Clear();
    public static void AcPp3dReverse(AcPp3dPipeWrapper* pipe) => Native<NativePipe>(pipe).Points.Reverse();

    // Elbow, cutback elbow, bent pipe

    public static bool AcPp3dGetElbowAsymmetric(AcPp3dElbowWrapper* elbow) => Native<NativeElbow>(elbow).Asymmetric;
    public static void AcPp3dSetElbowAsymmetric(AcPp3dElbowWrapper* elbow, bool value) => Native<NativeElbow>(elbow).Asymmetric = value;
    public static void AcPp3dReverseElbow(AcPp3dElbowWrapper* elbow) => Native<NativeElbow>(elbow).Reversed ^= true;
    public static double AcPp3dGetCuttbackElbowAngleDegree(AcPp3dCutbackElbow* elbow) => Native<NativeElbow>(elbow).Angle;
    public static double AcPp3dGetOuterPipeDiameter(AcPp3dCutbackElbow* elbow) => Native<NativeElbow>(elbow).OuterDiameter;
    public static double AcPp3dGetBentRadius(AcPp3dBentPipe* bent) => Native<NativeElbow>(bent).Radius;
    public static void AcPp3dSetBentRadius(AcPp3dBentPipe* bent, double value) => Native<NativeElbow>(bent).Radius = value;
    public static double AcPp3dGetBentL1(AcPp3dBentPipe* bent) => Native<NativeElbow>(bent).L1;
    public static void AcPp3dSetBentL1(AcPp3dBentPipe* bent, double value) => Native<NativeElbow>(bent).L1 = value;
    public static double AcPp3dGetBentL2(AcPp3dBentPipe* bent) => Native<NativeElbow>(bent).L2;
    public static void AcPp3dSetBentL2(AcPp3dBentPipe* bent, double value) => Native<NativeElbow>(bent).L2 = value;
    public static double AcPp3dGetBendND(AcPp3dBentPipe* bent) => Native<NativeElbow>(bent).ND;
    public static bool AcPp3dGetBentPipeCheckMaxAngle(AcPp3dBentPipe* bent) => Native<NativeElbow>(bent).CheckMaxAngle;
    public static void AcPp3dSetBentPipeCheckMaxAngle(AcPp3dBentPipe* bent, bool value) => Native<NativeElbow>(bent).CheckMaxAngle = value;

    /// <summary>The size description as native text, kept by the bent pipe until the next read.</summary>
    public static char* AcPp3dGetBendedPartSize(AcPp3dBentPipe* bent)
    {
        NativeElbow e = Native<NativeElbow>(bent);
        Marshal.FreeHGlobal(e.PartSizeText);
        e.PartSizeText = Marshal.StringToHGlobalUni(e.PartSize);
        return (char*)e.PartSizeText;
    }

    /// <summary>Takes the bend shape and size of a parametric part; false when it has none.</summary>
    public static bool AcPp3dParamPartCopyFrom(AcPp3dBentPipe* bent, AcPp3dParametricPart* part)
    {
        NativeElbow from = Native<NativeElbow>(part);
        if (from == null)
            return false;
        NativeElbow to = Native<NativeElbow>(bent);
        to.Angle = from.Angle;
        to.Radius = from.Radius;
        to.L1 = from.L1;
        to.L2 = from.L2;
        to.ND = from.ND;
        to.PartSize = from.PartSize;
        return true;
    }

    /// <summary>A new elbow of the shape of the given one, built from the size; null without a size.</summary>
    public static AcPp3dElbowWrapper* AcPp3dCreateElbow(AcPp3dElbowWrapper* shape, AcPp3dPartSizeProperties* props)
    {
        PartSizeProperties size = Native<PartSizeProperties>(props);
        if (size == null)
            return null;
        NativeElbow elbow = Native<NativeElbow>(shape).Copy();
        elbow.PartSizeProperties = size;
        return (AcPp3dElbowWrapper*)NewNative(elbow);
    }

    // Bend sizes

    /// <summary>The bend sizes of the process, loaded from the files on first use.</summary>
    public static AcPp3dPipeBendConfig* acppberConfigMgdCreateImp()
    {
        if (s_bendConfig == IntPtr.Zero)
        {
            s_bendConfig = NewNative(new NativeBendConfig());
            acppberConfigCreateLoadFromfilesImp((AcPp3dPipeBendConfig*)s_bendConfig);
        }
        return (AcPp3dPipeBendConfig*)s_bendConfig;
    }

    /// <summary>Reloads the sizes from the bend file; it fails without a content pack folder.</summary>
    public static void acppberConfigCreateLoadFromfilesImp(AcPp3dPipeBendConfig* config)
    {
        NativeBendConfig c = Native<NativeBendConfig>(config);
        string file = NativeBendConfig.FileName;
        c.Values.Clear();
        c.Success = file != null;
        if (c.Success && File.Exists(file))
        {
            foreach (string line in File.ReadAllLines(file))
            {
                double[] v = Array.ConvertAll(line.Split(' '), s => double.Parse(s, CultureInfo.InvariantCulture));
                c.Values[v[0]] = new[] { v[1], v[2], v[3] };
            }
        }
    }

    public static bool acppberConfigSuccessImp(AcPp3dPipeBendConfig* config) => Native<NativeBendConfig>(config).Success;

    /// <summary>Sets the bend of a size; a size or radius that is not positive is refused.</summary>
    public static bool acppbConfigSetValueImp(AcPp3dPipeBendConfig* config, double size, double r, double l1, double l2)
    {
        if (size <= 0 || r <= 0)
            return false;
        Native<NativeBendConfig>(config).Values[size] = new[] { r, l1, l2 };
        return true;
    }

    public static bool acppberConfigSave2FilesImp(AcPp3dPipeBendConfig* config)
    {
        NativeBendConfig c = Native<NativeBendConfig>(config);
        string file = NativeBendConfig.FileName;
        if (file == null)
            return false;
        List<string> lines = new List<string>();
        foreach (KeyValuePair<double, double[]> v in c.Values)
            lines.Add(string.Join(" ", Array.ConvertAll(new[] { v.Key, v.Value[0], v.Value[1], v.Value[2] }, d => d.ToString("R", CultureInfo.InvariantCulture))));
        File.WriteAllLines(file, lines);
        return true;
    }

    /// <summary>Drops the cached bend sizes; the next use loads them from the files again.</summary>
    public static void acppberSizeParamClearCache()
    {
        if (s_bendConfig != IntPtr.Zero)
            GCHandle.FromIntPtr(s_bendConfig).Free();
        s_bendConfig = IntPtr.Zero;
    }

    // Equipment

    /// <summary>A nozzle move command on the equipment; the native object is the equipment's id.</summary>
    public static AcPp3dEquipmentNozzleMoveCmd* AcPp3dNewNozzleMoveCmd(AcDbObjectId equipment)
    {
        return (AcPp3dEquipmentNozzleMoveCmd*)NewNative(equipment);
    }

    /// <summary>
    /// The drag of a nozzle: it asks for the focused dimension on the command line. The end of the
    /// input or "^C" cancels, an empty answer leaves it, an answer that starts with ' is a modeless
    /// interruption (a transparent command), and any other answer is the new value.
    /// </summary>
    public static AcEdJig.DragStatus AcPp3dMoveNozzleJig(AcPp3dEquipmentNozzleMoveCmd* cmd, int portIndex, string focusedParameter)
    {
        Console.Out.Write("Nozzle " + portIndex + " " + focusedParameter + ": ");
        string answer = Console.In.ReadLine();
        if (answer == null || answer.Trim() == "^C")
            return AcEdJig.DragStatus.kCancel;
        if (answer.Trim().Length == 0)
            return AcEdJig.DragStatus.kNull;
        return answer.TrimStart().StartsWith("'") ? AcEdJig.DragStatus.kModeless : AcEdJig.DragStatus.kNormal;
    }

    /// <summary>Sets the pickfirst selection; the stand-in editor keeps none, so there is nothing to clear.</summary>
    public static int acedSSSetFirst(int pset, int unused)
    {
        return 0;
    }
}
