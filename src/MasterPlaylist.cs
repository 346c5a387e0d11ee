using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// The music player (a Bootstrap prefab): one playlist at a time, named by its sound group.
/// </summary>
public class MasterPlaylist : MonoBehaviour
{
	/// <summary>
	/// The looping playlist now playing; null after a one-shot, which stops the music.
	/// </summary>
	private string m_playlist;

	/// <summary>
	/// Switches to the playlist. With keepIfPlaying, asking for the looping playlist already
	/// playing leaves it running instead of starting it again.
	/// </summary>
	public void Play(string playlist, bool loop, bool keepIfPlaying)
	{
		if (keepIfPlaying && playlist == m_playlist)
			return;
		m_playlist = loop ? playlist : null;
		MasterAudio.PlaySound(playlist, 1.0f, 1.0f);
	}
}
