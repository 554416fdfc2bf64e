/*
 * Exercises the P&ID-to-3D interop mapping singleton against a temporary project with a P&ID Valve
 * table and a Piping Pump table derived from Equipment. The test writes a mapping file, loads it,
 * adds class and property mappings, commits, then unloads so later reads come back from the saved
 * file. Unload is called at the start and end because the singleton keeps state across projects.
 */
using System.Collections.Specialized;
using System.IO;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Interop;
using Xunit;

namespace Tests
{
    public class Part008Tests
    {
        [Fact]
        public void InteropMappingLoadsMapsValidatesAndSaves()
        {
            string parts = "<Part Name='PnId'><Table Name='Valve'><Column Name='Tag'/><Column Name='Size'/></Table></Part>" +
                "<Part Name='Piping'><Table Name='Equipment'/><Table Name='Pump' Base='Equipment'/></Part>";
            using (TempProject project = new TempProject(parts))
            {
                PnPInteropMapping mapping = PnPInteropMapping.GetInteropMapping();
                // Clears any map held from a previous project before writing a new file.
                mapping.Unload();
                File.WriteAllText(mapping.GetMappingFile(), "<PnPMap><ClassMap Name='PnPSizeMap' ExternalObjectName=''>" +
                    "<PropertyPair Name='6' ExternalPropertyName='150' Used='true'/></ClassMap></PnPMap>");
                // The mapping file lives in the project folder under a fixed name.
                Assert.Equal(project.In("PIDTo3dClassMapping.xml"), mapping.GetMappingFile());
                Assert.True(mapping.Load());
                Assert.Equal("150", mapping.GetSizeMap().FindPairByClassPropertyName("6").ExternalPropertyName);

                Assert.True(mapping.MapPIDClassTo3dClass("Valve", "GateValve"));
                Assert.True(mapping.MapPIDClassTo3dClass("valve", "BallValve"));
                // Class names match case-insensitively, and "ballvalve" repeats BallValve, so the
                // stored list stays GateValve,BallValve.
                Assert.True(mapping.MapPIDClassTo3dClass("VALVE", "ballvalve"));
                Assert.True(mapping.MapPIDPropertyTo3dProperty("Valve", "tag", "Tag", true));
                // Colour is not a column of the Valve table, so the mapping is refused.
                Assert.False(mapping.MapPIDPropertyTo3dProperty("Valve", "Colour", "Colour", true));
                Assert.False(mapping.SetPIDClassValidate("Valve", false));
                Assert.True(mapping.CommitChanges());
                // Unloading after the commit means the following reads come from the saved file.
                mapping.Unload();

                StringCollection props = new StringCollection(), vals = new StringCollection();
                Assert.True(mapping.GetMappedPropertiesSpecial("Valve", props, vals));
                // The Size to NominalDiameter pair comes back first, ahead of the explicit tag
                // mapping, stored under the casing given ("tag").
                Assert.Equal(new[] { "Size", "tag" }, new[] { props[0], props[1] });
                Assert.Equal(new[] { "NominalDiameter", "Tag" }, new[] { vals[0], vals[1] });
                PnPClassMap valve = mapping.GetCurrentMap().ClassPropertyMaps.Find(c => c.Name == "Valve");
                Assert.Equal("GateValve,BallValve", valve.ExternalObjectName);
                // Although SetPIDClassValidate returned false, the committed map stores "0" under
                // the class-validate key.
                Assert.Equal("0", valve.FindPairByClassPropertyName(PnPInteropMapping.GetClassValidateKey()).ExternalPropertyName);
                // Mapping a property to null removes its pair instead of storing an empty target.
                Assert.True(mapping.MapPIDPropertyTo3dProperty("Valve", "Tag", null, true));
                Assert.Null(valve.FindPairByClassPropertyName("Tag"));

                Assert.True(PnPInteropMapping.Is3dClassLeafNode("Pump"));
                // Equipment is the base of Pump, so it is not a leaf; Pump has no derived table.
                Assert.False(PnPInteropMapping.Is3dClassLeafNode("Equipment"));
                mapping.Unload();
            }
        }
    }
}
