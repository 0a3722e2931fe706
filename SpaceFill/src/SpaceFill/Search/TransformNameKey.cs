using Chonk;
using Rhino.Geometry;

namespace SpaceFill.Search;

/// <summary>
/// A content name with its placement relative to a corner anchor. Two keys are equal when the
/// names agree and every entry of the placements agrees within the absolute tolerance.
/// </summary>
public class TransformNameKey ( string name, Transform transformFromAnchorToContent )
{
	private readonly Transform _transformFromAnchorToContent = transformFromAnchorToContent;

	public string Name { get; } = name;

	public Transform GetTransformFromAnchorToContentLocal ()
	{
		return this._transformFromAnchorToContent;
	}

	public override bool Equals ( object? obj )
	{
		if ( obj is not TransformNameKey other || other.Name != this.Name ) return false;

		for ( var row = 0; row < 4; row++ )
		{
			for ( var column = 0; column < 4; column++ )
			{
				if ( Math.Abs ( this._transformFromAnchorToContent[row, column] - other._transformFromAnchorToContent[row, column] ) >
				     Globals.absoluteTolerance )
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// From the name alone, since placements equal within a tolerance cannot share a finer hash.
	/// </summary>
	public override int GetHashCode ()
	{
		return this.Name.GetHashCode ();
	}
}
