using Chonk.DocumentGeometries;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;

namespace SpaceFill;

/// <summary>
/// Reads and writes the room library file (JSON).
/// </summary>
public static class IO
{
	private static readonly JsonSerializerSettings settings = new ()
	{
		Formatting = Formatting.Indented,
		Converters = {new Point3dConverter (), new BlockInstanceConverter ()}
	};

	/// <summary>
	/// A missing file loads as an empty library.
	/// </summary>
	public static SourceData LoadDataSet ( string path )
	{
		if ( !File.Exists ( path ) ) return new SourceData ( new List<RevitRoomSimplified> (), new List<FamilySymbolData> () );

		return JsonConvert.DeserializeObject<SourceData> ( File.ReadAllText ( path ), settings )!;
	}

	public static void SaveDataSet ( string path, SourceData sourceData )
	{
		var directory = Path.GetDirectoryName ( path );
		if ( !string.IsNullOrEmpty ( directory ) ) Directory.CreateDirectory ( directory );

		File.WriteAllText ( path, JsonConvert.SerializeObject ( sourceData, settings ) );
	}

	/// <summary>
	/// The project files the library's rooms come from, each once (ignoring case), in the order
	/// first seen.
	/// </summary>
	public static List<string> GetUniqueProjectPaths ( SourceData sourceData )
	{
		return sourceData.Rooms
			.Select ( static room => room.FilePath )
			.Distinct ( StringComparer.OrdinalIgnoreCase )
			.ToList ();
	}

	/// <summary>
	/// A point as [x, y, z].
	/// </summary>
	private class Point3dConverter : JsonConverter<Point3d>
	{
		public override void WriteJson ( JsonWriter writer, Point3d value, JsonSerializer serializer )
		{
			serializer.Serialize ( writer, new[] {value.X, value.Y, value.Z} );
		}

		public override Point3d ReadJson ( JsonReader reader, Type objectType, Point3d existingValue, bool hasExistingValue,
			JsonSerializer serializer )
		{
			var coordinates = serializer.Deserialize<double[]> ( reader )!;
			return new Point3d ( coordinates[0], coordinates[1], coordinates[2] );
		}
	}

	/// <summary>
	/// A furniture block instance as its name, id and points.
	/// </summary>
	private class BlockInstanceConverter : JsonConverter<DocumentGeometryBlockInstance>
	{
		public override void WriteJson ( JsonWriter writer, DocumentGeometryBlockInstance? value, JsonSerializer serializer )
		{
			serializer.Serialize ( writer, new JObject
			{
				["Name"] = value!.Name,
				["Id"] = value.Id,
				["Points"] = JArray.FromObject ( value.DescriptorPoints, serializer )
			} );
		}

		public override DocumentGeometryBlockInstance ReadJson ( JsonReader reader, Type objectType, DocumentGeometryBlockInstance? existingValue,
			bool hasExistingValue, JsonSerializer serializer )
		{
			var item = JObject.Load ( reader );
			return new DocumentGeometryBlockInstance ( item["Points"]!.ToObject<Point3d[]> ( serializer )!, item["Id"]!.ToObject<Guid> (),
				item["Name"]!.ToObject<string> ()! );
		}
	}
}
