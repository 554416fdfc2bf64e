/*
 * A P&ID line segment: a run of vertices drawn with a line style. AddVertexAt and StyleID build it
 * before LineSegmentAdder puts it into the drawing.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public class LineSegment : PnIdLineSegment
{
}
