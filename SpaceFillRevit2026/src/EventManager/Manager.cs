/*
 * Turns Revit document changes into layout suggestions. The DocumentChanged callback filters out
 * undo/redo, level-less views and empty changes, stores one SuggestRequest and raises an
 * ExternalEvent. Revit later runs SpaceSuggestionHandler.Execute, which rebuilds the level's
 * rooms, diffs them against the stored snapshot and updates it. For the first new furniture-free
 * room, it then sends layout proposals to the dock pane.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace SpaceFillRevit2026.EventManager;

internal static class Manager
{
    internal static SpaceSuggestionHandler _handler = new SpaceSuggestionHandler();
    internal static ExternalEvent _extEvent = ExternalEvent.Create(_handler);

    internal static volatile bool _isRunning; // Disables Re-entrancy. It's a lock.
    /// <summary>
    /// Only the latest request is kept; a change arriving before Execute runs overwrites it.
    /// </summary>
    internal static SuggestRequest _lastRequest;
    /// <summary>
    /// Per-level room lists from the last handler run; null until the first Execute fills it.
    /// </summary>
    internal static Dictionary<ElementId, List<SpaceFill.RevitRoom>> RevitRoomsSnapshot;

    internal static void OnControlledApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
    {
        if (!Settings.SettingsManager.CurrentSettings.AutoSuggest) return;

        var doc = e.GetDocument();
        if (_isRunning == true) return;

        _isRunning = true;

        // Controls
        if (e.Operation != UndoOperation.NoOperation)
        {
            // Undo and redo changes do not trigger suggestions, and every early return must clear
            // the flag or later changes would be ignored.
            _isRunning = false;
            return;
        }

        var levelId = RevitUtils.GetCurrentLevelId(doc.ActiveView);
        if (levelId == null)
        {
            _isRunning = false;
            return;
        }

        var added = e.GetAddedElementIds();
        var modified = e.GetModifiedElementIds();
        var deleted = e.GetDeletedElementIds();
        
        // Check to see if any elements were affected at all
        if (!added.Concat(modified).Concat(deleted).Any())
        {
            _isRunning = false;
            return;
        }

        // The snapshot dictionary is stored by reference, not copied.
        _lastRequest = new SuggestRequest
        {
            Doc = doc,
            LevelId = levelId,
            RoomsBeforeChange = RevitRoomsSnapshot // Save so that we can diff them later.
        };

        // Raise only queues the handler, so the flag is cleared here before Execute runs.
        _extEvent.Raise();
        _isRunning = false;
    }
}

internal class SpaceSuggestionHandler : IExternalEventHandler
{
    public void Execute(UIApplication app)
    {
        try
        {
            if (!Licensing.CheckLicense(5, out int _))
            {
                Manager._isRunning = false;
                return;
            }

            var request = Manager._lastRequest;
            List<SpaceFill.RevitRoom> roomsNow;
            // On the first run, CreateSpaces with a null level fills the whole snapshot; since the
            // request captured the earlier null snapshot, the previous state is empty and every
            // room on the level counts as new.
            if (Manager.RevitRoomsSnapshot == null)
            {
                Manager.RevitRoomsSnapshot = Commands.Interpolate.InterpolateCommand.CreateSpaces(request.Doc, null);
                roomsNow = Manager.RevitRoomsSnapshot.ContainsKey(request.LevelId)
                    ? Manager.RevitRoomsSnapshot[request.LevelId]
                    : new List<SpaceFill.RevitRoom>();
            }
            else
            {
                // Later runs rebuild only the requested level; the indexer expects that key in the
                // result, and any exception falls to the catch below.
                roomsNow = Commands.Interpolate.InterpolateCommand
                    .CreateSpaces(request.Doc, request.LevelId)[request.LevelId];
            }

            if (roomsNow.Any() == false)
            {
                Manager._isRunning = false;
                return;
            }

            // The old list must be read before the snapshot entry is replaced below, since
            // RoomsBeforeChange may be the same dictionary.
            var roomsPrevState = request.RoomsBeforeChange == null
                ? new List<SpaceFill.RevitRoom>()
                : request.RoomsBeforeChange.ContainsKey(request.LevelId)
                    ? request.RoomsBeforeChange[request.LevelId]
                    : new List<SpaceFill.RevitRoom>();

            // We only want to suggest layout for the new room geometry.
            var roomsDiff = DiffRooms(roomsNow, roomsPrevState);

            // save the snapshot
            if (Manager.RevitRoomsSnapshot.ContainsKey(request.LevelId))
            {
                // The snapshot is updated even when nothing is new, so the next change diffs
                // against this state.
                Manager.RevitRoomsSnapshot[request.LevelId] = roomsNow;
            }
            else
            {
                Manager.RevitRoomsSnapshot.Add(request.LevelId, roomsNow);
            }


            if (roomsDiff.Any() == false)
            {
                Manager._isRunning = false;
                return;
            }

            // Remove rooms with furniture
            // Don't want change handle to trigger these room events.
            var roomsFiltered = roomsDiff.Where(r => !r.Furniture.Any()).ToList();
            if (roomsFiltered.Any() == false)
            {
                Manager._isRunning = false;
                return;
            }

            var library = SpaceFill.IO.LoadDataSet(Utils.RoomLibraryPath);

            // Only the first furniture-free new room gets proposals; targetRoom comes back as an
            // out value and its Finish is passed to the pane.
            var layoutCandidates = Commands.Interpolate.FillCommand.ProposeLayouts(request.Doc,
                Manager.RevitRoomsSnapshot, roomsFiltered.First(), library, out var targetRoom);

            var pane = app.GetDockablePane(DockablePane.DockablePaneIdProvider.PaneId);
            // The pane is opened only when there are candidates, but the options are still sent
            // when the list is empty.
            if (pane != null && !pane.IsShown() && layoutCandidates.Any())
            {
                pane.Show();
            }

            var dockablePane = App.GetDockablePane();
            dockablePane?.ShowLayoutOptions(layoutCandidates, targetRoom.Finish, library.FamilySymbols,
                request.Doc, library);
        }
        catch (System.Exception)
        {
        }

        Manager._isRunning = false;
    }


    /// <summary>
    /// Returns rooms whose outer finish points match no previous room under SameCircularReflected
    /// at absoluteTolerance; there is no break, so all previous rooms are checked. Example: an
    /// empty previous state returns all of roomsNow, while two identical current rooms matching one
    /// previous room are both dropped.
    /// </summary>
    private static List<SpaceFill.RevitRoom> DiffRooms(List<SpaceFill.RevitRoom> roomsNow,
        List<SpaceFill.RevitRoom> roomsPrevState)
    {
        var newRooms = new List<SpaceFill.RevitRoom>();
        foreach (var room in roomsNow)
        {
            var pointsNow = room.Outer.Finish.Points;
            var isNew = true;
            foreach (var previousRoom in roomsPrevState)
            {
                var pointsSnapshot = previousRoom.Outer.Finish.Points;
                if (global::Utils.Similarity.SameCircularReflected(pointsNow, pointsSnapshot, Chonk.Geometry.Utils.AlmostEquals, Chonk.Globals.absoluteTolerance))
                {
                    isNew = false;
                }
            }

            if (isNew)
            {
                newRooms.Add(room);
            }
        }

        return newRooms;
    }

    public string GetName()
    {
        return "SpaceFill Room Scan ExternalEvent";
    }
}

/// <summary>
/// Carries one change from the DocumentChanged callback to the handler through
/// Manager._lastRequest.
/// </summary>
internal class SuggestRequest
{
    public Document Doc { get; set; }
    public ElementId LevelId { get; set; }

    public Dictionary<ElementId, List<SpaceFill.RevitRoom>> RoomsBeforeChange { get; set; }
}
