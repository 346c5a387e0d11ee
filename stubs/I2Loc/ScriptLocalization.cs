// Stand-in for the localisation library I2.Loc (not the real one): terms are looked up in
// Resources/I2Languages.json, { "<language>": { "<term>": "<text>" } }; a missing term gives the
// term itself.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Get looks terms up in LocalizationManager's cached table for CurrentLanguage, which is
	/// reloaded when the Resources root changes; an engine reset clears it and restores English.
	/// </summary>
	public static class ScriptLocalization
	{
		public static string Get( string Term )
		{
			if ( Term == null ) return null;
			Dictionary<string, string> terms;
			string text;
			if ( LocalizationManager.Languages().TryGetValue( LocalizationManager.CurrentLanguage, out terms ) && terms.TryGetValue( Term, out text ) )
				return text;
			return Term;
		}

		public static string GetFormat( string Term, params object[] args )
		{
			return string.Format( Get( Term ), args );
		}
	}

	public static class LocalizationManager
	{
		const string DataFile = "I2Languages.json";

		static Dictionary<string, Dictionary<string, string>> s_languages;
		static string s_loadedFrom;

		static LocalizationManager()
		{
			EngineLoop.Resetting += () => { s_languages = null; CurrentLanguage = "English"; };
		}

		public static string CurrentLanguage { get; set; } = "English";

		internal static Dictionary<string, Dictionary<string, string>> Languages()
		{
			string file = Path.Combine( Resources.RootFolder, DataFile );
			if ( s_languages == null || s_loadedFrom != file )
			{
				s_loadedFrom = file;
				s_languages = File.Exists( file )
					? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>( File.ReadAllText( file ) )
					: new Dictionary<string, Dictionary<string, string>>();
			}
			return s_languages;
		}
	}
}
