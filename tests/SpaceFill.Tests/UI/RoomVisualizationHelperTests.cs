/*
 * Checks that RoomVisualizationHelper fits a 10-by-5 outline into a 240-by-140 canvas, and that
 * transforming a polygon returns a moved copy.
 */
using Chonk.Geometry;
using Rhino.Geometry;
using SpaceFillUI;
using Xunit;

namespace SpaceFill.Tests.UI;

public class RoomVisualizationHelperTests
{
	[Fact]
	public void ScaleOffsetAndTransformFitTheOutlineIntoTheCanvas()
	{
		// Read as minX, minY, maxX, maxY, giving a 10-by-5 outline.
		var bounds = (2.0, 1.0, 12.0, 6.0);
		double scale = RoomVisualizationHelper.CalculateScale(bounds, 240, 140);
		Assert.Equal(20, scale, 9);
		// The tighter axis wins: a tall canvas is limited by the width.
		Assert.Equal(10, RoomVisualizationHelper.CalculateScale(bounds, 140, 400), 9);
		// Degenerate bounds would divide by zero.
		Assert.Equal(1, RoomVisualizationHelper.CalculateScale((0.0, 0.0, 0.0, 5.0), 240, 140));

		var (offsetX, offsetY) = RoomVisualizationHelper.CalculateOffset(bounds, 240, 140, scale);
		// With scale 20, the outline sits 20 units inside every canvas edge: x runs 20 to 220 and
		// y runs 20 to 120.
		Assert.Equal(20, 2 * scale + offsetX, 9);
		Assert.Equal(220, 12 * scale + offsetX, 9);
		Assert.Equal(120, 6 * scale + offsetY, 9);
		Assert.Equal(20, 1 * scale + offsetY, 9);

		var square = new Polygon(new List<Point3d> { new(0, 0, 0), new(1, 0, 0), new(1, 1, 0), new(0, 1, 0) });
		var moved = RoomVisualizationHelper.TransformPolygon(square, Transform.Translation(5, 0, 0));
		Assert.Equal(new Point3d(6, 1, 0), moved.Points[2]);
		// The source square keeps its point, so TransformPolygon must not move it in place.
		Assert.Equal(new Point3d(1, 1, 0), square.Points[2]);
	}
}
