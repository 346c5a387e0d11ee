// Stand-in for the engine's script attributes (not the engine itself): markers only.
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Field )] public sealed class SerializeField : Attribute { }
	[AttributeUsage( AttributeTargets.Field )] public sealed class HideInInspector : Attribute { }

	public class PropertyAttribute : Attribute { public int order { get; set; } }

	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute( string header ) { this.header = header; } }
	[AttributeUsage( AttributeTargets.Field )]
	public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute( string tooltip ) { this.tooltip = tooltip; } }
	[AttributeUsage( AttributeTargets.Field )]
	public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute( float min, float max ) { this.min = min; this.max = max; } }
	[AttributeUsage( AttributeTargets.Field )]
	public class MinAttribute : PropertyAttribute { public readonly float min; public MinAttribute( float min ) { this.min = min; } }
	[AttributeUsage( AttributeTargets.Field )]
	public class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute( int lines ) { } }
	[AttributeUsage( AttributeTargets.Field )]
	public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute( int minLines, int maxLines ) { } }
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute( float height ) { } }
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent( Type requiredComponent ) { }
		public RequireComponent( Type requiredComponent, Type requiredComponent2 ) { }
	}
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu( string menuName ) { } public AddComponentMenu( string menuName, int order ) { } }
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
	[AttributeUsage( AttributeTargets.Class )] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage( AttributeTargets.Class )] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage( AttributeTargets.Method )] public sealed class ContextMenu : Attribute { public ContextMenu( string itemName ) { } }
	[AttributeUsage( AttributeTargets.Field )] public sealed class ContextMenuItemAttribute : Attribute { public ContextMenuItemAttribute( string name, string function ) { } }
	[AttributeUsage( AttributeTargets.Method )] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute( string oldName ) { this.oldName = oldName; }
		public string oldName { get; }
	}
}
