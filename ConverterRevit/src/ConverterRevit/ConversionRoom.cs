/*
 * Converts Revit rooms in two ways. DocumentGeometry produces a single marker point at the average
 * of all boundary-segment end points, read at the finish face. It attaches the room name, loop
 * count, segment count and the ratio of longest to shortest polyline segment as data.
 * GetGeometryFromRoom instead reads boundaries at wall centers and returns the largest-area loop
 * as the outer polygon, with the other loops as holes. Both helpers build each loop from the start
 * point of every segment only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using Rhino.Geometry;
using Autodesk.Revit.DB;

namespace ConverterRevit;

public class ConversionRoom
{
    public static IDocumentGeometry DocumentGeometry(Room room, double zOffset = 0)
    {
        var boundaryOptions = new SpatialElementBoundaryOptions()
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
        };
        IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(boundaryOptions);
        
        var polylines = boundarySegments.Select(segments => ConvertToPolyline(segments));

        var endPoints = boundarySegments.SelectMany(e => e)
            .Select(e => e.GetCurve())
            .SelectMany(e => new Autodesk.Revit.DB.XYZ[] { e.GetEndPoint(0), e.GetEndPoint(1) })
            .Select(x => Utils.ToRhino3dmPoint(x, zOffset))
            .ToArray();
        
        // Each segment contributes both end points, so every shared corner is counted twice: a
        // square loop gives 8 points whose average is still its center. With no segments the
        // marker falls back to the origin.
        var averagePoint = endPoints.Length > 0 ? new Point3d(endPoints.Average(e => e.X), endPoints.Average(e => e.Y), endPoints.Average(e => e.Z)) : new Point3d(0,0,0);
        
        var point3D = Utils.ToRhino3dmPoint(new Autodesk.Revit.DB.XYZ(averagePoint.X, averagePoint.Y, averagePoint.Z));

        var points = new Point3d[] { point3D };

        var id = ConversionElementId.ToGuid(room.Id);
        var documentGeometry = new DocumentGeometryPoint(points, id);

        var name = room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
        
        var polyCount = boundarySegments.Count.ToString();
        var segCount = boundarySegments.Sum(e => e.Count).ToString();
        
        var segments = polylines.SelectMany(e => e.GetSegments());
        // The closing edge added by ConvertToPolyline counts too; a 4 by 2 rectangle has segments
        // 4, 2, 4 and 2, giving "2.00", and a room with no segments gets 1.
        var lineRatio = (segments.Any()) ? segments.Max(e => e.Length) / segments.Min(e => e.Length) : 1 ;
        var segmentLengthRatio = lineRatio.ToString("F2");
        
        documentGeometry.Data = new Dictionary<string, string>()
        {
            {"Name", name},
            {"Polygon Count", polyCount},
            {"Segment Count", segCount},
            {"Segment Length Ratio", segmentLengthRatio}
        };

        return documentGeometry;
    }
    
    static Polyline ConvertToPolyline(IList<BoundarySegment> segments)
    {
        List<Point3d> points = segments
            .Select(x => Utils.ToRhino3dmPoint(x.GetCurve().GetEndPoint(0)))
            .ToList();

        // Repeats the first point when it differs from the last, so GetSegments includes the
        // closing edge; an empty loop stays empty.
        if (points.Count > 0)
        {
            if (!(points[0].Equals(points[points.Count - 1])))
            {
                points.Add(points[0]);
            }
        }

        return new Polyline(points);
    }
    
    static Polygon ConvertToPolygon(IList<BoundarySegment> segments)
    {
        var rhinoPoints = segments
            .Select(x => Utils.ToRhino3dmPoint(x.GetCurve().GetEndPoint(0)))
            .ToList();
        
        return new Polygon(rhinoPoints);
    }
    
    /// <summary>
    /// https://knowledge.autodesk.com/support/revit/getting-started/caas/simplecontent/content/boundary.html
    /// A spatial element can have multiple boundaries because it can have multiple loops. 
    /// The boundary is stored as an IList<IList<BoundarySegment>>, where each IList<BoundarySegment> defines a single spatial element boundary loop.
    /// 
    ///  The outer boundary of the room is the polygon with the largest area; all other loops become holes.
    /// </summary>
    public static PolygonWithHoles? GetGeometryFromRoom(Room room)
    {
        var boundaryOptions = new SpatialElementBoundaryOptions()
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center
        };

        IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(boundaryOptions);
        
        var polygons = boundarySegments.Select(ConvertToPolygon).ToList();

        // No boundary loops means there is no polygon to return.
        if (polygons.Count == 0)
            return null;
        
        // OrderBy sorts by ascending area and is stable, so Last picks the largest, and among
        // equal areas the loop that came later.
        var outerPolygon = polygons.OrderBy(e => e.Area()).Last();
        
        var outerPoint3d = outerPolygon.Points[0];
        
        // Holes are every other loop, found by an Equals comparison against the chosen outer
        // polygon.
        var innerPolygons = polygons.Where(e => !e.Equals(outerPolygon)).ToList();
        
        return new PolygonWithHoles(outerPolygon, innerPolygons);
    }
}
