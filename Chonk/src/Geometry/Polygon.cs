/*
 * Holds a mutable list of 3D points treated as a closed polygon, with the last point joined back
 * to the first. It offers measurements (area, winding, interior angles, bounding box), a ray-cast
 * point-in-polygon test, and edits that reorder, simplify, transform or flatten the points. Area
 * and Contains2D use only X and Y. IsClockwise is shared by MakeCCW and the angle methods, so
 * angles come out as interior angles whichever way the points run. Reverse, Transform and
 * ProjectXY change the Points list in place, RemoveRedundantVertices swaps in a new list, and
 * DeepCopy and CreateShiftAndReflectionVariants return new polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Utils;

namespace Chonk.Geometry
{
    public class Polygon
    {
        public List<Point3d> Points { get; set; }

        public Polygon(List<Point3d> points)
        {
            Points = points;
        }

        public double Area()
        {
            // Ensure there are enough points to form a polygon
            if (Points == null || Points.Count < 3)
            {
                return 0;
            }

            // Works on a copy so that dropping a repeated closing point leaves Points untouched; a
            // last point within 1e-9 of the first (squared distance under 1e-18) counts as that
            // duplicate.
            List<Point3d> points = new List<Point3d>(Points);
            if (points.Count > 2)
            {
                if (points[0].DistanceToSquared(points[points.Count - 1]) < 1e-18)
                {
                    points.RemoveAt(points.Count - 1);
                }
            }

            // Removing the duplicate can leave only two points, which enclose no area.
            if (points.Count < 3)
            {
                return 0;
            }

            // Parameters on WorldXY are the X and Y coordinates, so Z plays no part in the area.
            var plane = Plane.WorldXY;
            var N = points.Count;
            var u = new double[N];
            var v = new double[N];
            for (int i = 0; i < N; i++)
            {
                plane.ClosestParameter(points[i], out u[i], out v[i]);
            }



            // Shoelace sum over every edge including last-to-first: for (0,0),(1,0),(1,1),(0,1)
            // the terms are 0, 1, 1, 0, giving 2 and an area of 1; the absolute value makes the
            // result independent of winding.
            double area = 0.0;
            for (int i = 0; i < N; i++)
            {
                int j = (i + 1) % N;
                area += (u[i] * v[j]) - (u[j] * v[i]);
            }

            return Math.Abs(0.5 * area);
        }

        /// <summary>
        /// Lazily yields one edge per point, the last running from the final point back to the
        /// first, so a list that already repeats its first point gives a zero-length closing edge;
        /// Points is read during enumeration, not at the call.
        /// </summary>
        public IEnumerable<Line> Explode()
        {
            for (var i = 0; i < Points.Count; i++)
            {
                yield return new Line(Points[i], Points[(i + 1) % Points.Count]);
            }
        }

        // The function that checks if a point is inside or outside
        public bool Contains2D(Point3d point)
        {
            // Casts a ray from the point toward +X and flips the flag at each edge it crosses; the
            // Y test passes only when an edge's endpoints lie on opposite sides of point.Y, so the
            // divisor below is never zero and horizontal edges are skipped.
            bool inside = false;

            // Loop through the edges of the polygon
            for (int i = 0, j = Points.Count - 1; i < Points.Count; j = i++)
            {
                // Check if point is in range of edge across y axis
                if (Points[i].Y > point.Y != Points[j].Y > point.Y)
                {
                    // Calculate the x-coordinate point of intersection with our poly's line
                    double intersectX = (Points[j].X - Points[i].X) * (point.Y - Points[i].Y) /
                                        (Points[j].Y - Points[i].Y) + Points[i].X;

                    // Check if intersect point is to right of our point
                    // If is odd number of times, it is inside the polygon
                    if (point.X < intersectX)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        public void MakeCCW()
        {
            // Reverses only when the winding test reports clockwise, so a second call changes
            // nothing.
            if (IsClockwise())
                Reverse();
        }

        public void Reverse()
        {
            Points.Reverse();
        }

        public bool IsClockwise()
        {
            // Sums (x2 - x1)(y2 + y1) per edge; a positive sum means clockwise with Y up. For
            // (0,0),(1,0),(1,1),(0,1) the only non-zero term is (0 - 1)(1 + 1) = -2, so that
            // square is counterclockwise. An empty list sums to 0 and is reported as not
            // clockwise.
            double sum = 0.0;
            for (int i = 0; i < Points.Count; i++)
            {
                Point3d v1 = Points[i];
                Point3d v2 = Points.Next(i);
                sum += (v2.X - v1.X) * (v2.Y + v1.Y);
            }

            return sum > 0;
        }

        public IEnumerable<Polygon> CreateShiftAndReflectionVariants()
        {
            // Returns 2N polygons: first the N rotations, each starting at a different vertex,
            // then each rotation reversed, so every starting vertex is offered in both windings.
            List<Polygon> shiftedPolygons = new List<Polygon>();
            List<Polygon> reflectedPolygons = new List<Polygon>();

            for (int i = 0; i < Points.Count; i++)
            {
                var shiftedPoints = GetShiftedPoints(i).ToList();
                shiftedPolygons.Add(new Polygon(shiftedPoints));

                var reflectedPoints = new List<Point3d>(shiftedPoints);
                reflectedPoints.Reverse();
                reflectedPolygons.Add(new Polygon(reflectedPoints));
            }

            return shiftedPolygons.Concat(reflectedPolygons);
        }

        public IEnumerable<Point3d> GetShiftedPoints(int shift)
        {
            // Adding Count lets a shift of -1 start at the last point (Count 4 gives index 3); an
            // empty Points list makes the modulo throw DivideByZeroException.
            var index = (Points.Count + shift) % Points.Count;
            var skip = Points.Skip(index);
            var take = Points.Take(index);

            return skip.Concat(take);
        }

        public double[] GetInteriorAngles()
        {
            var indexes = Enumerable.Range(0, Points.Count);
            // One angle per vertex, in point order.
            return indexes.Select(GetInteriorAngleAtPointIndex).ToArray();
        }

        public double GetInteriorAngleAtPointIndex(int i)
        {
            var before = Points.Prev(i);
            var point = Points[i];
            var next = Points.Next(i);
            var v1 = next - point;
            var v2 = before - point;
            // Rotation about +Z from the edge toward the next point to the edge toward the
            // previous one; on a counterclockwise square at (0,0), v1 = (1,0) and v2 = (0,1) give
            // pi/2.
            var rotationAngle = Vector3d.VectorAngle(v1, v2, Vector3d.ZAxis);

            // For clockwise polygons that rotation measures the exterior side, so it is taken from
            // 2*pi; the winding is recomputed for every vertex.
            if (IsClockwise())
            {
                return 2 * Math.PI - rotationAngle;
            }

            return rotationAngle;
        }

        public Polygon DeepCopy()
        {
            // Point3d is a value type, so the new list shares no points with this polygon.
            return new Polygon(Points.Select(a => new Point3d(a.X, a.Y, a.Z)).ToList());
        }

        public void RemoveRedundantVertices()
        {
            // Keeps a vertex only when its incoming and outgoing directions are not parallel
            // within 1e-6; IsParallelTo returns 1 or -1 for parallel or antiparallel, so both
            // straight-through vertices and back-tracking spikes are dropped. Neighbours come from
            // the original list, so earlier removals do not affect later decisions.
            double parallelTolerance = 1e-6;
            var keptPoints = new List<Point3d>(); //Collinearity removal
            for (int i = 0; i < Points.Count; i++)
            {
                Point3d before = Points.Prev(i);
                Point3d cur = Points[i];
                Point3d after = Points.Next(i);
                Vector3d v1 = cur - before;
                Vector3d v2 = after - cur;
                v1.Unitize();
                v2.Unitize();
                if (v1.IsParallelTo(v2, parallelTolerance) == 0)
                {
                    keptPoints.Add(cur);
                }
            }

            // Replaces the list rather than editing it, so other holders of the old list keep the
            // old points.
            Points = keptPoints;
        }

        public void Transform(Transform transform)
        {
            for (var i = 0; i < Points.Count; i++)
            {
                // Point3d is a struct, so each transformed point has to be written back into the
                // list.
                Points[i] = transform * Points[i];
            }
        }

        public BoundingBox GetBoundingBox()
        {
            return new BoundingBox(Points);
        }

        public void ProjectXY()
        {
            for (var i = 0; i < Points.Count; i++)
            {
                // Rebuilds each point with Z set to 0, written back for the same reason.
                Points[i] = new Point3d(Points[i].X, Points[i].Y, 0);
            }
        }
    }
}
