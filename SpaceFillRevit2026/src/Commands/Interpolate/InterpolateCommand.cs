/*
 * Builds plan geometry for the rooms of each level, or of one level, in a Revit document. Inside a
 * transaction that is rolled back at the end, it walks every plan circuit of a level. Circuits
 * that already hold a room are converted straight from that room, and empty circuits get a room
 * created just long enough to read its boundaries. Point-placed furniture is collected once
 * beforehand and split into instances that already belong to a room and instances that belong to
 * none. After the rollback, each boundary segment of every room is tagged with the average area of
 * the neighbouring rooms it touches.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Chonk.DocumentGeometries;
using Chonk.Geometry;
using ConverterRevit;
using Rhino.Geometry;
using SpaceFill;
using Utils;
using RevitLine = Autodesk.Revit.DB.Line;

namespace SpaceFillRevit2026.Commands.Interpolate
{
    internal class InterpolateCommand
    {
        /// <summary>
        /// Returns level id mapped to that level's rooms; a null levelId takes all levels, and a
        /// level with no circuits still gets an empty list.
        /// </summary>
        internal static Dictionary<ElementId, List<RevitRoom>> CreateSpaces(Document doc, ElementId? levelId = null)
        {
            var allRooms = new Dictionary<ElementId, List<RevitRoom>>();

            // NewRoom changes the document, so a transaction is needed; rolling it back removes
            // the created rooms while the geometry already copied into RevitRoom objects is kept.
            using (var trans = new Transaction(doc, "Fetch Rooms"))
            {
                trans.Start();
                // Only point-located instances of the supported categories pass; curve-based and
                // adaptive families are dropped, while instances whose symbol or family is null
                // are kept.
                var (furnitureMap, normalFurniture) = MapFurnitureByRoom(new FilteredElementCollector(doc)
                       .WhereElementIsNotElementType()
                       .WherePasses(new ElementMulticategoryFilter
                           (Utils.supportedPointBasedCategories))
                       .OfClass(typeof(FamilyInstance))
                       .Cast<FamilyInstance>()
                       .Where(fi => fi.Location is LocationPoint)
                       .Where(fi =>
                       {
                           var f = fi.Symbol?.Family;
                           if (f == null) return true;
                           var placementType = f.FamilyPlacementType;
                           return placementType != FamilyPlacementType.CurveBased
                               && placementType != FamilyPlacementType.Adaptive;
                       })
                    .ToList());

                foreach (var levelElement in new FilteredElementCollector(doc).OfClass(typeof(Level)).ToElements())
                {
                    if (levelId != null && levelElement.Id != levelId) continue;
                    var level = levelElement as Level;
                    // A circuit is a closed plan region bounded by room-bounding elements on this
                    // level.
                    var circuitSet = doc.get_PlanTopology(level).Circuits;

                    var levelRooms = new List<RevitRoom>();

                    foreach (PlanCircuit circuit in circuitSet)
                    {
                        if (circuit.IsRoomLocated)
                        {
                            //  Data comes straight from the room object
                            var uv = circuit.GetPointInside();
                            // GetPointInside gives a plan UV, so the level elevation supplies Z
                            // for the room lookup.
                            var pointInside = new XYZ(uv.U, uv.V, level.Elevation);
                            Room locatedRoom = doc.GetRoomAtPoint(pointInside);
                            // A room whose base lies above its level holds no point at the level's
                            // height; it is left out and the scan goes on.
                            if (locatedRoom == null) continue;
                            // Furniture was matched by each instance's Room property, and a room
                            // with none gets an empty list.
                            var roomFurniture = furnitureMap.TryGetValue(locatedRoom.Id, out var mappedFurniture) ? mappedFurniture : new List<FamilyInstance>();
                            var doorsIncluded = new List<IDocumentGeometry>();
                            RevitRoom item = ToGeometry(locatedRoom, true, roomFurniture.Select(f => ConverterRevit.ConversionFamilyInstance.DocumentGeometry(f)), doorsIncluded);
                            levelRooms.Add(item);
                        }
                        else
                        {
                            //  A room is created for sure but not placed.
                            //  It is not bound by walls.

                            //  Create the room
                            Room createdRoom = doc.Create.NewRoom(null, circuit);

                            //  Gather the furniture within the hypotetical room
                            IList<IDocumentGeometry> furniture = GetFurnitureInRoom(doc, createdRoom, normalFurniture);
                            var doorsIncluded = new List<IDocumentGeometry>();
                            RevitRoom item = ToGeometry(createdRoom, false, furniture, doorsIncluded);
                            levelRooms.Add(item);
                        }
                    }
                    allRooms.Add(level.Id, levelRooms);
                }

                // EnrichRoomsWithFeatures runs after this and reads only the RevitRoom objects,
                // not the rolled-back rooms.
                trans.RollBack();
            }
            EnrichRoomsWithFeatures(allRooms);
            return allRooms;
        }

        /// <summary>
        /// Keys by the Room each instance reports; instances with no room go to the second list,
        /// and every list keeps input order.
        /// </summary>
        private static (Dictionary<ElementId, List<FamilyInstance>> furnitureMap, List<FamilyInstance> normalFurniture) MapFurnitureByRoom(IList<FamilyInstance> pointPlaced)
        {
            var furnitureMap = new Dictionary<ElementId, List<FamilyInstance>>();
            var normalFurniture = new List<FamilyInstance>();

            for (int i = 0; i < pointPlaced.Count; i++)
            {
                FamilyInstance instance = pointPlaced[i];
                Room room = instance.Room;
                if (room == null)
                {
                    normalFurniture.Add(instance);
                    continue;
                }

                if (furnitureMap.ContainsKey(room.Id))
                    furnitureMap[room.Id].Add(instance);
                else
                    furnitureMap.Add(room.Id, new List<FamilyInstance> { instance });
            }
            return (furnitureMap, normalFurniture);
        }

        private static void EnrichRoomsWithFeatures(Dictionary<ElementId, List<RevitRoom>> allRooms)
        {
            EnrichRoomsWithAreaData(allRooms);
        }

        /// <summary>
        /// For each segment j of room i's center outline, stores the mean area of other rooms on
        /// the same level whose segments intersect it within 0.01. An area is added once per
        /// intersecting segment pair, so a neighbour meeting the segment twice weighs double:
        /// neighbours of area 20 (one hit) and 40 (two hits) give (20+40+40)/3 ≈ 33.3. No hits
        /// gives 0.
        /// </summary>
        private static void EnrichRoomsWithAreaData(Dictionary<ElementId, List<RevitRoom>> allRooms)
        {
            foreach (var kvp in allRooms)
            {
                List<RevitRoom> levelRooms = kvp.Value;

                // Precompute segments and areas once
                var roomSegments = levelRooms.Select(r => r.Outer.Center.Explode().ToList()).ToList();
                var roomAreas = levelRooms.Select(r => r.Outer.Center.Area()).ToList();

                for (int i = 0; i < levelRooms.Count; i++)
                {
                    var thisSegments = roomSegments[i];
                    var averages = new double[thisSegments.Count];

                    for (int j = 0; j < thisSegments.Count; j++)
                    {
                        var tSeg = thisSegments[j];
                        var connectedAreas = new List<double>();

                        for (int k = 0; k < levelRooms.Count; k++)
                        {
                            // A room is never compared with its own segments.
                            if (i == k) continue;

                            var candidateSegments = roomSegments[k];
                            for (int c = 0; c < candidateSegments.Count; c++)
                            {
                                var cSeg = candidateSegments[c];
                                if (tSeg.IntersectsLineLevel(cSeg, 0.01))
                                {
                                    connectedAreas.Add(roomAreas[k]);
                                }
                            }
                        }

                        averages[j] = connectedAreas.Any() ? connectedAreas.Average() : 0;
                    }

                    // The array has one entry per exploded segment, in the same order as Explode
                    // returns them.
                    levelRooms[i].AverageAreaConnectingRoomOnSegments = averages;
                }
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until enumerated, and a null room yields nothing.
        /// </summary>
        public static IEnumerable<IDocumentGeometry> GetDoorsForRoom(Document doc, Room room, List<FamilyInstance> doors)
        {
            if (room == null)
                yield break;
            foreach (FamilyInstance door in doors)
            {
                var host = door.Host;
                if (host == null)
                {
                    _ = door.SuperComponent;
                }

                var to = door.ToRoom;
                var from = door.FromRoom;
                // && binds tighter than ||, so each side null-checks its own room before comparing
                // ids.
                if (to != null && to.Id == room.Id ||
                    from != null && from.Id == room.Id)
                {
                    yield return ConverterRevit.ConversionFamilyInstance.DocumentGeometry(door);
                }
            }
        }
        //Converts a Revit Room to a RevitRoom
        private static RevitRoom ToGeometry(Room room, bool exists, IEnumerable<IDocumentGeometry> furniture, IEnumerable<IDocumentGeometry> doorsRoom)
        {
            //  Gather the boundary of the hypothetical room at the wall centerline
            var boundaryOptions = new SpatialElementBoundaryOptions();
            // Center gives the outline on wall centerlines, as opposed to the finish-face outline
            // read below.
            boundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
            //  Order by are makes sure the outer loop comes first
            var centerPolygons = room.GetBoundarySegments(boundaryOptions)
                .Select(loop => LoopToPolygon(loop)).OrderByDescending(p => p.Area());

            // The query is deferred, so First and the later Skip(1) each rerun GetBoundarySegments
            // and LoopToPolygon; this cleanup touches only this instance. A room with no boundary
            // loops makes First throw.
            Polygon centerPolygon = centerPolygons.First();
            centerPolygon.RemoveRedundantVertices();

            //  Gather the boundary of the hypothetical room at the wall finish face
            var finishBoundaryOptions = new SpatialElementBoundaryOptions();
            finishBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            //  Order by are makes sure the outer loop comes first
            var finishPolygons = room.GetBoundarySegments(finishBoundaryOptions)
                .Select(loop => LoopToPolygon(loop)).OrderByDescending(p => p.Area());
            Polygon finishPolygon = finishPolygons.First();
            finishPolygon.RemoveRedundantVertices();

            // The outer loop pairs the largest center polygon with the largest finish polygon.
            var outerBoundaryPolygon = new RoomBoundaryPolygon(centerPolygon, finishPolygon);

            // handle the holes (inner space). Linke them together
            var roomBoundaryPolygons = centerPolygons
            .Skip(1)
            .Zip(finishPolygons.Skip(1), (center, finish) => new RoomBoundaryPolygon(center, finish))
            .ToList();

            // Holes are paired by their rank in area order in both lists; if the counts differ,
            // Zip stops at the shorter list.
            for (int i = 0; i < roomBoundaryPolygons.Count; i++)
            {
                RoomBoundaryPolygon boundaryPolygon = roomBoundaryPolygons[i];
                boundaryPolygon.Center.RemoveRedundantVertices();
                boundaryPolygon.Finish.RemoveRedundantVertices();
            }

            var name = room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();

            // Only rooms already in the model keep their id; created rooms are rolled back, so
            // theirs is passed as null.
            return new RevitRoom(outerBoundaryPolygon, roomBoundaryPolygons.ToList(), furniture.ToList(), doorsRoom.ToList(), name, exists ? room.Id.Value : null);
        }

        private static Polygon LoopToPolygon(IEnumerable<BoundarySegment> boundarySegments)
        {
            var pointsList = new List<Point3d>();
            foreach (var segment in boundarySegments)
            {
                Autodesk.Revit.DB.Curve curve = segment.GetCurve();
                // The check is on the exact type. A straight segment adds only its start point,
                // since in a closed loop its end is the next segment's start.
                if (curve.GetType() == typeof(RevitLine))
                {
                    pointsList.Add(ConverterRevit.Utils.ToRhino3dmPoint(curve.GetEndPoint(0)));
                }
                else
                {
                    // Curved segments are tessellated and their last point dropped for the same
                    // reason; an arc tessellated to 5 points adds 4.
                    IList<XYZ> tessellatedPoints = curve.Tessellate();
                    pointsList.AddRange(tessellatedPoints
                   .Take(tessellatedPoints.Count - 1)
                   .Select(p => ConverterRevit.Utils.ToRhino3dmPoint(p))
                );
                }

            }
            var polygon = new Polygon(pointsList);
            // Revit loop direction differs between outer boundaries and holes, so every polygon is
            // turned counter-clockwise.
            polygon.MakeCCW();

            return polygon;
        }

        /// <summary>
        /// Returns converted geometry for instances whose location point lies in the room; a null
        /// room gives an empty list.
        /// </summary>
        public static IList<IDocumentGeometry> GetFurnitureInRoom(Document doc, Room room, IEnumerable<FamilyInstance> pointPlaced)
        {
            if (room == null)
            {
                return new List<IDocumentGeometry>();
            }

            var documentGeometries = new List<IDocumentGeometry>();

            foreach (var item in pointPlaced)
            {
                // Get the location of the instance
                if (item.Location is not LocationPoint locationPoint)
                    continue;

                XYZ location = locationPoint.Point;

                //Check if the instance is in the room
                if (room.IsPointInRoom(location))
                {
                    IDocumentGeometry geom = ConverterRevit.ConversionFamilyInstance.DocumentGeometry(item);
                    documentGeometries.Add(geom);
                }
            }

            // Sorts by block name, otherwise by key-sorted "key=value" pairs joined with ";",
            // otherwise by an empty string, so the order does not depend on collector order; ties
            // keep input order.
            return documentGeometries.OrderBy(geom =>
            {
                //  Get the name of the instance.
                if (geom is DocumentGeometryBlockInstance blockIns)
                {
                    return blockIns.Name;
                }
                else if (geom is DocumentGeometryBase docgeom
                && docgeom.Data is not null)
                {
                    return string.Join(";", docgeom.Data.OrderBy(kvp => kvp.Key).Select(kvp => $"{kvp.Key}={kvp.Value}"));
                }
                return string.Empty;
            })
            .ToList();
        }
    }
}
