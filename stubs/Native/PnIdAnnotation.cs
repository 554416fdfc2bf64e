// Stand-in for the native P&ID annotation: text in the drawing that shows one property of the P&ID
// object it annotates, as the drawing last got it from the project data.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

public class PnIdAnnotation : Entity
{
    private ObjectId m_annotatedId;
    private string m_propertyName;
    private string m_textString = "";
    private Point3d m_position;
    private double m_height = 2.5;

    public ObjectId AnnotatedId
    {
        get => m_annotatedId;
        set => SetField(ref m_annotatedId, value);
    }

    public string PropertyName
    {
        get => m_propertyName;
        set => SetField(ref m_propertyName, value);
    }

    public string TextString
    {
        get => m_textString;
        set => SetField(ref m_textString, value);
    }

    public Point3d Position
    {
        get => m_position;
        set => SetField(ref m_position, value);
    }

    public double Height
    {
        get => m_height;
        set => SetField(ref m_height, value);
    }
}
