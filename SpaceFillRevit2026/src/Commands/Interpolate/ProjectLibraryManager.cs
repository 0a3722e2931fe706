using SpaceFillRevit2026.Commands.Interpolate.Rendering;

using static PluginUtils.Utilities;
using static SpaceFill.CreateDataset;
using static SpaceFill.IO;

namespace SpaceFillRevit2026.Commands.Interpolate;

using Chonk.DocumentGeometries;
using ConverterRevit;
using SpaceFill;

/// <summary>
/// Provides methods for managing and updating project room libraries, including deduplication and symbol
/// data merging.
/// </summary>
internal static class ProjectLibraryManager
{
    /// <summary>
    /// Processes new project files, extracting room and furniture data, and updates the room library with deduplicated
    /// entries.
    /// </summary>
    /// <param name="app">The Revit application context.</param>
    /// <param name="roomLibraryPath">The file path to the existing room library.</param>
    /// <param name="projectPaths">The paths to project files to process.</param>
    public static void ProcessNewProjects(Autodesk.Revit.ApplicationServices.Application app, string roomLibraryPath,
        List<string> projectPaths)
    {
        // The whole library is held in memory and written back once, after every project has been
        // processed.
        var roomLibrary = LoadDataSet(roomLibraryPath);

        foreach (var projPath in projectPaths)
        {
            var projdata = GetFullSourceDataOtherDocument(app, projPath);
            // Rooms are appended without checking here. Duplicates across projects are removed by
            // the DeduplicateRooms call after the loop.
            roomLibrary.Rooms.AddRange(projdata.Rooms);
            foreach (var furnitureSymbol in projdata.FamilySymbols)
            {
                // A furniture type is identified by symbol and type name only. The first project
                // that supplies a type keeps its file path and outlines.
                if (!roomLibrary.FamilySymbols.Any(
                        f => f.SymbolName == furnitureSymbol.SymbolName && f.TypeName == furnitureSymbol.TypeName))
                {
                    roomLibrary.FamilySymbols.Add(furnitureSymbol);
                }
            }
        }

        // This is a second deduplication pass, across all projects together. Each project is also
        // deduplicated on its own.
        var dedupedRooms = DeduplicateRooms(roomLibrary.Rooms);
        SaveDataSet(roomLibraryPath, new SourceData(dedupedRooms, roomLibrary.FamilySymbols));
    }

    #region Dependencies

    private static SourceData GetFullSourceDataOtherDocument(Autodesk.Revit.ApplicationServices.Application app,
        string documentPath)
    {
        var (newRooms, newSymbols) = GetSourceDataOtherDocument(documentPath, app);

        // Deduplication runs before FilePath is set, so the file path has no effect on which rooms
        // count as duplicates.
        var dedupedNewRooms = DeduplicateRooms(CreateValidRooms(newRooms));

        for(int i = 0; i < dedupedNewRooms.Count; i++)
        {
            dedupedNewRooms[i].FilePath = documentPath;
        }
        return new SourceData(dedupedNewRooms, newSymbols);
    }

    private static Tuple<List<RevitRoom>, List<FamilySymbolData>> GetSourceDataOtherDocument(
        string documentPath,
        Autodesk.Revit.ApplicationServices.Application app)
    {
        var otherDoc = app.OpenDocumentFile(documentPath);
        try
        {
            var spacesOtherDocument = InterpolateCommand.CreateSpaces(otherDoc, null)
                .SelectMany(r => r.Value).ToList();
            // ToList forces the lazy iterator to run now, because it needs otherDoc, which is
            // closed when this returns.
            var furnitureSymbolsOtherDocument = GetFurnitureSymbols(spacesOtherDocument, otherDoc).ToList();
            return Tuple.Create(spacesOtherDocument, furnitureSymbolsOtherDocument);
        }
        finally
        {
            // The document is closed without saving, also when reading it fails. Any spaces
            // created in it are not kept.
            otherDoc.Close(false);
        }
    }

    private static IEnumerable<FamilySymbolData> GetFurnitureSymbols(List<RevitRoom> spacesOtherDocument,
        Document otherDoc)
    {
        // Only block instances are considered. The same instance name appearing in several rooms
        // produces a single entry.
        var furnitureFamilyIds = spacesOtherDocument
            .SelectMany(r => r.Furniture)
            .OfType<DocumentGeometryBlockInstance>()
            .ToList()
            .Select(s => s.Name)
            .Distinct();

        foreach (var id in furnitureFamilyIds)
        {
            var (familyName, typeName) = ConversionFamilyInstance.DocumentGeometryNameToFamilyId(id);
            var outlines = Outlines.GetTopOutlinesForSymbol(otherDoc, familyName, typeName);
            string? path = GetFamilyPath(otherDoc, familyName, typeName);
            yield return new FamilySymbolData(familyName, typeName, path, outlines);
        }
    }

    /// <summary>
    /// Returns null if the type is not found, an empty string for in-place families, the family
    /// file path if it has one, and otherwise a copy saved to the app data folder.
    /// </summary>
    internal static string? GetFamilyPath(Document doc, string familyName, string typeName)
    {
        var symbol = SpaceFillRevit2026.Utils.FindFamilySymbol(doc, familyName, typeName);
        if (symbol == null) return null;
        var family = symbol.Family;
       
        if (family.IsInPlace) return string.Empty;
        Document? famDoc = null;
        try
        {
            famDoc = doc.EditFamily(family);
            // If family is loaded from disk, PathName will be populated.
            string path = famDoc.PathName; // full path to the .rfa (if not embedded)
            if (!string.IsNullOrWhiteSpace(path)) return path;
            // The file is named after the family only, so families with the same name from
            // different projects overwrite each other's saved copy.
            string copyPath = Path.Combine(GetAppDataDirectoryApp("SpaceFill"), family.Name + ".rfa");
            var options = new SaveAsOptions() { OverwriteExistingFile = true };
            famDoc.SaveAs(copyPath, options);
            return copyPath; // fall back: save to disk
        }
        finally
        {
            // Closes the family document even if EditFamily or SaveAs throws.
            famDoc?.Close(false);
        }
    }

    #endregion Dependencies
}
