/*
 * A named piece of content with the transform that places it.
 */
using Rhino.Geometry;

namespace SpaceFill.Fill;

public class ContentElement ( string name, Transform transform )
{
	public string Name { get; set; } = name;

	public Transform Transform { get; set; } = transform;
}
