// Stand-in for the plant content library's adapter of parametric (script) content: scripts by name,
// sizing images by part type, the pipe OD table per unit and the scripts' sized defaults.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dACPAdapter : PnP3dContentAdapter
    {
        private static readonly Dictionary<string, double> s_pipeODs = new Dictionary<string, double>();

        public PnP3dACPAdapter() : base("P3D") { }

        public Dictionary<string, Bitmap> SizingImages { get; } = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

        public PnP3dACPScript getMetaData(string scriptName)
        {
            return Find(Scripts, scriptName);
        }

        public Bitmap getSizingImage(string partType)
        {
            return Find(SizingImages, partType);
        }

        private static string ODKey(NominalDiameter nd, Units units)
        {
            return nd.Value + nd.Units + ">" + units;
        }

        /// <summary>Enters the outside diameter, in the given unit, of the pipe of this size.</summary>
        public static void AddPipeOD(NominalDiameter nd, Units units, double od)
        {
            s_pipeODs[ODKey(nd, units)] = od;
        }

        /// <summary>The outside diameter of the pipe of this size in the unit, or 0 when none is known.</summary>
        public static double FindMatchingPipeOD(NominalDiameter nd, Units units)
        {
            double od;
            return s_pipeODs.TryGetValue(ODKey(nd, units), out od) ? od : 0.0;
        }

        /// <summary>Fills the names and, in step, the defaults of the script's parameters for the OD.</summary>
        public static void GetScriptDefaultParameters(PnP3dACPScript script, Units units, double od, StringCollection names, StringCollection defaults)
        {
            foreach (PnP3dACPParam p in script.Params)
            {
                string sized;
                names.Add(p.ParamName);
                defaults.Add(p.DefaultsByOD.TryGetValue(od, out sized) ? sized : p.DefaultValue);
            }
        }
    }
}
