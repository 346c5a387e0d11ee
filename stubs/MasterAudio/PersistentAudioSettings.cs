// Stand-in for the sound library's kept settings (not the real one): the mute switches are kept
// in PlayerPrefs; null until first set.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public static class PersistentAudioSettings
	{
		const string MusicMutedKey = "MA_musicMuted";
		const string MixerMutedKey = "MA_mixerMuted";

		public static bool? MusicMuted { get { return Get( MusicMutedKey ); } set { Set( MusicMutedKey, value ); } }
		public static bool? MixerMuted { get { return Get( MixerMutedKey ); } set { Set( MixerMutedKey, value ); } }

		static bool? Get( string key )
		{
			if ( !PlayerPrefs.HasKey( key ) ) return null;
			return PlayerPrefs.GetInt( key ) != 0;
		}

		static void Set( string key, bool? value )
		{
			if ( value.HasValue ) PlayerPrefs.SetInt( key, value.Value ? 1 : 0 );
			else PlayerPrefs.DeleteKey( key );
			PlayerPrefs.Save();
		}
	}
}
