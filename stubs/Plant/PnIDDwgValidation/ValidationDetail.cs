// Stand-in for the plant validation framework's detail line of an error: field, value and help text.
namespace Autodesk.ZenlaTro.PnIDDwgValidation
{
    public class ValidationDetail
    {
        public string Field { get; set; }
        public string Value { get; set; }
        public string HelperString { get; set; }
    }
}
