/*
 * Enumerates a sheet's views by position. Each step re-reads the view count, and Current builds a
 * new view with GetView(index). Views added or removed during enumeration therefore shift what
 * comes next. For example, with three views, MoveNext returns true three times and false on the
 * fourth call.
 */
using System;
using System.Collections.Generic;

using Autodesk.ZenlaTro.Drawings2d;

public class SheetViewEnumerator : IEnumerator<IDwgView>
{
  internal SheetViewEnumerator(IDwgSheet sheet)
  {
    m_sheet=sheet;
    m_index=-1;
  }

  #region IEnumerator1
  /// <summary>
  /// Throws InvalidOperationException before the first MoveNext, and also once the index has passed
  /// the current view count.
  /// </summary>
  public virtual IDwgView Current
  {
    get
    {
      int locIndex=m_index;
      if(locIndex>=0)
      {
        uint locNumViews=m_sheet.NumViews;
        if(locIndex<locNumViews)
        {
          IDwgView current_view=m_sheet.GetView((uint)locIndex);
          System.GC.KeepAlive(this);
          return current_view;
        }
      }
      throw new InvalidOperationException();
    }
  }

  public virtual bool MoveNext()
  {
    ++m_index;
    bool rtVal=m_index<m_sheet.NumViews;
    System.GC.KeepAlive(this);
    return rtVal;
  }

  public virtual void Reset()
  {
    m_index=-1;
  }
  #endregion

  #region IEnumerator

  object System.Collections.IEnumerator.Current
  {
      get { return Current; }
  }

  #endregion

  protected virtual void Dispose(bool disposing)
  {
  }

  public void Dispose()
  {
    Dispose(true);
    System.GC.SuppressFinalize(this);
    System.GC.KeepAlive(this);
  }

  public IDwgSheet m_sheet;
  public int m_index;
}
