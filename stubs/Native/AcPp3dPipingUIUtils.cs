// Stand-in for the native pipe slope helper. Its pointer is a GCHandle to the native helper object,
// which holds the run it slopes: the points of the pipe run, in order, which doSlope moves up or
// down in place.
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;

namespace AcPp3dPipingUIUtils
{
    [StructLayout(LayoutKind.Sequential, Size = 272)]
    public unsafe struct PnP3dPipeSlopeHelper
    {
        public enum SlopeMode
        {
            kFromStart = 0,
            kFromEnd = 1,
        }

        /// <summary>Makes the native helper for a run of points.</summary>
        public static IntPtr Create(Point3d[] run)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Native.PnP3dPipeSlopeHelper { Run = run }));
        }

        private Point3d[] Run
        {
            get
            {
                fixed (PnP3dPipeSlopeHelper* p = &this)
                    return ((Native.PnP3dPipeSlopeHelper)GCHandle.FromIntPtr((IntPtr)p).Target).Run;
            }
        }

        /// <summary>
        /// Slopes the run by the angle (radians): the start point (or the end point) takes the
        /// elevation, and the other points drop by their horizontal distance from it along the run.
        /// </summary>
        public Acad.ErrorStatus doSlope(double angle, SlopeMode mode, double elevation)
        {
            Point3d[] run = Run;
            if (run.Length < 2 || Math.Abs(angle) >= Math.PI / 2)
                return Acad.ErrorStatus.InvalidInput;
            int first = mode == SlopeMode.kFromEnd ? run.Length - 1 : 0;
            int step = mode == SlopeMode.kFromEnd ? -1 : 1;
            double z = elevation;
            for (int i = first; i >= 0 && i < run.Length; i += step)
            {
                if (i != first)
                {
                    Point3d q = run[i - step];
                    z -= Math.Sqrt((run[i].X - q.X) * (run[i].X - q.X) + (run[i].Y - q.Y) * (run[i].Y - q.Y)) * Math.Tan(angle);
                }
                run[i] = new Point3d(run[i].X, run[i].Y, z);
            }
            return Acad.ErrorStatus.OK;
        }

        /// <summary>The destructor: the run belongs to the caller, so nothing is released here.</summary>
        public void __dtor() { }
    }
}

namespace AcPp3dPipingUIUtils.Native
{
    /// <summary>The native helper object, of the class that the helper's wrapper names.</summary>
    internal sealed class PnP3dPipeSlopeHelper
    {
        internal Point3d[] Run;
    }
}
