/*
 * Enumerates the Dwg2dEntity items of a drawing set through an underlying enumerator held boxed as
 * a ValueType. GetCurrent simply returns Current. Reset and the protected Dispose do nothing here.
 * The public Dispose runs the protected one with true and then suppresses finalization.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.ComponentObject;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnPBase;
using Autodesk.ZenlaTro.PnPObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class DwgSetContentsEnumerator : IEnumerator<Dwg2dEntity>
{
	private ValueType m_entityToEntityDataEnum;

	/// <summary>
	/// Boxing as ValueType copies the struct, so this box holds the enumerator's state from here
	/// on.
	/// </summary>
	internal DwgSetContentsEnumerator(ValueType entityToEntityDataEnum)
	{
		this.m_entityToEntityDataEnum = entityToEntityDataEnum;
	}

	public virtual void Reset()
	{
	}

	internal virtual object GetCurrent()
	{
		return Current;
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}
