/*
 * Makes one settings button behave by m_toggleType. OnEnable reads the stored state, shows it
 * through SetIcon or SetText, and binds the toggle delegates. Toggle and ToggleValue then dispatch
 * through those delegates. PLAYER_PREF stores 1 or 0 under m_saveID, CYCLE_OPTIONS stores one of
 * m_optionAmount as a float under m_saveID, and the mute types read and write
 * PersistentAudioSettings. Toggle must not run before OnEnable has bound a delegate; the default
 * case binds none.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIToggleButton : MonoBehaviour
{
	[SerializeField]
	private ToggleType m_toggleType;

	[SerializeField]
	private Image m_icon;

	[SerializeField]
	private bool m_iconSwitching = true;

	//Switching icons
	[SerializeField]
	private Sprite m_onSprite;
	[SerializeField]
	private Sprite m_offSprite;

	//Switching objects
	[SerializeField]
	private GameObject[] m_onObjects;
	[SerializeField]
	private GameObject[] m_offObjects;
	[SerializeField]
	private Button3D[] m_disableObjects;


	[SerializeField]
	private Text m_text;

	//AMount
	[SerializeField]
	private float[] m_optionAmount;
	[SerializeField]
	private string[] m_optionText;
	/// <summary>
	/// Used as the initial 0 or 1 for PLAYER_PREF and as an index into m_optionAmount for
	/// CYCLE_OPTIONS.
	/// </summary>
	[SerializeField]
	private int m_default = 1;

	[SerializeField]
	private string m_saveID;

	[SerializeField]
	private UnityEvent m_onChange;

	private System.Action m_toggleFunc;
	private System.Action<bool> m_toggleValueFunc;

	private void OnEnable()
	{
		switch (m_toggleType)
		{
			case ToggleType.PLAYER_PREF:
				if (!PlayerPrefs.HasKey(m_saveID))
				{
					PlayerPrefs.SetInt(m_saveID, m_default);
					PlayerPrefs.Save();
				}
				SetIcon(PlayerPrefs.GetInt(m_saveID) == 1);
				m_toggleFunc = TogglePlayerPrefs;
				m_toggleValueFunc = TogglePlayerPrefs;
				break;
			case ToggleType.MUTE_MUSIC:
				// A null mute setting counts as not muted, and the icon shows "on" when audio is
				// not muted.
				SetIcon(!(PersistentAudioSettings.MusicMuted??false));
				m_toggleFunc = ToggleMuteAudio;
				m_toggleValueFunc = ToggleMuteAudio;
				break;
			case ToggleType.MUTE_SFX:
				SetIcon(!(PersistentAudioSettings.MixerMuted??false));
				m_toggleFunc = ToggleMuteAudio;
				m_toggleValueFunc = ToggleMuteAudio;
				break;
			case ToggleType.CYCLE_OPTIONS:
				if (!PlayerPrefs.HasKey(m_saveID))
				{
					PlayerPrefs.SetFloat(m_saveID, m_optionAmount[m_default]);
					PlayerPrefs.Save();
				}
				float val = PlayerPrefs.GetFloat(m_saveID);
				// FindIndex gives -1 if the stored float matches no option; SetText clamps that to
				// the first label.
				SetText(Array.FindIndex(m_optionAmount, (x => x == val)));
				m_toggleFunc = ToggleCycleOption;
				break;
			default:
				break;

		}
	}

	public void Toggle()
	{
		m_toggleFunc();
		if (m_onChange != null)
		{
			m_onChange.Invoke();
		}
	}

	public void ToggleValue(bool val)
	{
		// CYCLE_OPTIONS never binds m_toggleValueFunc, so it is skipped here.
		if (m_toggleType != ToggleType.CYCLE_OPTIONS) 
			m_toggleValueFunc(val);
	}

	private void SetIcon(bool isOn)
	{
		if (m_iconSwitching)
			m_icon.sprite = isOn ? m_onSprite : m_offSprite;
		else
		{
			// Without icon switching, the on-state is shown by toggling object groups, and
			// Button3D instances are disabled while off.
			for (int i = 0;  i < m_onObjects.Length; i++)
				m_onObjects[i].SetActive(isOn);
			for (int i = 0; i < m_offObjects.Length; i++)
				m_offObjects[i].SetActive(!isOn);

			for (int i = 0; i < m_disableObjects.Length; i++)
				m_disableObjects[i].isDisabled = !isOn;
		}
	}

	private void SetText(int index)
	{
		m_text.text = I2.Loc.ScriptLocalization.Get(m_optionText[Mathf.Max(0, Mathf.Min(m_optionText.Length - 1, index))]);
	}

	private void TogglePlayerPrefs()
	{
		// Parsed as (value + 1) & 1, so 1 becomes 0 and 0 becomes 1.
		int newVal = PlayerPrefs.GetInt(m_saveID) + 1 & 1;
		PlayerPrefs.SetInt(m_saveID, newVal);
		SetIcon(newVal == 1);
		PlayerPrefs.Save();
	}

	private void TogglePlayerPrefs(bool val)
	{
		PlayerPrefs.SetInt(m_saveID, val ? 1 : 0);
		SetIcon(val);
		PlayerPrefs.Save();
	}

	private void ToggleMuteAudio()
	{
		bool muted;
		if (m_toggleType == ToggleType.MUTE_MUSIC)
		{
			muted = !(PersistentAudioSettings.MusicMuted??false);
			PersistentAudioSettings.MusicMuted = muted;
		}
		else
		{
			muted = !(PersistentAudioSettings.MixerMuted??false);
			PersistentAudioSettings.MixerMuted = muted;
		}
		SetIcon(!muted);
	}

	private void ToggleMuteAudio(bool val)
	{
		// Unlike the parameterless toggle, this sets both music and mixer mute regardless of
		// m_toggleType. Here val means muted.
		PersistentAudioSettings.MixerMuted = val;
		PersistentAudioSettings.MusicMuted = val;
		SetIcon(!val);
	}

	private void ToggleCycleOption()
	{
		float val = PlayerPrefs.GetFloat(m_saveID);
		// An unrecognised stored value counts as index 0, so it moves to index 1. Past the last
		// option it wraps to 0: with three options, index 2 goes to 0.
		int valIndex = Mathf.Max(0, Array.FindIndex(m_optionAmount, (x => x == val))) + 1;
		if (valIndex >= m_optionAmount.Length)
			valIndex = 0;
		PlayerPrefs.SetFloat(m_saveID, m_optionAmount[valIndex]);
		PlayerPrefs.Save();
		SetText(valIndex);
	}

	public void RefreshNotifications()
	{
		Bootstrap.Instance.NotificationManager.UpdateNotifications();
	}

	public enum ToggleType
	{
		PLAYER_PREF = 0,
		MUTE_MUSIC = 1, 	
		CYCLE_OPTIONS = 2,
		MUTE_SFX = 3,
	}
}
