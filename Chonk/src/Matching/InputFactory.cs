/*
 * Builds Input objects from document geometries, either with indexes found by matching selected
 * Ids or with no indexes at all.
 */
using Chonk.DocumentGeometries;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Chonk.Matching
{
    internal static class InputFactory
    {
        internal static Input CreateInput(IDocumentGeometry[] rhinoObjects, IEnumerable<Guid> selected)
        {
            // Each selected Id maps to one index, so the order of selected is kept, duplicates
            // included.
            IEnumerable<int> selectedIndexes = selected.Select(id => rhinoObjects.FindIndex(x => x.Id == id));
            int[] indexes = selectedIndexes.ToArray();

            return new Input(rhinoObjects, indexes);
        }
        internal static Input CreateInput(IDocumentGeometry[] rhinoObjects)
        {
            return new Input(rhinoObjects, Array.Empty<int>());
        }
    }
}
