using UnityEngine;

/// <summary>
/// The layers
/// 
/// This is a handy accessor for getting the ids of the various layers which are in play.
/// </summary>
public static class Layers
{
    /// <summary>
    /// These are layer indices, not masks; use 1 &lt;&lt; Layers.X to build a raycast or collision
    /// LayerMask.
    /// </summary>
    public static int Default { get { return 0; } }
    public static int TransparentFX { get { return 1; } }
    public static int IgnoreRaycast { get { return 2; } }
    public static int Water { get { return 4; } }
    public static int UI { get { return 5; } }
    /// <summary>
    /// Ids 8 and up must match the project's layer settings, since editing a number here moves no
    /// object.
    /// </summary>
    public static int Ground { get { return 8; } }
    public static int HigherGround { get { return 9; } }
    public static int Car { get { return 10; } }
    public static int Walls { get { return 11; } }
    public static int CarBodyMesh { get { return 12; } }
    public static int Bullbar { get { return 13; } }
    public static int AIBullbar { get { return 14; } }
    public static int SkidCollision { get { return 15; } }
    public static int OutOfBounds { get { return 16; } }
    public static int AIWalls { get { return 17; } }
    public static int AICar { get { return 18; } }
    public static int SpinnerBlur { get { return 19; } }
}
