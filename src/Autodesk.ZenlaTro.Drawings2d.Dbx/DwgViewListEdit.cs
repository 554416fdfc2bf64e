/*
 * The other half of DwgViewList: adding and removing the (name, viewport id) pairs of the list
 * Xrecord. Also the lookup of a named objects dictionary Xrecord by a database, which DwgView
 * uses the way DwgViewList uses Module1's.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{
  internal partial class DwgViewList
  {
    /// <summary>
    /// Appends the view's name and its viewport id to the list.
    /// </summary>
    public void Add(string viewName, ObjectId viewportId)
    {
      Transaction trans=null;
      using(Xrecord viewListRec=GetXrecord(OpenMode.ForWrite, ref trans))
      {
        ResultBuffer rbuf=viewListRec.Data ?? new ResultBuffer();
        rbuf.Add(new TypedValue((int)DxfCode.Text, viewName));
        rbuf.Add(new TypedValue((int)DxfCode.SoftPointerId, viewportId));
        viewListRec.Data=rbuf;
        trans.Commit();
      }
      trans.Dispose();
      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// Rewrites the list without the pairs of that name.
    /// </summary>
    public void Remove(string viewName)
    {
      Transaction trans=null;
      using(Xrecord viewListRec=GetXrecord(OpenMode.ForWrite, ref trans))
      {
        ResultBuffer rbuf=new ResultBuffer();
        TypedValue[] tvs=null==viewListRec.Data?new TypedValue[0]:viewListRec.Data.AsArray();
        for(int elemIdx=0; elemIdx+1<tvs.Length; elemIdx+=2)
        {
          if(0!=viewName.CompareTo(tvs[elemIdx].Value))
          {
            rbuf.Add(tvs[elemIdx]);
            rbuf.Add(tvs[elemIdx+1]);
          }
        }
        viewListRec.Data=rbuf;
        trans.Commit();
      }
      trans.Dispose();
      System.GC.KeepAlive(this);
    }
  }

  internal static class DatabaseXrecords
  {
    /// <summary>
    /// The named objects dictionary's Xrecord under the key, opened in the transaction it starts
    /// and hands back, or null.
    /// </summary>
    public static Xrecord GetXrecord(this Database db, string key, OpenMode openMode, ref Transaction transaction)
    {
      return Module1.GetXrecord(db, key, openMode, ref transaction);
    }
  }
}
