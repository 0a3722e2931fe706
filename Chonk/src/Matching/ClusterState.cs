/*
 * Mutable working state of one match attempt: the geometry indexes chosen so far, the last
 * accepted fitted plane, whether that fit needed mirroring, and a mirror state that stays null
 * until decided.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Chonk.Matching;

internal class ClusterState
{
    private List<int> indexes = new List<int>();
    private bool mirrored;
    private Plane plane;
    private bool? mirrorState;

    /// <summary>
    /// Returns the live list; callers append and remove in place.
    /// </summary>
    internal List<int> GetIndexes()
    {
        return indexes;
    }

    internal void SetIndexes(List<int> value)
    {
        indexes = value;
    }

    internal bool GetMirrored()
    {
        return mirrored;
    }

    internal void SetMirrored(bool value)
    {
        mirrored = value;
    }

    internal Plane GetPlane()
    {
        return plane;
    }

    internal void SetPlane(Plane value)
    {
        plane = value;
    }

    internal bool? GetMirrorState()
    {
        return mirrorState;
    }

    internal void SetMirrorState(bool? value)
    {
        mirrorState = value;
    }
}
