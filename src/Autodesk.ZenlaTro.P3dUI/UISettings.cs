/*
 * Holds pointers to a native settings object and a native reactor, and exposes a managed event
 * that reports which setting changed as a SettingType value. Callers raise the event through
 * RaiseSettingChanged, and subscribers receive the sender and the kind of setting. Disposal
 * follows the standard pattern and releases the native objects only on an explicit Dispose call.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.P3dUI
{
    public partial class UISettings : IDisposable
    {
        /// <summary>
        /// Pointer to the native settings object that this wrapper releases on dispose.
        /// </summary>
        protected unsafe AcPp3dUISettings* m_pUISettings;

        /// <summary>
        /// Pointer to the native reactor object that goes with the settings.
        /// </summary>
        protected unsafe AcPp3dUISettingsReactorMgd* m_pReactor;

        public enum ProjectUnit
        {
            Undefined,
            Mm,
            Inch
        }

        public enum SettingType
        {
            CompassLowerBound,
            CompassColor,
            CompassDiameter,
            CompassEnabled,
            CompassSnapEnabled,
            CompassSnapIncrement,
            CompassTickmarkEnabled,
            CompassTickmarkIncrement,
            CompassToleranceRoutingEnabled,
            CompassToleranceSnapIncrement,
            CompassUpperBound,
            PipingLowerBound,
            Spec,
            Size,
            Offset,
            OffsetConnect,
            Elevation,
            Slope,
            Cutback,
            Stubin,
            LineNumber,
            LineNumberList,
            ThresholdAngle,
            PipeBend,
            PipingUpperBound,
            GripEditMode,
            DisplayMarkers,
            DisplayInsulation,
            DisplayPlaceholder,
            DisplayNativeSize,
            OrthoViewName,
            OrthoViewType,
            OrthoViewScale,
            LockPointOfSupport
        }

        public enum GripEditMode
        {
            PipeSegment,
            PipeLine
        }

        public enum JustType
        {
            TL,
            TC,
            TR,
            CL,
            CC,
            CR,
            BL,
            BC,
            BR
        }

        public delegate void SettingChangedEventHandler(object sender, SettingType type);

        public event SettingChangedEventHandler OnSettingChanged;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a subscriber that
        /// unsubscribes between the check and the call cannot cause a null invocation; with no
        /// subscribers the call does nothing.
        /// </summary>
        public void RaiseSettingChanged(SettingType type)
        {
            SettingChangedEventHandler settingChangedEventHandler = this.OnSettingChanged;
            if (settingChangedEventHandler != null)
            {
                settingChangedEventHandler(this, type);
            }
        }

        /// <summary>
        /// Native objects are released only when disposing is true; a call with false does nothing
        /// here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseNativeObjects();
            }
        }

        /// <summary>
        /// Finalization is suppressed after the native objects are released, and KeepAlive keeps
        /// this instance reachable until both calls finish.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
