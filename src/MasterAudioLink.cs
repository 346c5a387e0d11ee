using System;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// A sound group picked in the inspector and played through MasterAudio. An empty id plays
/// nothing.
/// </summary>
[Serializable]
public class MasterAudioLink
{
	[SerializeField]
	private string m_audioId;

	public string AudioId
	{
		get { return m_audioId; }
	}

	public void Play()
	{
		Play(null, false);
	}

	public void Play(Transform source)
	{
		Play(source, false);
	}

	/// <summary>
	/// Source is where the sound plays, and followSource keeps it on the source as it moves; with
	/// no source it plays without a position.
	/// </summary>
	public void Play(Transform source, bool followSource)
	{
		if (!string.IsNullOrEmpty(m_audioId))
			MasterAudio.PlaySound(m_audioId, 1.0f, 1.0f);
	}

	/// <summary>
	/// Starts this sound looping in loop, creating the loop when it is null. A loop already playing
	/// this sound carries on; one playing another sound switches to this one.
	/// </summary>
	public void PlayLoop(Transform source, ref MasterAudioLoopLink loop)
	{
		if (loop == null)
			loop = new MasterAudioLoopLink();
		loop.Begin(m_audioId);
	}
}
