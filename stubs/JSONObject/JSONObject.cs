// Stand-in for the JSONObject JSON tree library (not the real one): a small working replacement
// that parses (with Newtonsoft.Json's reader) and writes JSON. String values are kept as they
// stand in the JSON text, escapes not undone, and are written back as they are, as the callers
// expect: PlayfabManager.ValidateReceipt unescapes a receipt's payload itself, and
// Events.Event.TournamentReward.Serialize escapes the quotes of the car text it adds. An object
// keeps its keys in order, duplicates included.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class JSONObject
{
	enum Kind { Null, String, Number, Bool, Array, Object }

	Kind m_kind;
	string m_str;
	double m_n;
	bool m_b;

	/// <summary>The values of an array or object (in key order); null for other values.</summary>
	public List<JSONObject> list;
	/// <summary>The keys of an object; null for other values.</summary>
	public List<string> keys;

	/// <summary>An empty object.</summary>
	public JSONObject() : this( Kind.Object ) { }

	/// <summary>Parses the text; empty or malformed text gives a null value (malformed is logged).</summary>
	public JSONObject( string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false ) : this( Kind.Null )
	{
		if ( string.IsNullOrWhiteSpace( str ) ) return;
		try
		{
			var reader = new JsonTextReader( new StringReader( str ) ) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
			if ( reader.Read() ) CopyFrom( Read( reader ) );
		}
		catch ( JsonException e )
		{
			Debug.LogWarning( "JSONObject: improper JSON: " + e.Message );
		}
	}

	JSONObject( Kind kind )
	{
		m_kind = kind;
		if ( kind == Kind.Array || kind == Kind.Object ) list = new List<JSONObject>();
		if ( kind == Kind.Object ) keys = new List<string>();
	}

	static JSONObject Read( JsonTextReader reader )
	{
		JSONObject o;
		switch ( reader.TokenType )
		{
			case JsonToken.StartObject:
				o = new JSONObject( Kind.Object );
				while ( reader.Read() && reader.TokenType != JsonToken.EndObject )
				{
					o.keys.Add( (string)reader.Value );
					reader.Read();
					o.list.Add( Read( reader ) );
				}
				return o;
			case JsonToken.StartArray:
				o = new JSONObject( Kind.Array );
				while ( reader.Read() && reader.TokenType != JsonToken.EndArray ) o.list.Add( Read( reader ) );
				return o;
			case JsonToken.String:
				string quoted = JsonConvert.ToString( (string)reader.Value );
				return new JSONObject( Kind.String ) { m_str = quoted.Substring( 1, quoted.Length - 2 ) };
			case JsonToken.Integer:
			case JsonToken.Float:
				return new JSONObject( Kind.Number ) { m_n = Convert.ToDouble( reader.Value, CultureInfo.InvariantCulture ) };
			case JsonToken.Boolean:
				return new JSONObject( Kind.Bool ) { m_b = (bool)reader.Value };
			case JsonToken.Null:
				return new JSONObject( Kind.Null );
			default:
				throw new JsonReaderException( "unexpected " + reader.TokenType );
		}
	}

	void CopyFrom( JSONObject o )
	{
		m_kind = o.m_kind; m_str = o.m_str; m_n = o.m_n; m_b = o.m_b; list = o.list; keys = o.keys;
	}

	public bool IsString { get { return m_kind == Kind.String; } }
	public bool IsNull { get { return m_kind == Kind.Null; } }

	public int Count { get { return list == null ? 0 : list.Count; } }

	public JSONObject this[int index] { get { return list[index]; } }
	public JSONObject this[string key] { get { return GetField( key ); } }

	public bool HasField( string name ) { return keys != null && keys.Contains( name ); }

	/// <summary>The first value under the key; null if there is none.</summary>
	public JSONObject GetField( string name )
	{
		int index = keys == null ? -1 : keys.IndexOf( name );
		return index < 0 ? null : list[index];
	}

	/// <summary>A number (truncated), a string holding a whole number, or a bool as 0/1; otherwise 0.</summary>
	public int AsInt
	{
		get
		{
			int i;
			switch ( m_kind )
			{
				case Kind.Number: return (int)m_n;
				case Kind.Bool: return m_b ? 1 : 0;
				case Kind.String: return int.TryParse( m_str, NumberStyles.Integer, CultureInfo.InvariantCulture, out i ) ? i : 0;
				default: return 0;
			}
		}
	}

	/// <summary>A string's text as written in the JSON; other values as JSON text; null for null.</summary>
	public string AsString { get { return m_kind == Kind.String ? m_str : m_kind == Kind.Null ? null : ToString(); } }

	public void AddField( string name, int val ) { AddField( name, new JSONObject( Kind.Number ) { m_n = val } ); }
	public void AddField( string name, string val ) { AddField( name, val == null ? new JSONObject( Kind.Null ) : new JSONObject( Kind.String ) { m_str = val } ); }

	public void AddField( string name, JSONObject obj )
	{
		if ( m_kind == Kind.Null ) CopyFrom( new JSONObject( Kind.Object ) );
		keys.Add( name );
		list.Add( obj ?? new JSONObject( Kind.Null ) );
	}

	public void SetField( string name, int val )
	{
		int index = keys == null ? -1 : keys.IndexOf( name );
		if ( index < 0 ) AddField( name, val );
		else list[index] = new JSONObject( Kind.Number ) { m_n = val };
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		Write( sb );
		return sb.ToString();
	}

	void Write( StringBuilder sb )
	{
		switch ( m_kind )
		{
			case Kind.String: sb.Append( '"' ).Append( m_str ).Append( '"' ); break;
			case Kind.Number: sb.Append( m_n.ToString( "R", CultureInfo.InvariantCulture ) ); break;
			case Kind.Bool: sb.Append( m_b ? "true" : "false" ); break;
			case Kind.Null: sb.Append( "null" ); break;
			default:
				sb.Append( m_kind == Kind.Object ? '{' : '[' );
				for ( int i = 0; i < list.Count; i++ )
				{
					if ( i > 0 ) sb.Append( ',' );
					if ( m_kind == Kind.Object ) sb.Append( JsonConvert.ToString( keys[i] ) ).Append( ':' );
					list[i].Write( sb );
				}
				sb.Append( m_kind == Kind.Object ? '}' : ']' );
				break;
		}
	}
}
