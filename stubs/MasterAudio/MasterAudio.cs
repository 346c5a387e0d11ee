// Stand-in for the sound library DarkTonic.MasterAudio (not the real one): it plays nothing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	/// <summary>The sound manager component (Bootstrap creates it from a prefab).</summary>
	public class MasterAudio : MonoBehaviour
	{
		public static void PlaySound( string sType, float volumePercentage, float pitch ) { }
	}
}
