using DarkTonic.MasterAudio;

/// <summary>
/// A looping sound started by MasterAudioLink.PlayLoop; it plays until stopped. Stop and SetPitch
/// (MasterAudioLoopLinkExtensions) may be called on a loop that was never started, which is
/// still null.
/// </summary>
public class MasterAudioLoopLink
{
	private string m_audioId;
	internal float m_pitch = 1.0f;

	public bool IsPlaying
	{
		get { return m_audioId != null; }
	}

	internal void Begin(string audioId)
	{
		if (string.IsNullOrEmpty(audioId))
		{
			End();
			return;
		}
		if (audioId == m_audioId)
			return;
		m_audioId = audioId;
		MasterAudio.PlaySound(m_audioId, 1.0f, m_pitch);
	}

	internal void End()
	{
		m_audioId = null;
	}
}
