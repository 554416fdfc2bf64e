/*
 * Caches the pipe support type tables in two static data sets, one for elbows and one for other
 * parts, each built by GetPipeSupportType on its first request.
 */
using System.Data;

namespace Autodesk.ZenlaTro.PnP3dPipeSupportsUtil
{
    public partial class PipeSupportType
    {
        protected static DataSet m_dataSet = null;
        protected static DataSet m_dataSetForElbow = null;
        /// <summary>
        /// Each flag value has its own cache, so true and false never share a table; later calls
        /// return the same DataSet object.
        /// </summary>
        public static DataSet GetDataSet(bool bForElbow)
        {
            if (bForElbow)
            {
                if (m_dataSetForElbow == null)
                {
                    m_dataSetForElbow = GetPipeSupportType(true);
                }
                return m_dataSetForElbow;
            }
            if (m_dataSet == null)
            {
                m_dataSet = GetPipeSupportType(false);
            }
            return m_dataSet;
        }
    }
}
