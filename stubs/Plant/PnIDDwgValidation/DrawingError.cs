// Stand-in for the plant validation framework's base of a validation error.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnIDDwgValidation
{
    public class DrawingError
    {
        public virtual LinkedList<ValidationDetail> Details
        {
            get { return new LinkedList<ValidationDetail>(); }
        }
    }
}
