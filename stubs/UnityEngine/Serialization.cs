// Stand-in for the engine's serialization (not the engine itself): which fields are serialized,
// reading assets and prefabs from JSON, cloning on Instantiate, and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	static class Fields
	{
		static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<string, Type> s_byName = new Dictionary<string, Type>();
		static Assembly[] s_ours;
		static readonly Assembly s_stubs = typeof( Object ).Assembly;

		internal static bool IsStandIn( Type t ) { return t.Assembly == s_stubs; }

		static bool Base( Type t ) { return t == typeof( Object ) || t == typeof( Component ) || t == typeof( Behaviour ) || t == typeof( MonoBehaviour ) || t == typeof( ScriptableObject ) || t == typeof( object ) || t == typeof( ValueType ); }

		/// <summary>The fields the engine serializes: public or [SerializeField], not static, const
		/// or [NonSerialized]; every instance field of a stand-in type.</summary>
		internal static FieldInfo[] Serialized( Type type )
		{
			lock ( s_serialized )
			{
				if ( s_serialized.TryGetValue( type, out FieldInfo[] found ) ) return found;
				var list = new List<FieldInfo>();
				for ( Type t = type; t != null && !Base( t ); t = t.BaseType )
				{
					if ( t == typeof( Transform ) || t == typeof( GameObject ) ) break;
					foreach ( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					{
						if ( f.IsNotSerialized || f.IsDefined( typeof( CompilerGeneratedAttribute ), false ) && !IsStandIn( t ) ) continue;
						if ( IsStandIn( t ) || ( ( f.IsPublic || f.IsDefined( typeof( SerializeField ), true ) ) && !f.IsInitOnly && SerializableType( f.FieldType ) ) )
							list.Add( f );
					}
				}
				found = list.ToArray();
				s_serialized[type] = found;
				return found;
			}
		}

		internal static bool SerializableType( Type t )
		{
			if ( t.IsPrimitive || t.IsEnum || t == typeof( string ) || typeof( Object ).IsAssignableFrom( t ) ) return true;
			if ( t.IsArray ) return t.GetArrayRank() == 1 && SerializableType( t.GetElementType() );
			if ( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) ) return SerializableType( t.GetGenericArguments()[0] );
			if ( typeof( Delegate ).IsAssignableFrom( t ) || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition ) return false;
			if ( t.IsGenericType && !IsStandIn( t ) && t.Namespace != null && t.Namespace.StartsWith( "System" ) ) return false;
			return t.IsSerializable || IsStandIn( t ) && t.IsValueType;
		}

		internal static FieldInfo Find( Type type, string name )
		{
			for ( Type t = type; t != null; t = t.BaseType )
			{
				FieldInfo f = t.GetField( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				if ( f != null ) return f;
			}
			return null;
		}

		/// <summary>The stand-ins and the assemblies that use them (the game's scripts), loaded from
		/// the program's folder once.</summary>
		static Assembly[] GameAssemblies()
		{
			if ( s_ours != null ) return s_ours;
			foreach ( string dll in System.IO.Directory.GetFiles( AppContext.BaseDirectory, "*.dll" ) )
				try { Assembly.Load( AssemblyName.GetAssemblyName( dll ) ); } catch ( Exception ) { }
			s_ours = AppDomain.CurrentDomain.GetAssemblies()
				.Where( a => !a.IsDynamic && ( a == s_stubs || a.GetReferencedAssemblies().Any( r => r.Name == s_stubs.GetName().Name ) ) ).ToArray();
			return s_ours;
		}

		/// <summary>A type of the game or its stand-ins by full or short name.</summary>
		internal static Type TypeByName( string name )
		{
			lock ( s_byName )
			{
				if ( s_byName.TryGetValue( name, out Type found ) ) return found;
				Assembly[] ours = GameAssemblies();
				found = ours.Select( a => a.GetType( name, false ) ).FirstOrDefault( t => t != null );
				if ( found == null )
					foreach ( Assembly a in ours )
					{
						Type[] types;
						try { types = a.GetTypes(); } catch ( ReflectionTypeLoadException e ) { types = e.Types.Where( x => x != null ).ToArray(); }
						found = types.FirstOrDefault( x => x.Name == name && typeof( Object ).IsAssignableFrom( x ) ) ?? types.FirstOrDefault( x => x.Name == name );
						if ( found != null ) break;
					}
				if ( found == null ) throw new ArgumentException( "No type named " + name );
				s_byName[name] = found;
				return found;
			}
		}

		/// <summary>As the engine's deserializer does: a serialized field left null gets an empty
		/// string, array, list or a new instance of its serializable class.</summary>
		internal static void FillDefaults( object obj, int depth = 0 )
		{
			// Null fields stop being filled past a depth of 7 here; Unity's serializer nests up to
			// 10 levels.
			if ( depth > 7 ) return;
			foreach ( FieldInfo f in Serialized( obj.GetType() ) )
			{
				if ( IsStandIn( f.DeclaringType ) || f.GetValue( obj ) != null ) continue;
				Type t = f.FieldType;
				object value = null;
				if ( t == typeof( string ) ) value = "";
				else if ( t.IsArray ) value = Array.CreateInstance( t.GetElementType(), 0 );
				else if ( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) ) value = Activator.CreateInstance( t );
				else if ( t.IsClass && !typeof( Object ).IsAssignableFrom( t ) && SerializableType( t ) )
				{
					value = New( t );
					FillDefaults( value, depth + 1 );
				}
				if ( value != null ) f.SetValue( obj, value );
			}
		}

		internal static object New( Type t )
		{
			if ( t.IsValueType ) return Activator.CreateInstance( t );
			ConstructorInfo c = t.GetConstructor( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null );
			return c != null ? c.Invoke( null ) : RuntimeHelpers.GetUninitializedObject( t );
		}
	}

	/// <summary>Builds assets and prefabs from their JSON data files.</summary>
	static class DataReader
	{
		class Context
		{
			public string path;
			public GameObject root;
			public readonly List<Action> late = new List<Action>();
		}

		internal static Object ReadAsset( JToken data, Type asked, string path )
		{
			var ctx = new Context { path = path };
			EngineLoop.s_buildingAssets++;
			try
			{
				JObject o = data as JObject;
				bool prefab = o != null && ( o["components"] != null || o["children"] != null ) || asked == typeof( GameObject ) || typeof( Component ).IsAssignableFrom( asked );
				if ( prefab )
				{
					ctx.root = BuildObject( o ?? new JObject(), ctx, System.IO.Path.GetFileName( path ) );
					foreach ( Action a in ctx.late ) a();
					return ctx.root;
				}
				Type t = o?["type"] != null ? Fields.TypeByName( (string)o["type"] ) : asked == typeof( Object ) ? typeof( ScriptableObject ) : asked;
				var asset = (Object)Fields.New( t );
				asset.name = System.IO.Path.GetFileName( path );
				if ( o != null ) Populate( asset, o, ctx );
				Fields.FillDefaults( asset );
				foreach ( Action a in ctx.late ) a();
				if ( asset is ScriptableObject ) EngineLoop.SendNow( asset, "OnEnable" );
				return asset;
			}
			finally { EngineLoop.s_buildingAssets--; }
		}

		static GameObject BuildObject( JObject o, Context ctx, string defaultName )
		{
			var go = new GameObject( (string)o["name"] ?? defaultName );
			ctx.root = ctx.root ?? go;
			if ( o["active"] != null ) go.m_activeSelf = (bool)o["active"];
			if ( o["tag"] != null ) go.tag = (string)o["tag"];
			if ( o["layer"] != null ) go.layer = (int)o["layer"];
			foreach ( JObject c in ( o["components"] as JArray ?? new JArray() ).OfType<JObject>() )
			{
				Type t = Fields.TypeByName( (string)c["type"] );
				Component comp = go.AddComponent( t );
				if ( comp is Behaviour b && c["enabled"] != null ) b.m_enabled = (bool)c["enabled"];
				ctx.late.Add( () => { Populate( comp, c, ctx ); Fields.FillDefaults( comp ); } );
			}
			foreach ( JObject child in ( o["children"] as JArray ?? new JArray() ).OfType<JObject>() )
			{
				GameObject cg = BuildObject( child, ctx, "GameObject" );
				cg.transform.SetParent( go.transform, false );
			}
			return go;
		}

		static void Populate( object target, JObject o, Context ctx )
		{
			Type type = target.GetType();
			foreach ( JProperty p in o.Properties() )
			{
				if ( p.Name == "type" || p.Name == "enabled" && target is Behaviour ) continue;
				FieldInfo f = Fields.Find( type, p.Name );
				if ( f != null ) { f.SetValue( target, Read( p.Value, f.FieldType, ctx ) ); continue; }
				PropertyInfo prop = type.GetProperty( p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
				if ( prop != null && prop.CanWrite ) prop.SetValue( target, Read( p.Value, prop.PropertyType, ctx ) );
				else Debug.LogWarning( "Data file " + ctx.path + ": " + type.Name + " has no field " + p.Name );
			}
		}

		internal static object Read( JToken v, Type t, object ctxObject )
		{
			return Read( v, t, ctxObject as Context );
		}

		static object Read( JToken v, Type t, Context ctx )
		{
			if ( v == null || v.Type == JTokenType.Null ) return t.IsValueType ? Activator.CreateInstance( t ) : null;
			if ( t == typeof( string ) ) return v.Type == JTokenType.String ? (string)v : v.ToString( Newtonsoft.Json.Formatting.None );
			if ( t.IsEnum ) return v.Type == JTokenType.String ? Enum.Parse( t, (string)v ) : Enum.ToObject( t, (long)v );
			if ( t.IsPrimitive || t == typeof( decimal ) ) return v.ToObject( t );
			if ( t == typeof( object ) ) return v.ToObject<object>();
			if ( typeof( Object ).IsAssignableFrom( t ) ) return Reference( (string)v, t, ctx );
			if ( t.IsArray )
			{
				Type e = t.GetElementType();
				JArray a = (JArray)v;
				Array arr = Array.CreateInstance( e, a.Count );
				for ( int i = 0; i < a.Count; i++ ) arr.SetValue( Read( a[i], e, ctx ), i );
				return arr;
			}
			if ( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) )
			{
				Type e = t.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance( t );
				foreach ( JToken item in (JArray)v ) list.Add( Read( item, e, ctx ) );
				return list;
			}
			if ( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( Dictionary<,> ) )
			{
				Type[] args = t.GetGenericArguments();
				var dict = (IDictionary)Activator.CreateInstance( t );
				foreach ( JProperty p in ( (JObject)v ).Properties() ) dict[Read( new JValue( p.Name ), args[0], ctx )] = Read( p.Value, args[1], ctx );
				return dict;
			}
			// A nested object read from a JSON object is filled by Populate, which writes any
			// field or writable property whose name matches a key, private or not serialized, and
			// logs a warning for any other key; Unity's JsonUtility writes only serialized fields
			// and ignores unknown keys.
			object obj = Fields.New( t );
			if ( v is JArray values )
			{
				FieldInfo[] fs = t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
				for ( int i = 0; i < values.Count && i < fs.Length; i++ ) fs[i].SetValue( obj, Read( values[i], fs[i].FieldType, ctx ) );
			}
			else if ( v is JObject o ) Populate( obj, o, ctx );
			return obj;
		}

		/// <summary>"#child/path" names an object of the same prefab; anything else is a data file.</summary>
		static Object Reference( string path, Type t, Context ctx )
		{
			if ( string.IsNullOrEmpty( path ) ) return null;
			if ( path.StartsWith( "#" ) && ctx?.root != null )
			{
				string rel = path.Substring( 1 );
				Transform tr = rel.Length == 0 ? ctx.root.transform : ctx.root.transform.Find( rel );
				if ( tr == null ) { Debug.LogWarning( "Data file " + ctx.path + ": no object " + path ); return null; }
				if ( t == typeof( GameObject ) || t == typeof( Object ) ) return tr.gameObject;
				return tr.gameObject.GetComponent( t );
			}
			return Resources.Load( path, t );
		}
	}

	/// <summary>Copies objects for Instantiate: serialized fields are copied, references inside the
	/// copied hierarchy point at the copies.</summary>
	static class Cloner
	{
		internal static Object Clone( Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> place )
		{
			if ( original == null ) throw new ArgumentException( "The Object you want to instantiate is null." );
			GameObject source = original as GameObject ?? ( original as Component )?.gameObject;
			var map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
			if ( source == null )
			{
				var copy = (Object)Fields.New( original.GetType() );
				CopyFields( original, copy, map );
				copy.name = original.name + "(Clone)";
				if ( copy is ScriptableObject ) { EngineLoop.SendNow( copy, "Awake" ); EngineLoop.SendNow( copy, "OnEnable" ); }
				return copy;
			}

			var made = new List<GameObject>();
			EngineLoop.s_buildingAssets++;
			GameObject root;
			try { root = Mirror( source, map, made ); }
			finally { EngineLoop.s_buildingAssets--; }
			root.name = source.name + "(Clone)";
			foreach ( var pair in map.ToArray() )
				if ( pair.Key is Component sc && !( sc is Transform ) ) CopyFields( sc, (Component)pair.Value, map );

			if ( place != null )
			{
				root.transform.SetParent( parent, false );
				root.transform.position = place.Item1;
				root.transform.rotation = place.Item2;
			}
			else if ( parent != null ) root.transform.SetParent( parent, worldSpace );

			foreach ( GameObject go in made )
			{
				go.m_isAsset = false;
				EngineLoop.Register( go );
			}
			foreach ( GameObject go in made )
				foreach ( Component c in go.m_components )
					if ( c is MonoBehaviour mb ) EngineLoop.Track( mb );
			EngineLoop.Activate( root );
			return (Object)map[original];
		}

		static GameObject Mirror( GameObject src, Dictionary<object, object> map, List<GameObject> made )
		{
			var go = new GameObject( src.name, src.transform is RectTransform ? new[] { typeof( RectTransform ) } : new Type[0] );
			made.Add( go );
			map[src] = go;
			map[src.transform] = go.transform;
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_activeSelf = src.m_activeSelf;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			if ( src.transform is RectTransform rs ) ( (RectTransform)go.transform ).CopyRect( rs );
			foreach ( Component c in src.m_components )
			{
				if ( c is Transform || c.m_destroyed ) continue;
				var copy = (Component)Fields.New( c.GetType() );
				copy.m_gameObject = go;
				if ( c is Behaviour b ) ( (Behaviour)copy ).m_enabled = b.m_enabled;
				go.m_components.Add( copy );
				map[c] = copy;
			}
			foreach ( Transform child in src.transform.m_children )
			{
				GameObject cg = Mirror( child.gameObject, map, made );
				cg.transform.m_parent = go.transform;
				go.transform.m_children.Add( cg.transform );
			}
			return go;
		}

		internal static void CopyFields( object src, object dst, Dictionary<object, object> map )
		{
			foreach ( FieldInfo f in Fields.Serialized( src.GetType() ) )
				f.SetValue( dst, CloneValue( f.GetValue( src ), map, Fields.IsStandIn( f.DeclaringType ) ) );
		}

		static object CloneValue( object v, Dictionary<object, object> map, bool standIn )
		{
			switch ( v )
			{
				case null: return null;
				case Object o: return map.TryGetValue( o, out object m ) ? m : o;
				case string _: return v;
			}
			Type t = v.GetType();
			if ( t.IsPrimitive || t.IsEnum || typeof( Delegate ).IsAssignableFrom( t ) ) return v;
			if ( map.TryGetValue( v, out object done ) ) return done;
			if ( v is Array a )
			{
				Array copy = Array.CreateInstance( t.GetElementType(), a.Length );
				map[v] = copy;
				for ( int i = 0; i < a.Length; i++ ) copy.SetValue( CloneValue( a.GetValue( i ), map, standIn ), i );
				return copy;
			}
			if ( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) )
			{
				var copy = (IList)Activator.CreateInstance( t );
				map[v] = copy;
				foreach ( object item in (IList)v ) copy.Add( CloneValue( item, map, standIn ) );
				return copy;
			}
			if ( t.IsValueType && !Fields.Serialized( t ).Any() ) return v;
			if ( !Fields.SerializableType( t ) && !t.IsValueType ) return standIn ? v : null;
			object clone = Fields.New( t );
			// The map makes a plain serializable object that two fields point at stay one shared
			// copy in the clone; Unity's serializer, without SerializeReference, gives each field
			// its own instance.
			if ( !t.IsValueType ) map[v] = clone;
			CopyFields( v, clone, map );
			return clone;
		}
	}

	public static partial class JsonUtility
	{
		public static T FromJson<T>( string json ) { return (T)FromJson( json, typeof( T ) ); }
		public static object FromJson( string json, Type type )
		{
			// Any type is built here, components and ScriptableObjects included; Unity's
			// JsonUtility.FromJson throws an ArgumentException for MonoBehaviour and
			// ScriptableObject types.
			object obj = Fields.New( type );
			FromJsonOverwrite( json, obj );
			return obj;
		}

		public static void FromJsonOverwrite( string json, object objectToOverwrite )
		{
			if ( string.IsNullOrEmpty( json ) ) return;
			JObject o = JObject.Parse( json );
			foreach ( FieldInfo f in Fields.Serialized( objectToOverwrite.GetType() ) )
			{
				if ( o.TryGetValue( f.Name, out JToken value ) && !typeof( Object ).IsAssignableFrom( f.FieldType ) )
					f.SetValue( objectToOverwrite, DataReader.Read( value, f.FieldType, null ) );
			}
		}
	}
}
