/*
 * The other half of DwgSetContentsEnumerator: it steps and reads the boxed enumerator through its
 * interfaces, so the box itself advances.
 */
using System.Collections;
using System.Collections.Generic;

using Autodesk.ZenlaTro.Drawings2d;

internal partial class DwgSetContentsEnumerator
{
	public Dwg2dEntity Current
	{
		get { return ((IEnumerator<KeyValuePair<Dwg2dEntity, DwgSetContents.EntityData>>)m_entityToEntityDataEnum).Current.Key; }
	}

	object IEnumerator.Current
	{
		get { return GetCurrent(); }
	}

	public bool MoveNext()
	{
		return ((IEnumerator)m_entityToEntityDataEnum).MoveNext();
	}
}
