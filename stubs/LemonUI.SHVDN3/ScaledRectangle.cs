// Stand-in for LemonUI (LemonUI.SHVDN3): the rectangle used as a menu banner; only its color is kept, nothing is drawn.
using System.Drawing;

namespace LemonUI.Elements
{
	public class ScaledRectangle
	{
		public ScaledRectangle(PointF position, SizeF size)
		{
		}

		public Color Color { get; set; }
	}
}
