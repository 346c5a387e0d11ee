// Stand-in for the engine's script attributes (not the engine itself): markers only.
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Field )] public sealed class SerializeField : Attribute { }
	[AttributeUsage( AttributeTargets.Field )] public sealed class HideInInspector : Attribute { }

	public class PropertyAttribute : Attribute { }

	/// <summary>
	/// Header and Range drop their arguments here; Unity keeps them as public fields.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public class HeaderAttribute : PropertyAttribute { public HeaderAttribute( string header ) { } }
	[AttributeUsage( AttributeTargets.Field )]
	public class RangeAttribute : PropertyAttribute { public RangeAttribute( float min, float max ) { } }
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent( Type requiredComponent ) { }
	}
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu( string menuName ) { } }
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
	[AttributeUsage( AttributeTargets.Class )] public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute( string oldName ) { }
	}
}
