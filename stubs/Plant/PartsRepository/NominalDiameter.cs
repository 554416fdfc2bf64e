// Stand-in for the plant parts library's nominal diameter: a size value and its unit, as text ("in",
// "mm") and as Units.
using UnitsType = Autodesk.ZenlaTro.PartsRepository.Units;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public enum Units
    {
        English = 0,
        Metric = 1,
    }

    public partial class NominalDiameter
    {
        public NominalDiameter() : this("in", 0.0) { }

        public NominalDiameter(string units, double value)
        {
            Units = units;
            Value = value;
        }

        public double Value { get; set; }
        public string Units { get; set; }

        public UnitsType EUnits
        {
            get { return Units == "mm" ? UnitsType.Metric : UnitsType.English; }
            set { Units = value == UnitsType.Metric ? "mm" : "in"; }
        }
    }
}
