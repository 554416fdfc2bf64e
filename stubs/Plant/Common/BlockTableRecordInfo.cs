// Stand-in for the plant application's record of what a symbol block holds: its name and whether
// all its parts take their colour and transparency from the block reference.
namespace Autodesk.ZenlaTro.Common
{
    public class BlockTableRecordInfo
    {
        public string BlockName { get; set; }

        public bool IsAllByBlock { get; set; }
    }
}
