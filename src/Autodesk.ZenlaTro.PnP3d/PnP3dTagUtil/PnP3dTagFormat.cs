/*
 * Provides tag formatting helpers. One tests whether a set of objects all belong to one pipe line
 * group; the others convert between managed strings and native wide-character buffers for calls
 * into and out of unmanaged code.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.P3dProjectParts;
using Autodesk.ZenlaTro.PnP3dObjectsUtil;

namespace Autodesk.ZenlaTro.PnP3dTagUtil
{
    public partial class PnP3dTagFormat
    {

        /// <summary>
        /// Checks whether all in objCol belong to the same pipe.  If so,
        /// returns the line group id of that pip; -1 if not.
        /// </summary>
        /// <param name="objCol">object collection</param>
        /// <returns>Group ID that the object id belongs to</returns>
        public static int checkAllInSameGroup(ObjectIdCollection objCol)
        {
            // An empty collection has no group and gives -1, and a single id gives its own group;
            // otherwise each later id is compared with the first one's group, and the first
            // mismatch gives -1. For example, groups 7, 7, 9 give -1, while 7, 7, 7 give 7.
            if (objCol.Count == 0)
                return -1;

            int groupId = lineGroupIdFromObjId(objCol[0]);

            for (int i = 1; i < objCol.Count; ++i)
                if (groupId != lineGroupIdFromObjId(objCol[i]))
                {
                    groupId = -1;
                    break;
                }

            return groupId;
        }

        /// <summary>
        /// Converts a double-byte character string (that we allocated)
        /// to a System.String.
        /// </summary>
        /// <param name="ptrACh">C-type string (accessed through a pointer)</param>
        /// <returns>C# string</returns>
        unsafe protected static string PtrAChToSysStr(System.Char* ptrACh)
        {
            // Copies characters up to the first null terminator into a new string; the native
            // buffer is not freed.
            return new String(ptrACh);
        }

        /// <summary>
        /// Converts a System.String to a double-byte character string (that
        /// we allocate).
        /// </summary>
        unsafe protected static char* SysStrToPtrACh(System.String sysStr)
        {
            // Allocates null-terminated unmanaged memory that the caller owns and must release
            // with Marshal.FreeHGlobal; on Windows, Auto means Unicode, which matches the char
            // pointer returned.
            System.IntPtr pTmp = Marshal.StringToHGlobalAuto(sysStr);
            return (System.Char*)pTmp.ToPointer();
        }
    }
}
