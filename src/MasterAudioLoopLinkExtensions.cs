/// <summary>
/// Callers stop loops they may never have started, so these accept a null loop and do nothing.
/// </summary>
public static class MasterAudioLoopLinkExtensions
{
	public static void Stop(this MasterAudioLoopLink loop)
	{
		if (loop != null)
			loop.End();
	}

	public static void SetPitch(this MasterAudioLoopLink loop, float pitch)
	{
		if (loop != null)
			loop.m_pitch = pitch;
	}
}
