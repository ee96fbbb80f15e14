using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolveRex.View.Adorners
{
    /// <summary>
    /// Ghost of a dragged element: a scaled, translucent picture of it, drawn in the adorner layer
    /// at Position (layer coordinates). With dragEvent true Position is the ghost's top-left corner
    /// (the drag behavior centres it itself); with dragEvent false Position is its centre.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly Brush picture;
        private readonly double scale;
        private readonly bool dragEvent;
        private Point position;

        public DragAdorner(UIElement owner, double scale, double opacity, bool dragEvent)
            : base(owner)
        {
            this.scale = scale;
            this.dragEvent = dragEvent;
            this.IsHitTestVisible = false;
            this.Opacity = opacity;

            // The picture is taken now, since callers hide the owner (Opacity 0) while it is dragged.
            Size size = owner.RenderSize;
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(size.Width)), Math.Max(1, (int)Math.Ceiling(size.Height)), 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(owner), null, new Rect(size));
            }
            bitmap.Render(visual);
            bitmap.Freeze();
            this.picture = new ImageBrush(bitmap);
        }

        /// <summary>
        /// Where the ghost stands in the adorner layer.
        /// </summary>
        public Point Position
        {
            get { return this.position; }
            set
            {
                this.position = value;
                (VisualTreeHelper.GetParent(this) as AdornerLayer)?.Update(this.AdornedElement);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(this.AdornedElement.RenderSize.Width * this.scale, this.AdornedElement.RenderSize.Height * this.scale);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(this.picture, null, new Rect(this.RenderSize));
        }

        /// <summary>
        /// Places the ghost at Position in the layer, whatever the owner's own place.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            double x = this.position.X;
            double y = this.position.Y;
            if (!this.dragEvent)
            {
                x -= this.RenderSize.Width / 2;
                y -= this.RenderSize.Height / 2;
            }
            return new TranslateTransform(x, y);
        }
    }
}
