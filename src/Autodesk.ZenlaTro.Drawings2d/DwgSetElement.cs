/*
 * Holds one model object id for a DwgSet entry. The constructor and SetMdObjectId store it, and
 * GetMdObjectId writes it back through the ref argument, which is how DwgSet reads and compares
 * entries.
 */
using System;
using Autodesk.ZenlaTro.PnPSchema;

namespace Autodesk.ZenlaTro.Drawings2d
{
   /// <summary>
   /// An element of a dwgset, contains an MdObjectId
   /// </summary>
   /// <Guid>0EC3E41C-A5BE-44fd-8CB2-3B5A97FCC28C</Guid>
   internal class DwgSetElement
   {
      public DwgSetElement(ref MdObjectId mdObjectId)
      {
         m_objId = mdObjectId;
      }
      public void SetMdObjectId(ref MdObjectId mdObjectId)
      {
         m_objId = mdObjectId;
      }
      public void GetMdObjectId(ref MdObjectId mdObjectId)
      {
         mdObjectId = m_objId;
      }
      protected MdObjectId m_objId;
   }

}
