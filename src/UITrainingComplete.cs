/*
 * Runs the end-of-tutorial screens. The "all done" panel slides off left while the name-entry
 * panel slides in from 1600 units right. A submitted nickname is checked for length, then sent to
 * PlayfabManager. Its callback either dismisses the message window and leaves the tutorial, or
 * shows localized retry text on a recoloured, shaken backing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITrainingComplete : MonoBehaviour
{
	[Header("Sequencing")]
	[SerializeField]
	private Transform m_allDone;
	[SerializeField]
	private Transform m_nameEntry;
	[SerializeField]
	private AnimationCurve m_animCurve;

	[SerializeField]
	private InputField m_inputField;

	[Header("Name Entry Stuff")]
	[SerializeField]
	private Image m_infoBacking;
	[SerializeField]
	private Text m_infoText;
	[SerializeField]
	private string m_tryAgainInfo;
	/// <summary>
	/// Index 0 is the neutral colour while submitting and index 1 the failure colour, so at least
	/// two entries are required.
	/// </summary>
	[SerializeField]
	private Color[] m_backingColors;
	[SerializeField]
	private GameObject m_loadingSwirl;
	[SerializeField]
	private GameObject m_submitButton;
	[SerializeField]
	private AnimationCurve m_shakeCurve;

	[Header("Finished Tute")]
	[SerializeField]
	private UIMenuGenericMessagePopUp m_messageWindow;

	private float m_offScreen = 1600f;

	private void OnEnable()
	{
		m_allDone.gameObject.SetActive(true);
		m_nameEntry.gameObject.SetActive(true);
		// Places the name panel off-screen right so NextScreen can slide it in.
		m_nameEntry.transform.localPosition = Vector3.right*m_offScreen;
	}

	public void NextScreen()
	{
		StartCoroutine(AnimateScreen(m_allDone, m_nameEntry, true));
	}

	private IEnumerator AnimateScreen(Transform oldT, Transform newT, bool isAdvancing)
	{
		float timer = 0f;
		float animTime = 0.4f;
		while (timer < animTime)
		{
			if (isAdvancing)
			{
				// Advancing moves the old panel left and brings the new one in from the right; the
				// other branch does the mirror image.
				oldT.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.left*m_offScreen,
					m_animCurve.Evaluate(timer/animTime));
				newT.localPosition = Vector3.LerpUnclamped(Vector3.right*m_offScreen, Vector3.zero,
					m_animCurve.Evaluate(timer/animTime));
			}
			else
			{
				oldT.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.right*m_offScreen,
					m_animCurve.Evaluate(timer/animTime));
				newT.localPosition = Vector3.LerpUnclamped(Vector3.left*m_offScreen, Vector3.zero,
					m_animCurve.Evaluate(timer/animTime));
			}
			timer += Time.deltaTime;
			yield return null;
		}

		// Snaps to centre because the last frame rarely reaches t = 1. Focus is given to the input
		// field only once the name panel has arrived.
		newT.localPosition = Vector3.zero;
		if (newT == m_nameEntry)
		{
			m_inputField.Select();
		}
	}

	#region NameEntry

	public void NameSubmitted()
	{
		m_infoBacking.color = m_backingColors[0];
		// The submit button is hidden until a result arrives, which blocks duplicate submissions
		// while the request is pending.
		m_submitButton.SetActive(false);
		m_infoText.gameObject.SetActive(false);
		string nickname = m_inputField.text;
		// Accepts 3 to 13 characters. Shorter or longer names fail locally without a request.
		if (nickname.Length >= 3 && nickname.Length < 14)
		{
			m_loadingSwirl.SetActive(true);
			Bootstrap.Instance.PlayfabManager.AttemptSetNickname(nickname, NameEntryComplete);
		}
		else NameFailed();
	}

	private void NameEntryComplete(string name, bool complete)
	{
		if (complete)
		{
			NameSuccess();
		}
		else
		{
			NameFailed();
		}
	}

	public void NameFailed()
	{
		m_submitButton.SetActive(true);
		m_infoText.gameObject.SetActive(true);
		m_loadingSwirl.SetActive(false);
		m_infoBacking.color = m_backingColors[1];
		m_infoText.text = I2.Loc.ScriptLocalization.Get(m_tryAgainInfo);
		StartCoroutine(ShakeMenu(m_infoBacking.transform));
	}

	public void NameSuccess()
	{
		m_messageWindow.Dismiss();
		Game.Instance.LeaveTutorial();
	}

	private IEnumerator ShakeMenu(Transform t)
	{
		float timer = 0f;
		float animTime = .5f;
		Vector3 ogPos = t.localPosition;

		while (timer < animTime)
		{
			// Offsets up to 40 units left scaled by the curve, then restores the position captured
			// at the start.
			t.localPosition = ogPos + Vector3.left * m_shakeCurve.Evaluate(timer/animTime)*40f;
			timer += Time.deltaTime;
			yield return null;
		}
		t.localPosition = ogPos;
	}

	#endregion
}
