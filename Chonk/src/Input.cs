/*
 * Pairs the document's geometries with the indexes of those chosen as input, and turns the chosen
 * geometries into point sets by passing them to PointDescriptors.GetDescriptorPointSets.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;
using Rhino.Geometry;
using Chonk.DocumentGeometries;
using Chonk.Matching;

namespace Chonk
{
	public class Input
	{
		IDocumentGeometry[] geometriesDocument;
		int[] inputGeometryIndexes;

		public IDocumentGeometry[] GeometriesDocument 
		{
			get => geometriesDocument;
			private set => geometriesDocument = value;
		}
		/// <summary>
		/// Unlike GeometriesDocument, this can be set after construction, so the selection can
		/// change while the geometry array stays fixed.
		/// </summary>
		public int[] InputGeometryIndexes
		{
			get => inputGeometryIndexes;
			set => inputGeometryIndexes = value;
		}

		public Input(IDocumentGeometry[] geometriesDocument, int[] inputGeometryIndexes)
		{
			GeometriesDocument = geometriesDocument;
			InputGeometryIndexes = inputGeometryIndexes;
		}

		internal Point3d[][] GetGeometryPoints()
		{
            return PointDescriptors
				.GetDescriptorPointSets(
					SelectInputGeometries().ToArray());
		}
		internal IEnumerable<IDocumentGeometry> SelectInputGeometries()
		{
			return GeometriesDocument.SelectByIndexes(InputGeometryIndexes);
		}
	}
}
