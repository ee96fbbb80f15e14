/*
 * A Shape subclass carrying a center point, a solid brush and a Path as plain CLR properties
 * rather than dependency properties; its defining geometry is Geometry.Empty, so the shape itself
 * draws nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolveRex.CustomControls
{
    public class CustomArc : Shape
    {

        public CustomArc()
        {
        }

        public Point PathCenter
        {
            get;set;
        }

        public SolidColorBrush PathColor
        {
            get; set;
        }

        public Path PathData
        {
            get; set;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                return Geometry.Empty;
            }
        }
    }
}
