// Stand-in for the engine's asset loading (not the engine itself): assets and prefabs are JSON
// files under Resources/ at the repository root; a path with no file gives a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public partial class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return m_asset; } }
	}

	public static partial class Resources
	{
		static string s_root;
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		/// <summary>The Resources folder: found above the program, or set by the host and the tests.</summary>
		public static string RootFolder
		{
			get { return s_root ?? ( s_root = FindRoot() ); }
			set { s_root = value; ClearCache(); }
		}

		static string FindRoot()
		{
			foreach ( string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() } )
				for ( DirectoryInfo d = new DirectoryInfo( start ); d != null; d = d.Parent )
					if ( Directory.Exists( Path.Combine( d.FullName, "Resources" ) ) && File.Exists( Path.Combine( d.FullName, "Game.sln" ) ) )
						return Path.Combine( d.FullName, "Resources" );
			return Path.Combine( Directory.GetCurrentDirectory(), "Resources" );
		}

		internal static void ClearCache() { s_cache.Clear(); }

		internal static string FileOf( string path ) { return Path.Combine( RootFolder, path.Replace( '\\', '/' ) + ".json" ); }

		public static T Load<T>( string path ) where T : Object { return (T)Load( path, typeof( T ) ); }

		public static Object Load( string path, Type type )
		{
			Object asset = LoadAsset( path, type );
			if ( asset is GameObject go && typeof( Component ).IsAssignableFrom( type ) ) return go.GetComponent( type );
			if ( asset != null && !type.IsInstanceOfType( asset ) ) return null;
			return asset;
		}

		static Object LoadAsset( string path, Type type )
		{
			if ( s_cache.TryGetValue( path, out Object cached ) && cached != null ) return cached;
			string file = FileOf( path );
			Object asset;
			if ( File.Exists( file ) ) asset = DataReader.ReadAsset( JToken.Parse( File.ReadAllText( file ) ), type, path );
			else asset = Placeholder( path, type );
			if ( asset != null ) s_cache[path] = asset;
			return asset;
		}

		/// <summary>Missing art: an empty object of the asked type, named after the path.</summary>
		static Object Placeholder( string path, Type type )
		{
			if ( type == typeof( Object ) || type == typeof( Texture ) ) type = type == typeof( Texture ) ? typeof( Texture2D ) : typeof( GameObject );
			if ( type.IsAbstract ) return null;
			string name = Path.GetFileName( path );
			EngineLoop.s_buildingAssets++;
			try
			{
				if ( type == typeof( GameObject ) || typeof( Component ).IsAssignableFrom( type ) )
				{
					var go = new GameObject( name );
					if ( typeof( Component ).IsAssignableFrom( type ) ) go.AddComponent( type );
					return go;
				}
				var o = (Object)Activator.CreateInstance( type, true );
				o.name = name;
				return o;
			}
			finally { EngineLoop.s_buildingAssets--; }
		}

		public static ResourceRequest LoadAsync<T>( string path ) where T : Object { return LoadAsync( path, typeof( T ) ); }
		public static ResourceRequest LoadAsync( string path, Type type )
		{
			var request = new ResourceRequest();
			EngineLoop.Post( () => { request.m_asset = Load( path, type ); request.Complete(); } );
			return request;
		}
	}
}
