/*
 * A border drawn as a callout: with a beak placed on one side, the body leaves a band of BeakSize
 * on that side and a triangle from the body reaches the middle of that edge; with no beak it is a
 * plain border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.Windows
{
    /// <summary>
    /// Draws a border as a speech-bubble callout whose beak points to one side. The Beak dependency
    /// property decides the shape. OnRender either hands off to the normal border drawing or joins
    /// a rounded body rectangle and a triangular beak into one geometry. That geometry is filled
    /// with Background and outlined with BorderBrush.
    /// </summary>
    public enum BeakPlacement
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }

    public class BeakyBorder : Border
    {
        public const double BeakSize = 12.0;

        /// <summary>
        /// AffectsRender makes every change of Beak run OnRender again, so moving the beak redraws
        /// the border.
        /// </summary>
        public static readonly DependencyProperty BeakProperty = DependencyProperty.Register("Beak", typeof(BeakPlacement), typeof(BeakyBorder),
            new FrameworkPropertyMetadata(BeakPlacement.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public BeakPlacement Beak
        {
            get { return (BeakPlacement)this.GetValue(BeakyBorder.BeakProperty); }
            set { this.SetValue(BeakyBorder.BeakProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (this.Beak == BeakPlacement.None)
            {
                base.OnRender(dc);
                return;
            }
            double w = this.ActualWidth;
            double h = this.ActualHeight;
            double s = BeakyBorder.BeakSize;
            Rect body;
            Point tip, a, b;
            switch (this.Beak)
            {
                case BeakPlacement.Left:
                    // Math.Max keeps the body size from going negative when the control is smaller
                    // than BeakSize, for example a width of 8 gives a body width of 0.
                    body = new Rect(s, 0.0, Math.Max(0.0, w - s), h);
                    // The beak's base is 2 × BeakSize tall and centred on the edge, for example h
                    // = 100 gives a at (12, 38), tip at (0, 50) and b at (12, 62).
                    tip = new Point(0.0, h / 2.0); a = new Point(s, h / 2.0 - s); b = new Point(s, h / 2.0 + s);
                    break;
                case BeakPlacement.Right:
                    body = new Rect(0.0, 0.0, Math.Max(0.0, w - s), h);
                    tip = new Point(w, h / 2.0); a = new Point(w - s, h / 2.0 - s); b = new Point(w - s, h / 2.0 + s);
                    break;
                case BeakPlacement.Top:
                    body = new Rect(0.0, s, w, Math.Max(0.0, h - s));
                    tip = new Point(w / 2.0, 0.0); a = new Point(w / 2.0 - s, s); b = new Point(w / 2.0 + s, s);
                    break;
                // This case handles Bottom, because None returned earlier.
                default:
                    body = new Rect(0.0, 0.0, w, Math.Max(0.0, h - s));
                    tip = new Point(w / 2.0, h); a = new Point(w / 2.0 - s, h - s); b = new Point(w / 2.0 + s, h - s);
                    break;
            }
            PathFigure beak = new PathFigure(a, new PathSegment[] { new LineSegment(tip, true), new LineSegment(b, true) }, true);
            // Only the top-left radius and the left thickness are read, and they apply to every
            // corner and the whole outline.
            double radius = this.CornerRadius.TopLeft;
            // The union merges the two shapes into one outline, so no line is drawn where the beak
            // meets the body.
            Geometry shape = new CombinedGeometry(GeometryCombineMode.Union, new RectangleGeometry(body, radius, radius),
                new PathGeometry(new PathFigure[] { beak }));
            dc.DrawGeometry(this.Background, new Pen(this.BorderBrush, this.BorderThickness.Left), shape);
        }
    }
}
