/*
 * Describes named settings. BaseInfo holds a name, a display label, a tooltip and a Tag flag that
 * is excluded from XML. PropertyInfo adds a value that reads through to a default while unset.
 * Hiding is stored in the label itself as the marker ".hidden", which is set by Hide or by
 * assigning a Name that starts with a dot. Equality, hashing and ordering look only at the name.
 * Templates keep the name and, for properties, the current effective value as the new default, and
 * MergeTemplate copies a template's default back in.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.ACPUtils
{
  /// <summary>
  /// A base class for basic info.
  /// </summary>
  [Serializable]
  [XmlType("BaseInfo", IncludeInSchema = false)]
  public class BaseInfo : ICloneable, IComparable
  {
    protected string m_Name;

    /// <summary>
    /// IsHidden, Hide and the Name setter all depend on this exact marker string, and ToString
    /// returns the marker as the label while the item is hidden.
    /// </summary>
    protected string m_DisplayName; // hidden if equal to ".hidden"

    protected string m_Tooltip;

    protected bool m_Tag;

    public BaseInfo(BaseInfo other)
    {
      m_Name = other.m_Name;
      bool hidden = this.IsHidden();
      m_DisplayName = other.m_DisplayName;
      m_Tooltip = other.m_Tooltip;
      if (!hidden)
        return;
      m_DisplayName = ".hidden";
    }

    public BaseInfo(string name, string displayName, string toolTip)
    {
      m_Name = name;
      m_DisplayName = displayName;
      m_Tooltip = toolTip;
    }

    public BaseInfo()
    {
    }

    /// <summary>
    /// A null or empty label falls back to the name: label "" with name "Size" yields "Size".
    /// </summary>
    public override string ToString()
    {
      if (m_DisplayName != null && m_DisplayName.Length > 0)
      {
        GC.KeepAlive(this);
        return m_DisplayName;
      }
      return m_Name;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool Equals(object o)
    {
      // IsInstanceOfType accepts this type or a subclass, and null gives false; labels and
      // tooltips play no part, so two items with the same name but different labels are equal.
      if (this.GetType().IsInstanceOfType(o))
      {
        bool sameName = ((BaseInfo) o).m_Name.Equals(m_Name);
        GC.KeepAlive(this);
        return sameName;
      }
      GC.KeepAlive(this);
      return false;
    }

    public override int GetHashCode()
    {
      // Hashes only the name so that it stays consistent with Equals.
      int hashCode = m_Name.GetHashCode();
      GC.KeepAlive(this);
      return hashCode;
    }

    public virtual int CompareTo(object o)
    {
      // Null and objects outside this type give -1 instead of throwing.
      if (this.GetType().IsInstanceOfType(o))
      {
        int order = m_Name.CompareTo(((BaseInfo) o).m_Name);
        GC.KeepAlive(this);
        return order;
      }
      GC.KeepAlive(this);
      return -1;
    }

    public virtual object Clone()
    {
      return new BaseInfo(this);
    }

    public BaseInfo MakeTemplate()
    {
      // Only the name survives, and the label and tooltip are left null.
      return new BaseInfo(m_Name, null, null);
    }

    public void MergeTemplate(BaseInfo tmplt)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsHidden()
    {
      int hidden;
      if (m_DisplayName != null && m_DisplayName.Equals(".hidden"))
        hidden = 1;
      else
        hidden = 0;
      GC.KeepAlive(this);
      return hidden != 0;
    }

    public void Hide()
    {
      m_DisplayName = ".hidden";
    }

    [XmlAttribute]
    public string Name
    {
      get
      {
        return m_Name;
      }
      set
      {
        // A leading dot marks the item hidden and replaces any label: ".Size" stores the name
        // "Size" and the label ".hidden".
        if (value.StartsWith("."))
        {
          m_Name = value.Substring(1);
          m_DisplayName = ".hidden";
        }
        else
          m_Name = value;
      }
    }

    public string DisplayName
    {
      get
      {
        return m_DisplayName;
      }
      set
      {
        m_DisplayName = value;
      }
    }

    public string Tooltip
    {
      get
      {
        return m_Tooltip;
      }
      set
      {
        m_Tooltip = value;
      }
    }

    [XmlIgnore]
    public bool Tag
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return m_Tag;
      }
      [param: MarshalAs(UnmanagedType.U1)]
      set
      {
        m_Tag = value;
      }
    }
  }

  /// <summary>
  /// PropertyInfo class.
  /// </summary>
  [Serializable]
  [XmlType("PropertyInfo", IncludeInSchema = false)]
  public class PropertyInfo : BaseInfo
  {
    /// <summary>
    /// While this is null, Value reads DefaultValue, and assigning null to Value restores that
    /// fallback.
    /// </summary>
    protected string m_Value; // null == default value

    protected string m_DefaultValue;

    public PropertyInfo(PropertyInfo other)
      : base(other)
    {
      m_Value = other.m_Value;
      m_DefaultValue = other.m_DefaultValue;
    }

    public PropertyInfo(string name, string displayName, string defaultValue, string tooltip)
      : base(name, displayName, tooltip)
    {
      m_DefaultValue = defaultValue;
    }

    public PropertyInfo()
    {
    }

    [XmlIgnore]
    [XmlAttribute]
    public string Value
    {
      get
      {
        if (m_Value == null)
          return m_DefaultValue;
        return m_Value;
      }
      set
      {
        m_Value = value;
      }
    }

    [XmlAttribute]
    public string DefaultValue
    {
      get
      {
        return m_DefaultValue;
      }
      set
      {
        m_DefaultValue = value;
      }
    }

    public string DefaultValueLocal
    {
      get
      {
        return null;
      }
      set
      {
        m_DefaultValue = value;
      }
    }

    public override object Clone()
    {
      return new PropertyInfo(this);
    }

    public PropertyInfo MakeTemplate()
    {
      // The current effective value becomes the template's default: Value "10" over default "5"
      // gives a template default of "10".
      return new PropertyInfo(m_Name, null, this.Value, null);
    }

    public void MergeTemplate(PropertyInfo tmplt)
    {
      // Both the default and the explicit value take the template's default, so Value equals it
      // afterwards even if a value had been set before.
      string defaultValue = tmplt.m_DefaultValue;
      m_DefaultValue = defaultValue;
      m_Value = defaultValue;
    }
  }
}
