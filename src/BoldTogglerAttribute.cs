using System;
using UnityEngine;

/// <summary>
/// Editor hint: the bool is drawn as a bold toggle heading the fields it enables.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BoldTogglerAttribute : PropertyAttribute
{
}
