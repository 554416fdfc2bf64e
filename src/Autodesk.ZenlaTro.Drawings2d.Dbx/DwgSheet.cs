/*
 * Keeps, for one drawing database, an ordered list of view names and their viewport ids in an
 * Xrecord stored under a fixed key of the named objects dictionary. DwgViewList reads that Xrecord
 * as alternating name and ObjectId values, and looks entries up by name, by viewport or by
 * position. DwgSheet wraps one database and builds a fresh DwgView object from a list entry on
 * each request. A static registry of live sheets lets GetSheet reuse a sheet, and a sheet leaves
 * the registry on Close or when its database is destroyed. Before model links are written, the
 * application name is registered in the drawing, once per sheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ZenlaTro.Drawings2d
{
  internal partial class DwgViewList
  {
    public DwgViewList(Database dwg2dDb)
    {
      m_dwg2dDb = dwg2dDb;
    }

    /// <summary>
    /// Returns a wrapper when the list key already exists in the named objects dictionary. If the
    /// key is missing and create is true, it first stores an empty Xrecord under that key; if
    /// create is false it returns null. Any exception, including one from the commit, also gives
    /// null.
    /// </summary>
    public static DwgViewList GetViewList(Database dwg2dDb, bool create)
    {
      DwgViewList viewList=null;

      DBDictionary namedObjDict=null;
      Transaction trans=null;
      Xrecord viewListRec=null;

      try
      {
        ObjectId namedObjDictId=dwg2dDb.NamedObjectsDictionaryId;
        TransactionManager transManager=dwg2dDb.TransactionManager ;

        trans=transManager.StartTransaction();
        namedObjDict=trans.GetObject(namedObjDictId, OpenMode.ForRead) as DBDictionary;
        if(namedObjDict.Contains(m_viewListName))
        {
          viewList=new DwgViewList(dwg2dDb);
        }
        else if(create)
        {
          viewList=new DwgViewList(dwg2dDb);

          viewListRec=new Xrecord();
          // The dictionary was opened for read for the lookup, so it has to be upgraded before
          // SetAt can add the new entry.
          namedObjDict.UpgradeOpen();
          namedObjDict.SetAt(m_viewListName, viewListRec);
          trans.AddNewlyCreatedDBObject(viewListRec, true);
          viewListRec.Dispose();
        }

        trans.Commit();
      }
      catch(System.Exception )
      {
        viewList=null;
      }
      finally
      {
        namedObjDict?.Dispose();
        trans?.Dispose();
      }

      return viewList;
    }

    /// <summary>
    /// Walks the pairs in steps of two and compares the name at each even slot. For example, with
    /// data ["Front", id1, "Top", id2], the name "Top" matches at slot 2 and the method returns
    /// slot 3, id2. An empty or unmatched name gives ObjectId.Null.
    /// </summary>
    public ObjectId get_Viewport(string viewName)
    {
      ObjectId viewportId=ObjectId.Null;
      if(!string.IsNullOrEmpty(viewName))
      {
        Transaction trans=null;
        using(Xrecord viewListRec=GetXrecord(OpenMode.ForRead, ref trans))
        {
          if(null!=viewListRec)
          {
            using(ResultBuffer rbuf=viewListRec.Data)
            {
              if(null!=rbuf)
              {
                TypedValue[] tvs=rbuf.AsArray();

                uint numEntries=(uint)tvs.Length;
                uint elemIdx=0;

                while(elemIdx<numEntries)
                {
                  if(0==viewName.CompareTo(tvs[elemIdx].Value))
                  {
                    viewportId=(ObjectId)tvs[elemIdx+1].Value;
                    break;
                  }
                  elemIdx+=2;
                }
              }
            }
          }
          // GetXrecord hands back the transaction it used through the ref parameter, and the
          // caller is the one that commits it.
          trans.Commit();
        }
      }
      System.GC.KeepAlive(this);
      return viewportId;
    }

    /// <summary>
    /// This is the reverse of get_Viewport: it matches the ObjectId at each odd slot and returns
    /// the name just before it, or null when no slot matches.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("ViewName")]
    public string this[ObjectId viewport]
    {
      get
      {
        string rtVal=null;
        if(!viewport.IsNull)
        {
          Transaction trans=null;
          using(Xrecord viewListRec=GetXrecord(OpenMode.ForRead, ref trans))
          {
            if(null!=viewListRec)
            {
              using(ResultBuffer rbuf=viewListRec.Data)
              {
                if(null!=rbuf)
                {
                  TypedValue[] tvs=rbuf.AsArray();

                  uint numEntries=(uint)tvs.Length;
                  uint elemIdx=0;

                  while(elemIdx<numEntries)
                  {
                    if(viewport==(ObjectId)tvs[elemIdx+1].Value)
                    {
                      rtVal=tvs[elemIdx].Value as string;
                      break;
                    }
                    elemIdx+=2;
                  }
                }
              }
            }
            trans.Commit();
          }
        }
        System.GC.KeepAlive(this);
        return rtVal;
      }
    }

    public uint NumViews
    {
      get
      {
        uint numViews=0;

        Transaction trans=null;
        Xrecord viewListRec=GetXrecord(OpenMode.ForRead, ref trans);

        if(null!=viewListRec)
        {
          ResultBuffer rbuf=viewListRec.Data;
          if(null!=rbuf)
          {
            TypedValue[] tvs=rbuf.AsArray();
            // Each view takes two values, so four values in the Xrecord count as two views.
            numViews=(uint)tvs.Length/2;
            rbuf.Dispose();
          }

          viewListRec.Dispose();
        }

        trans.Commit();
        System.GC.KeepAlive(this);
        return numViews;
      }
    }

    /// <summary>
    /// The index counts views, not values. It is doubled to find the name slot, so with four
    /// values, index 1 reads slots 2 and 3, and index 2 fails the bounds check and returns false.
    /// Both ref outputs are reset first, so a miss leaves them at null and ObjectId.Null.
    /// </summary>
    public bool GetView(uint index, ref string viewName, ref ObjectId viewportId)
    {
      viewName=null;
      viewportId=ObjectId.Null;

      bool viewFound=false;

      Transaction trans=null;
      using(Xrecord viewListRec=GetXrecord(OpenMode.ForRead, ref trans))
      {
        if(null!=viewListRec)
        {
          ResultBuffer rbuf=viewListRec.Data;
          if(null!=rbuf)
          {
            TypedValue[] tvs=rbuf.AsArray();
            if(index<tvs.Length>>1)
            {
              index<<=1;
              viewName=tvs[index+0].Value as string;
              viewportId=(ObjectId)tvs[index+1].Value;
              viewFound=true;
            }

            rbuf.Dispose();
          }
        }

        trans.Commit();
        System.GC.KeepAlive(this);
        return viewFound;
      }
    }

    /// <summary>
    /// Every read in this class goes through this helper, which fetches the Xrecord for this
    /// class's database under the fixed list key.
    /// </summary>
    protected Xrecord GetXrecord(OpenMode openMode, ref Transaction transaction)
    {
      Xrecord xrec=Module1.GetXrecord(m_dwg2dDb, m_viewListName, openMode, ref transaction);
      System.GC.KeepAlive(this);
      return xrec;
    }

    protected static string m_viewListName="DwgViewList";
    protected Database m_dwg2dDb;
  }

  internal class DwgSheet : IDwgSheet, System.IDisposable
  {
    public DwgSheet()
    {
      m_dwg2dDb=null;
      m_dwg2dWasOpen=false;

      m_dwgViewList=null;
      m_bRegistered=false;
    }

    #region IEnumerable

    public virtual IEnumerator<Drawings2d.IDwgView> GetEnumerator()
    {
      return new SheetViewEnumerator(this);
    }

    protected virtual IEnumerator GetNonGenericEnumerator()
    {
      return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetNonGenericEnumerator();
    }

    #endregion

    #region IDrawingSheet

    /// <summary>
    /// A commit saves the database back to its own filename in the current format. The database is
    /// disposed only when m_dwg2dWasOpen is false. Either way, the sheet stops following the
    /// database's destruction and is removed from the registry, when there is one.
    /// </summary>
    public virtual void Close(bool commit)
    {
      if(commit)
      {
        m_dwg2dDb.SaveAs(m_dwg2dDb.Filename, DwgVersion.Current);
      }

      if(null!=m_dwg2dDb)
      {
        m_dwg2dDb.DatabaseToBeDestroyed-=new EventHandler(databaseToBeDestroyed);
      }

      if(!m_dwg2dWasOpen)
      {
        m_dwg2dDb?.Dispose();
        m_dwg2dDb=null;
      }

      s_dwgSheets?.Remove(this);
    }

    /// <summary>
    /// If the name is already listed, the existing view is returned and nothing is added. A new
    /// view is recorded in the list only when it ends up with a viewport. If it has none, or the
    /// name is empty, the method returns null.
    /// </summary>
    public virtual IDwgView NewView(string viewName, ObjectId viewportId)
    {
      DwgView newView=null;

      if(!string.IsNullOrEmpty(viewName))
      {
        newView=(DwgView)GetView(viewName);
        if(null==newView)
        {
          if(viewportId.IsNull)
          {
            newView=new DwgView(this, viewName);
          }
          else
          {
            newView=new DwgView(this, viewName, viewportId);
          }

          if(null!=newView)
          {
            if(!newView.ViewportId.IsNull)
            {
              m_dwgViewList.Add(viewName, newView.ViewportId);
            }
            else
            {
              newView=null;
            }
          }
        }
      }

      System.GC.KeepAlive(this);
      return newView;
    }

    public virtual uint NumViews
    {
      get
      {
        DwgViewList dwgViewList=m_dwgViewList;
        uint rval=null==dwgViewList?0:dwgViewList.NumViews;
        System.GC.KeepAlive(this);
        return rval;
      }
    }

    /// <summary>
    /// Each call builds a new DwgView from the list entry, so two calls never return the same
    /// object. It returns null when the sheet has no list or the viewport is not listed.
    /// </summary>
    public virtual IDwgView GetView(ObjectId viewPortId)
    {
      IDwgView retnValue=null;

      DwgViewList dwgViewList=m_dwgViewList;
      if(null!=dwgViewList)
      {
        string viewName=dwgViewList[viewPortId];
        if(!string.IsNullOrEmpty(viewName))
        {
          retnValue=new DwgView(this, viewName, viewPortId);
        }
      }

      return retnValue;
    }

    public virtual IDwgView GetView(uint viewIndex)
    {
      IDwgView retnValue=null;

      if(null!=m_dwgViewList)
      {
        string viewName=null;
        ObjectId viewportId=ObjectId.Null;

        if(m_dwgViewList.GetView(viewIndex, ref viewName, ref viewportId))
        {
          retnValue=new DwgView(this, viewName, viewportId);
        }
      }

      return retnValue;
    }

    public virtual IDwgView GetView(string viewName)
    {
      IDwgView retnValue=null;

      if(null!=m_dwgViewList && !string.IsNullOrEmpty(viewName))
      {
        ObjectId viewportId=m_dwgViewList.get_Viewport(viewName);
        if(!viewportId.IsNull)
        {
          retnValue=new DwgView(this, viewName, viewportId);
        }
      }

      return retnValue;
    }

    public virtual Database DwgDatabase
    {
      get { return m_dwg2dDb; }
    }

    /// <summary>
    /// The block table is opened for write, and the chosen model space or paper space record is
    /// returned open for write in the caller's transaction. A null transaction gives null.
    /// </summary>
    public virtual BlockTableRecord GetDwgBtr(IDwgSheet.BtrType btrType, Transaction trans)
    {
      BlockTableRecord dwgBtr=null;

      if(null!=trans)
      {
        BlockTable blkTbl=(BlockTable)trans.GetObject(m_dwg2dDb.BlockTableId, OpenMode.ForWrite);

        string recordName=IDwgSheet.BtrType.ModelSpace==btrType?BlockTableRecord.ModelSpace:BlockTableRecord.PaperSpace;
        ObjectId recordId=blkTbl[recordName];
        dwgBtr=(BlockTableRecord)trans.GetObject(recordId, OpenMode.ForWrite);

        blkTbl.Dispose();
      }

      System.GC.KeepAlive(this);
      return dwgBtr;
    }

    public virtual string GetViewName(ObjectId vportId)
    {
      string viewName=null;

      DwgViewList dwgViewList=m_dwgViewList;
      if(null!=dwgViewList)
      {
        viewName=dwgViewList[vportId];
        if( !string.IsNullOrEmpty(viewName) &&
            null!=GetView(viewName))
        {
          return viewName;
        }
      }

      return viewName;
    }

    public virtual MdObjectId GetModelObjectId(DBObject dwgRep)
    {
      MdObjectId modelId=PnPDwg2dUtil.GetModelObjectId(dwgRep);
      System.GC.KeepAlive(this);
      return modelId;
    }

    public virtual MdObjectId GetModelObjectId(ObjectId dwgRepId)
    {
      MdObjectId modelId=PnPDwg2dUtil.GetModelObjectId(dwgRepId, DwgDatabase);
      System.GC.KeepAlive(this);
      return modelId;
    }

    /// <summary>
    /// Runs the link inside its own transaction. The commit sits in finally, so the transaction is
    /// committed even when the link call throws.
    /// </summary>
    public virtual void AddModelObjectLink(ObjectId dwgRepId, MdObjectId objId)
    {
      TransactionManager transManager=DwgDatabase.TransactionManager;

      Transaction trans=transManager.StartTransaction();
      DBObject dbo=null;
      try
      {
        dbo=transManager.GetObject(dwgRepId, OpenMode.ForWrite);
        AddModelObjectLink(dbo, objId);
      }
      finally
      {
        dbo?.Dispose();
        trans.Commit();
        trans?.Dispose();
      }
      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// The application name must be registered before link data is attached, so registration runs
    /// first.
    /// </summary>
    public virtual void AddModelObjectLink(DBObject dwgRep, MdObjectId objId)
    {
      RegisterOrthoApplication();

      PnPDwg2dUtil.AddModelObjectLink(dwgRep, objId);
      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// The view is looked up before its list entry is removed, because the lookup depends on that
    /// entry.
    /// </summary>
    public virtual void DeleteView(string viewName)
    {
      if( null!=m_dwgViewList &&
          !string.IsNullOrEmpty(viewName))
      {
        DwgView dwgView=(DwgView)GetView(viewName);
        if(null!=dwgView)
        {
          dwgView.RemoveViewDetails();
          m_dwgViewList.Remove(viewName);
        }
      }
      System.GC.KeepAlive(this);
    }

    public virtual void GetdwgRepIdsInView(string viewName, List<ObjectId> dwgRepIds)
    {
      if( null!=m_dwgViewList &&
          !string.IsNullOrEmpty(viewName))
      {
        DwgView dwgView=(DwgView)GetView(viewName);
        if(null!=dwgView)
        {
          dwgView.GetDwgRepIds(dwgRepIds);
        }
      }
      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// The viewport id is read from the renamed view, and the list entry is swapped from the old
    /// name to the new one. An empty new name, or an unknown old name, leaves everything unchanged.
    /// </summary>
    public virtual void RenameView(string strOldViewName, string strNewViewName)
    {
      if(m_dwgViewList!=null && !string.IsNullOrEmpty(strOldViewName))
      {
        DwgView dwgView=(DwgView)GetView(strOldViewName);
        if(null!=dwgView && !string.IsNullOrEmpty(strNewViewName))
        {
          dwgView.Rename(strNewViewName);
          m_dwgViewList.Remove(strOldViewName);
          m_dwgViewList.Add(strNewViewName, dwgView.ViewportId);
        }
      }
      System.GC.KeepAlive(this);
    }

    #endregion

    /// <summary>
    /// Finds a registered sheet by comparing native database pointers, not managed references. If
    /// none matches, it creates a sheet without creating the view list, so a drawing that has no
    /// list gives null.
    /// </summary>
    public static DwgSheet GetSheet(Database database)
    {
      unsafe
      {
        AcDbDatabase* dbPtr=(AcDbDatabase*)database.UnmanagedObject.ToPointer() ;

        foreach(DwgSheet sheet in s_dwgSheets)
        {
          if(dbPtr==(AcDbDatabase*)sheet.DwgDatabase.UnmanagedObject.ToPointer())
          {
            return sheet;
          }
        }
      }

      DwgSheet newSheet=new DwgSheet();
      if(!newSheet.Initialize(database, false))
      {
        newSheet.Close(false);
        newSheet=null;
      }
      else
      {
        s_dwgSheets.Add(newSheet);
      }

      return newSheet;
    }

    /// <summary>
    /// Always makes a new sheet, creating the view list if it is missing, and never checks the
    /// registry for an existing one.
    /// </summary>
    public static DwgSheet NewSheet(Database database)
    {
      DwgSheet newSheet=new DwgSheet();
      if(!newSheet.Initialize(database, true))
      {
        newSheet.Close(false);
        newSheet=null;
      }
      else
      {
        s_dwgSheets.Add(newSheet);
      }

      return newSheet;
    }

    /// <summary>
    /// Opens the file, or reuses the database the sheet already has. It then gets the view list and
    /// subscribes to database destruction. Unlike GetSheet and NewSheet, it does not add the sheet
    /// to the registry.
    /// </summary>
    public bool Load(string dwg2dPathname, bool create)
    {
      bool rval=false;

      if(OpenDwgFile(dwg2dPathname))
      {
        m_dwgName=dwg2dPathname;

        DwgViewList dwgViewList=DwgViewList.GetViewList(m_dwg2dDb, create);
        if(null!=dwgViewList)
        {
          m_dwgViewList=dwgViewList;
          rval=true;

          m_dwg2dDb.DatabaseToBeDestroyed += new EventHandler(databaseToBeDestroyed);
        }
      }

      System.GC.KeepAlive(this);
      return rval;
    }

    /// <summary>
    /// Adopts a database the caller already holds. m_dwg2dWasOpen stays false here. The name,
    /// database and view list are set only when the list is found or created.
    /// </summary>
    public bool Initialize(Database database, bool create)
    {
      m_dwg2dWasOpen=false;

      bool rtVal=false;
      DwgViewList viewList=DwgViewList.GetViewList(database, create);
      if(null != viewList)
      {
        m_dwgViewList=viewList ;
        rtVal=true ;
        m_dwgName = database.Filename ;
        m_dwg2dDb = database;

        database.DatabaseToBeDestroyed += new EventHandler( databaseToBeDestroyed );
      }
      System.GC.KeepAlive(this);
      return rtVal;
    }

    public string Name
    {
      get {return m_dwgName;}
    }

    public static bool Initalize()
    {
      if(s_dwgSheets==null)
      {
        s_dwgSheets=new List<DwgSheet>();
      }
      return true;
    }

    public static void Terminate()
    {
      s_dwgSheets=null;
    }

    public void databaseToBeDestroyed(object sender, EventArgs a)
    {
      s_dwgSheets?.Remove(this);
    }

    /// <summary>
    /// The file is looked up only when the sheet has no database yet. The flag returned by that
    /// lookup decides later whether Close disposes the database.
    /// </summary>
    protected bool OpenDwgFile(string dwg2dPathname)
    {
      if(null==m_dwg2dDb)
      {
        bool wasOpen=false;
        m_dwg2dDb=PnPDwg2dUtil.GetDwgDatabase(dwg2dPathname, true, ref wasOpen);
        m_dwg2dWasOpen=wasOpen;
      }

      bool rtVal=null!=m_dwg2dDb;
      System.GC.KeepAlive(this);
      return rtVal;
    }

    /// <summary>
    /// Reuses the current top transaction when there is one, and otherwise starts its own,
    /// commits it and disposes it afterwards. Once this succeeds, m_bRegistered makes later calls do nothing
    /// except the KeepAlive.
    /// </summary>
    protected void RegisterOrthoApplication()
    {
      if(!m_bRegistered)
      {
        TransactionManager transManager=m_dwg2dDb.TransactionManager;
        Transaction trans=transManager.TopTransaction;
        bool ownTrans=null==trans;

        if(ownTrans)
        {
          trans=transManager.StartTransaction();
        }

        RegAppTable regAppTbl=null;
        try
        {
          ObjectId regAppTblId=m_dwg2dDb.RegAppTableId;
          regAppTbl=(RegAppTable)transManager.GetObject(regAppTblId, OpenMode.ForRead, false);
          if(!regAppTbl.Has(PnPDwg2dUtil.OrthoAppName()))
          {
            RegAppTableRecord regAppTblRec=new RegAppTableRecord();
            regAppTblRec.Name=PnPDwg2dUtil.OrthoAppName() ;
            regAppTbl.UpgradeOpen();
            regAppTbl.Add(regAppTblRec);
            trans.AddNewlyCreatedDBObject(regAppTblRec, true);
            regAppTblRec.Dispose();
          }

          m_bRegistered=true;

          InternalOrthoAnnoUtils.EnlistOrthoDrawing(m_dwg2dDb);
          if(ownTrans)
          {
            trans.Commit();
          }
        }
        catch(System.Exception excp)
        {
          throw excp ;
        }
        finally
        {
          regAppTbl?.Dispose();
          if(ownTrans)
          {
            trans?.Dispose();
          }
        }
      }

      System.GC.KeepAlive(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// This is the shared registry of live sheets that GetSheet searches. It is null after
    /// Terminate until Initalize runs.
    /// </summary>
    static protected List<DwgSheet> s_dwgSheets=new List<DwgSheet>();

    protected string m_dwgName;
    protected Database m_dwg2dDb;
    protected bool m_dwg2dWasOpen;

    protected DwgViewList m_dwgViewList;
    protected bool m_bRegistered;

    static protected string m_dwgViewsName="DwgViews";
  }
}
