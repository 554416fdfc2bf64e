/*
 * Checks two managed wrappers over native state and one event type. SynchDwg.Execute marks only
 * the given drawing as synched, and ProjectChanged clears that mark. UISettings reports each
 * setting type changed through NativeUISettings until it is disposed. ModelessEventBase instances
 * compare equal only when their reason values match.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.P3dUI;
using Autodesk.ZenlaTro.Windows;
using Xunit;

namespace Tests
{
    public class Part006Tests
    {
        [Fact]
        public void SynchDwgSyncsTheGivenDrawingUntilTheProjectChanges()
        {
            using (Database dwg = new Database(true, true))
            using (Database other = new Database(true, true))
            {
                // Only dwg is synched; other stays unsynched.
                SynchDwg.Execute(dwg);
                Assert.True(NativeProjectSync.IsSynched(dwg));
                Assert.False(NativeProjectSync.IsSynched(other));
                SynchDwg.ProjectChanged();
                Assert.False(NativeProjectSync.IsSynched(dwg));
            }
        }

        [Fact]
        public void SettingChangesRaiseTheirTypeUntilDisposed()
        {
            var seen = new List<UISettings.SettingType>();
            UISettings settings = new UISettings();
            settings.OnSettingChanged += (sender, type) => seen.Add(type);
            // Changes are made on the native settings, and the managed UISettings reports their
            // type.
            NativeUISettings.Current.Set((int)UISettings.SettingType.Slope, 0.02);
            NativeUISettings.Current.Set((int)UISettings.SettingType.Spec, "CS300");
            // After Dispose the second Slope change is not reported, so seen holds only Slope then
            // Spec.
            settings.Dispose();
            NativeUISettings.Current.Set((int)UISettings.SettingType.Slope, 0.04);
            Assert.Equal("Slope Spec", string.Join(" ", seen));
        }

        // The rest of job 3 needs WPF: Mono cannot load MapItem, whose Dialog is a Window.
        [Fact]
        public void ModelessEventsAreEqualByReasonOnly()
        {
            Assert.True(new ModelessEventBase(3).Equals(new ModelessEventBase(3)));
            Assert.False(new ModelessEventBase(3).Equals(new ModelessEventBase(4)));
            // Comparing with null returns false rather than throwing.
            Assert.False(new ModelessEventBase(3).Equals(null));
        }
    }
}
