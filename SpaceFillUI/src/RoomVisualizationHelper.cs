/*
 * Turns room polygons into WPF shapes on a canvas. Callers compute a uniform scale from the
 * polygon bounds and the canvas size. They then compute an offset that centres the scaled bounds,
 * and pass both to DrawPolygon. DrawPolygon maps each point and flips Y, because canvas Y grows
 * downward.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Chonk.Geometry;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace SpaceFillUI
{
    public static class RoomVisualizationHelper
    {
        public static Polygon TransformPolygon(Polygon polygon, Rhino.Geometry.Transform transform)
        {
            return new Polygon(
                polygon.Points.Select(p =>
                {
                    // Each point is copied into a new Point3d before transforming, so the input
                    // polygon's points are left unchanged.
                    var transformedPoint = new Point3d(p);
                    transformedPoint.Transform(transform);
                    return transformedPoint;
                }).ToList()
            );
        }

        public static double CalculateScale((double minX, double minY, double maxX, double maxY) bounds, 
            double canvasWidth, double canvasHeight)
        {
            // Uses a default margin of 20 units on each side.
            return CalculateScale(bounds, canvasWidth, canvasHeight, 20);
        }

        public static double CalculateScale((double minX, double minY, double maxX, double maxY) bounds, 
            double canvasWidth, double canvasHeight, double padding)
        {
            double boundsWidth = bounds.maxX - bounds.minX;
            double boundsHeight = bounds.maxY - bounds.minY;
            // Degenerate bounds, such as a single point or a vertical line, would divide by zero,
            // so scale falls back to 1.
            if (boundsWidth <= 0 || boundsHeight <= 0) return 1.0;

            double scaleX = (canvasWidth - 2 * padding) / boundsWidth;
            double scaleY = (canvasHeight - 2 * padding) / boundsHeight;
            // Taking the smaller factor keeps the aspect ratio and fits both axes: bounds 100x50
            // on a 240x240 canvas give scaleX 200/100=2 and scaleY 200/50=4, so 2 is used.
            return Math.Min(scaleX, scaleY);
        }

        public static (double offsetX, double offsetY) CalculateOffset(
            (double minX, double minY, double maxX, double maxY) bounds, 
            double canvasWidth, 
            double canvasHeight, 
            double scale)
        {
            double boundsWidth = bounds.maxX - bounds.minX;
            double boundsHeight = bounds.maxY - bounds.minY;
            double scaledBoundsWidth = boundsWidth * scale;
            double scaledBoundsHeight = boundsHeight * scale;

            // Centres the scaled bounds and shifts minX to the origin: with scale 2, width 100,
            // minX 10 and canvas 240, offsetX = (240-200)/2 - 20 = 0.
            double offsetX = (canvasWidth - scaledBoundsWidth) / 2 - bounds.minX * scale;
            double offsetY = (canvasHeight - scaledBoundsHeight) / 2 - bounds.minY * scale;

            return (offsetX, offsetY);
        }

        public static void DrawPolygon(
            Canvas canvas, 
            Polygon polygon, 
            double scale, 
            (double offsetX, double offsetY) offset, 
            Brush brush, 
            double strokeThickness)
        {
            // Null polygons or polygons with fewer than two points draw nothing.
            if (polygon?.Points == null || polygon.Points.Count < 2) return;

            var shape = new System.Windows.Shapes.Polygon
            {
                Stroke = brush,
                StrokeThickness = strokeThickness,
                StrokeLineJoin = PenLineJoin.Round,
                Fill = Brushes.Transparent
            };

            var points = new PointCollection();
            foreach (var point in polygon.Points)
            {
                double x = point.X * scale + offset.offsetX;
                // Flips Y against the canvas's current ActualHeight, which is 0 before layout, so
                // drawing should happen after the canvas is measured.
                double y = canvas.ActualHeight - (point.Y * scale + offset.offsetY);
                points.Add(new System.Windows.Point(x, y));
            }

            shape.Points = points;
            canvas.Children.Add(shape);
        }
    }
} 
