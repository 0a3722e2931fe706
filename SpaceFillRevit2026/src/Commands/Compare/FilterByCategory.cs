using Autodesk.Revit.DB;

namespace SpaceFillRevit2026.Commands.Compare
{
    /// <summary>
    /// Collects the instances of the given categories that stand on one level.
    /// </summary>
    public class FilterByCategory
    {
        private readonly List<BuiltInCategory> categories;

        public FilterByCategory(List<BuiltInCategory> categories)
        {
            this.categories = categories;
        }

        public IList<ElementId> GetAllInstancesFromDocument(Document doc, Level level)
        {
            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(categories))
                .Where(element => element.LevelId == level.Id)
                .Select(element => element.Id)
                .ToList();
        }
    }
}
