/*
 * Typed parameters and the named lists of parameters and properties that the equipment, support
 * and placeholder types keep. A parameter is a property with a type: "d" and "d0" are lengths,
 * "a" an angle, "s" a string. Lists look entries up by name, copy deeply, make and merge templates
 * like their entries, and XmlSerializer fills them as collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.ACPUtils
{
  [Serializable]
  [XmlType("ParameterInfo", IncludeInSchema = false)]
  public class ParameterInfo : PropertyInfo
  {
    protected string m_Type;

    public ParameterInfo(ParameterInfo other)
      : base(other)
    {
      m_Type = other.m_Type;
    }

    /// <summary>
    /// The unit and range texts are not kept: nothing reads them.
    /// </summary>
    public ParameterInfo(string name, string displayName, string type, string unit, string defaultValue, string tooltip, string range)
      : base(name, displayName, defaultValue, tooltip)
    {
      m_Type = type;
    }

    public ParameterInfo()
    {
    }

    [XmlAttribute]
    public string Type
    {
      get { return m_Type; }
      set { m_Type = value; }
    }

    /// <summary>
    /// The value under the name the equipment code writes it by; it is Value itself.
    /// </summary>
    public string Data
    {
      get { return Value; }
      set { Value = value; }
    }

    public override object Clone()
    {
      return new ParameterInfo(this);
    }

    public ParameterInfo MakeTemplate()
    {
      return new ParameterInfo(m_Name, null, m_Type, null, this.Value, null, null);
    }

    public void MergeTemplate(ParameterInfo tmplt)
    {
      base.MergeTemplate(tmplt);
      m_Type = tmplt.m_Type;
    }

    /// <summary>
    /// Multiplies a length ("d" or "d0") and its default by the factor; other types and text that
    /// is not a number stay as they are.
    /// </summary>
    public void Scale(double scale)
    {
      if (m_Type != "d" && m_Type != "d0")
        return;
      m_DefaultValue = ScaleText(m_DefaultValue, scale);
      m_Value = ScaleText(m_Value, scale);
    }

    private static string ScaleText(string text, double scale)
    {
      double d;
      if (text == null || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return text;
      return (d * scale).ToString("R", CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// A list of named entries; the string indexer gives the first entry of that name, or null.
  /// </summary>
  [Serializable]
  public class NamedList<T> : List<T>, ICloneable where T : PropertyInfo
  {
    public T this[string name]
    {
      get { return this.Find(p => p.Name == name); }
    }

    public object Clone()
    {
      NamedList<T> copy = (NamedList<T>) Activator.CreateInstance(GetType());
      foreach (T p in this)
        copy.Add((T) p.Clone());
      return copy;
    }

    /// <summary>
    /// Entries are joined as name=value pairs with commas: "D=10,L=100".
    /// </summary>
    public override string ToString()
    {
      return string.Join(",", this.ConvertAll(p => p.Name + "=" + p.Value));
    }

    protected TList Template<TList>(Func<T, PropertyInfo> makeTemplate) where TList : NamedList<T>, new()
    {
      TList t = new TList();
      foreach (T p in this)
        t.Add((T) makeTemplate(p));
      return t;
    }

    /// <summary>
    /// Entries of the template's names take its defaults; template entries this list lacks are
    /// added.
    /// </summary>
    protected void Merge(NamedList<T> tmplt, Action<T, T> mergeTemplate)
    {
      foreach (T tp in tmplt)
      {
        T p = this[tp.Name];
        if (p == null)
          Add((T) tp.Clone());
        else
          mergeTemplate(p, tp);
      }
    }
  }

  [Serializable]
  [XmlType("ParameterList", IncludeInSchema = false)]
  public class ParameterList : NamedList<ParameterInfo>
  {
    public ParameterList MakeTemplate()
    {
      return Template<ParameterList>(p => p.MakeTemplate());
    }

    public void MergeTemplate(ParameterList tmplt)
    {
      Merge(tmplt, (p, tp) => p.MergeTemplate(tp));
    }

    public void Scale(double scale)
    {
      foreach (ParameterInfo p in this)
        p.Scale(scale);
    }
  }

  [Serializable]
  [XmlType("PropertyList", IncludeInSchema = false)]
  public class PropertyList : NamedList<PropertyInfo>
  {
    public PropertyList MakeTemplate()
    {
      return Template<PropertyList>(p => p.MakeTemplate());
    }

    public void MergeTemplate(PropertyList tmplt)
    {
      Merge(tmplt, (p, tp) => p.MergeTemplate(tp));
    }
  }
}
