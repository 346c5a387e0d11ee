/*
 * Times a checkpoint race and cross-fades the racing HUD against the minimap. Setting
 * CurrentCheckpoint drives the race state. Null cancels the race: it zeroes the time, raises a
 * RaceCancelled network event and fades the HUD out. A checkpoint resets the per-checkpoint timer
 * and fades the HUD in if it is hidden. Update adds to both timers while a checkpoint is set and
 * cancels the race once the per-checkpoint timer reaches the timeout. FinishLap reports the lap
 * time to the Playfab manager and the network, then tracks the best lap for this session.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ExitGames.Client.Photon;

public class RaceManager : MonoBehaviour 
{
	[SerializeField]
	private CanvasGroup m_racingHUD 		= null;
	[SerializeField]
	private CanvasGroup m_minimapHUD 		= null;
	[SerializeField]
	private Text m_currentTimeText 			= null;
	[SerializeField]
	private Text m_bestTimeText 			= null;
	[SerializeField]
	private GameObject m_flagIcon 			= null;
	[SerializeField]
	private GameObject m_newBextPFX 		= null;
	[HeaderAttribute("Audio")]
	[SerializeField]
	[MasterAudioBusGroup("Interface")]
	private MasterAudioLink m_startRaceSFX	= null;
	[SerializeField]
	[MasterAudioBusGroup("Interface")]
	private MasterAudioLink m_endRaceSFX	= null;
	[SerializeField]
	[MasterAudioBusGroup("Interface")]
	private MasterAudioLink m_wrongCheckpointSFX	= null;
	[SerializeField]
	[MasterAudioBusGroup("Interface")]
	private MasterAudioLink m_rightCheckpointSFX	= null;
	[HeaderAttribute("Colours")]
	[SerializeField]
	private Color m_startColour;
	[SerializeField]
	private Color m_checkpointColor;


	[SerializeField]
	private float m_fadeTime				= 1f;
	[SerializeField]
	private float m_timeoutTime				= 10f;

	/// <summary>
	/// Total race seconds, accumulated only while a checkpoint is set and reset on start, on cancel
	/// and on lap finish.
	/// </summary>
	private float m_currentTime;
	/// <summary>
	/// Seconds since the last checkpoint was set; Update compares it with m_timeoutTime.
	/// </summary>
	private float m_currentCheckpointTime;
	/// <summary>
	/// Best lap this session, where 0 means none yet.
	/// </summary>
	private float m_bestTime;
	private RacingCheckpoint m_currentCheckpoint;
	/// <summary>
	/// True while FadeHUDOut runs, so FadeHUDIn can wait until it ends.
	/// </summary>
	private bool m_fadingOut;

	public RacingCheckpoint CurrentCheckpoint
	{
		get { return m_currentCheckpoint; }
		set
		{
			m_currentCheckpoint = value;

			if (m_currentCheckpoint == null)
			{
				m_currentTime = 0;
				// m_currentTime was just zeroed, so the cancel event always carries 0.
				PhotonNetwork.RaiseEvent((byte)Bootstrap.NetEventType.RaceCancelled, m_currentTime, true, new RaiseEventOptions());
				// Finish race
				StartCoroutine(FadeHUDOut());
			}
			else
			{
				m_currentCheckpointTime = 0;
				
				// The fade-in runs only when the HUD is inactive, so on later checkpoints the HUD
				// stays as it is.
				if (!m_racingHUD.gameObject.activeSelf)
					StartCoroutine(FadeHUDIn());
			
				// Update is called directly so the time texts refresh in this frame.
				Update();
			}
		}
	}

	[HideInInspector]
	public int m_raceDirection;

	void Timeout()
	{
	}

	public void WrongCheckpoint()
	{
		// In UI show message
		Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.RACE,
													m_checkpointColor, "Wrong Checkpoint");
		m_wrongCheckpointSFX.Play();
	}

	public void CorrectCheckpoint()
	{
		Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.RACE,
													m_checkpointColor, "Checkpoint");
		
		m_rightCheckpointSFX.Play();
	}

	/// <summary>
	/// Resets only the total time; the per-checkpoint timer is reset by the CurrentCheckpoint
	/// setter.
	/// </summary>
	public void StartedRace()
	{
		m_currentTime = 0;
		Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.RACE,
													m_startColour, "Start Race");
		m_startRaceSFX.Play();
	}

	public void FinishedRace()
	{
	}

	IEnumerator FadeHUDOut()
	{
		m_fadingOut = true;

		float timer = 0;
		while (timer < m_fadeTime)
		{
			// With m_fadeTime 1 and timer 0.25, the racing HUD alpha is 0.75 and the minimap alpha
			// is 0.25.
			m_racingHUD.alpha = 1 - timer / m_fadeTime;
			m_minimapHUD.alpha = timer / m_fadeTime;
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		m_fadingOut = false;

		// The loop can stop short of exact 0 or 1, so the final alphas are set here.
		m_racingHUD.gameObject.SetActive(false);
		m_racingHUD.alpha = 0;
		m_minimapHUD.alpha = 1;
	}

	IEnumerator FadeHUDIn()
	{
		// Wait for any fade out to finish
		yield return new WaitWhile(() => m_fadingOut);

		m_racingHUD.gameObject.SetActive(true);
		m_racingHUD.alpha = 0;

		float timer = 0;
		while (timer < m_fadeTime)
		{
			m_racingHUD.alpha = timer / m_fadeTime;
			m_minimapHUD.alpha = 1 - timer / m_fadeTime;
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		m_racingHUD.alpha = 1;
		m_minimapHUD.alpha = 0;
	}

	void Update()
	{
		if (CurrentCheckpoint != null)
		{
			m_currentTime += Time.deltaTime;
			m_currentCheckpointTime += Time.deltaTime;

			// With the default of 10, ten seconds without a new checkpoint clamp the timer and
			// cancel the race through the setter.
			if (m_currentCheckpointTime >= m_timeoutTime)
			{
				m_currentCheckpointTime = m_timeoutTime;
				CurrentCheckpoint = null;
				Timeout();
				StartCoroutine(FadeHUDOut());
			}
		}

		m_currentTimeText.text = FormatTime(m_currentTime);

		// A stored best of 0 means no best time yet and is shown as dashes.
		if (Bootstrap.Instance.PlayfabManager.GetBestRaceTime() == 0)
			m_bestTimeText.text = ScriptLocalization.GetFormat("Best", "--:--:--");
		else
			m_bestTimeText.text = ScriptLocalization.GetFormat("Best", FormatTime(Bootstrap.Instance.PlayfabManager.GetBestRaceTime()));
	}

	/// <summary>
	/// Formats seconds as minutes:seconds:hundredths. For example, 75.5 gives minutes 1, seconds
	/// floor(75.5 - 60) = 15 and hundredths 0.5 * 100 = 50, so the result is 01:15:50.
	/// </summary>
	public static string FormatTime(float time)
	{
		float minutes = Mathf.Floor(time / 60);
		return string.Format("{0:D2}:{1:D2}:{2:D2}",
		                     (int)minutes,
		                     (int)Mathf.Floor(time - (minutes * 60)),
		                     (int)((time % 1) * 100));
	}
	
	public void FinishLap()
	{
		
		// This check runs before m_bestTime is updated, and with no best yet (0) it is false, so
		// the first lap shows no effect.
		if (m_currentTime < m_bestTime)
		{
			Instantiate(m_newBextPFX, m_flagIcon.transform, false);
		}
		// The lap time is sent every lap, whether or not it beats the session best.
		Bootstrap.Instance.PlayfabManager.SetBestRaceTime(m_currentTime);

		PhotonNetwork.RaiseEvent((byte)Bootstrap.NetEventType.RaceTime, m_currentTime, true, new RaiseEventOptions());

		Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.RACE, m_startColour, "End Race", FormatTime(m_currentTime));
		m_endRaceSFX.Play();

		// Because 0 means no best yet, the first lap always becomes the best.
		if (m_bestTime == 0 || m_currentTime < m_bestTime)
			m_bestTime = m_currentTime;

		// The total resets and the text refreshes at once, while timing continues as long as a
		// checkpoint stays set.
		m_currentTime = 0;
		Update();
	}
}
