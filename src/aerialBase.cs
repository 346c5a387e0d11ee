using UnityEngine;

/// <summary>
/// The parts of a car's aerial, base segment first. The car gives the segments' meshes (each
/// segment's first child) its masked body material.
/// </summary>
public class aerialBase : MonoBehaviour
{
	public Transform[] m_segments;
}
