using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sounds picked by a key, such as the car's audio key or the ground type. A key with no entry
/// plays nothing.
/// </summary>
[Serializable]
public class MasterAudioCollection
{
	[Serializable]
	public class Entry
	{
		public string m_key;
		public MasterAudioLink m_link;
	}

	public List<Entry> m_entries = new List<Entry>();

	private MasterAudioLink Find(string key)
	{
		Entry entry = m_entries.Find(e => e.m_key == key);
		return entry == null ? null : entry.m_link;
	}

	public void Play(string key)
	{
		Play(key, null);
	}

	public void Play(string key, Transform source)
	{
		MasterAudioLink link = Find(key);
		if (link != null)
			link.Play(source);
	}

	/// <summary>
	/// With no entry for the key, a running loop stops.
	/// </summary>
	public void PlayLoop(string key, Transform source, ref MasterAudioLoopLink loop)
	{
		MasterAudioLink link = Find(key);
		if (link != null)
			link.PlayLoop(source, ref loop);
		else
			loop.Stop();
	}
}
