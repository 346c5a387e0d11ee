using UnityEngine;

/// <summary>
/// A menu screen on the rotating wall. m_myWall is the face it sits on; the wall turns a quarter
/// per face, so faces 1 and 5 are the same side.
/// </summary>
public class CanvasController : MonoBehaviour
{
    public int m_myWall;
}
