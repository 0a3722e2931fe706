/*
 * Holds two lists of document geometries side by side. The constructor keeps the given lists
 * themselves, so later changes to them show through.
 */
using Chonk.DocumentGeometries;
using System.Collections.Generic;

namespace Chonk.Matching
{
    internal class DocumentPair
    {
        internal List<IDocumentGeometry> FirstDocuments { get; set; }
        internal List<IDocumentGeometry> SecondDocuments { get; set; }

        public DocumentPair(List<IDocumentGeometry> firstDocuments, List<IDocumentGeometry> secondDocuments)
        {
            FirstDocuments = firstDocuments;
            SecondDocuments = secondDocuments;
        }
    }
}
