/*
 * Slides a car stand off-screen along local x and back, swapping what sits on it at the midpoint.
 * The midpoint content is either a different car model or a gift spinner that replaces all car
 * objects. Both animations share one stand and one coroutine slot: starting either one calls
 * StopAllCoroutines, so a new switch cancels a slide in progress. Car selection is committed to
 * PlayfabManager and InventoryManager before the animation starts, not when it finishes.
 */
using System.Collections;
using UnityEngine;

public class UISwitchCars : MonoBehaviour
{
	[SerializeField]
	private Transform m_carStand;
	[SerializeField]
	private AnimationCurve m_animCurve;
	[SerializeField]
	private float m_animTime;
	[SerializeField]
	private float m_offscreenX;

	[Header("Spinner Switch Out")]
	[SerializeField]
	private UIBigSpinner m_spinnerControl;
	[SerializeField]
	private GameObject m_bigSpinner;
	[SerializeField]
	private GameObject[] m_carObjects;
	[SerializeField]
	private UICarController m_carController;

	[MasterAudioBusGroup("Menu")]
	[SerializeField]
	private MasterAudioLink m_carOutAudioLink;
	[SerializeField]
	[MasterAudioBusGroup("Menu")]
	private MasterAudioLink m_carInAudioLink;

	/// <summary>
	/// Remembered so that switching back from the gift spinner can restore the car that was last
	/// requested.
	/// </summary>
	private CarInstanceDefinition m_lastCar;
	/// <summary>
	/// Read and flipped by the Alpha1 key handler in Update to alternate between showing and hiding
	/// the gift.
	/// </summary>
	public bool m_giftOn;

	private void OnEnable()
	{
		// A slide cut short when the object was deactivated can leave the stand off-screen, so x
		// is snapped back to centre on every enable.
		Vector3 standPos = m_carStand.localPosition;
		standPos.x = 0f;
		m_carStand.localPosition = standPos;
	}

	public void SwitchCar(CarInstanceDefinition cid)
	{
		// Stored before the early return, so asking for the already-selected car still updates
		// what MoveGift restores.
		m_lastCar = cid;
		if (cid == Bootstrap.Instance.InventoryManager.CurrentCar)
		{
			Debug.Log("Nothing to do here, this already the car we have");
			return;
		}
		// Cancels any running slide. The new slide reuses the stand's current y and z but
		// overwrites x from 0, so the motion restarts from centre.
		StopAllCoroutines();
		
		Bootstrap.Instance.PlayfabManager.SelectCar(cid.m_playfabID);
		Bootstrap.Instance.InventoryManager.SelectCar(cid.m_playfabID);
		StartCoroutine(MoveCar(cid));
		
	}

	private IEnumerator MoveCar(CarInstanceDefinition cid)
	{
		m_carOutAudioLink.Play();
		float timer = 0f;
		Vector3 carPos = m_carStand.localPosition;
		while (timer < m_animTime)
		{
			// LerpUnclamped lets curve values above 1 or below 0 overshoot past the off-screen
			// point or centre. If m_animTime is zero or less, both loops are skipped.
			carPos.x = Mathf.LerpUnclamped(0f, m_offscreenX, m_animCurve.Evaluate(timer/m_animTime));
			m_carStand.localPosition = carPos;
			timer += Time.deltaTime;
			yield return null;
		}
		// Swapped while the stand is off-screen, with a 0.1 s pause before it slides back in.
		m_carController.SwitchCar(cid);
		yield return new WaitForSeconds(0.1f);
		m_carInAudioLink.Play();
		timer = 0f;
		while (timer < m_animTime)
		{
			carPos.x = Mathf.LerpUnclamped(m_offscreenX, 0f, m_animCurve.Evaluate(timer/m_animTime));
			m_carStand.localPosition = carPos;
			timer += Time.deltaTime;
			yield return null;
		}
		// The last loop frame usually stops short of t = 1, so x is set exactly to 0 to finish
		// centred.
		carPos.x = 0f;
		m_carStand.localPosition = carPos;
	}

	public void SwitchGift(bool showGift)
	{
		StopAllCoroutines();
		StartCoroutine(MoveGift(showGift));
	}

	public void InstantGiftEnable()
	{
		// Same end state as the gift branch of MoveGift, but immediate and without sound.
		foreach (GameObject g in m_carObjects) g.SetActive(false);
		m_bigSpinner.SetActive(true);
		m_spinnerControl.Reset();
	}
	public void InstantCarShow()
	{
		Vector3 carPos = m_carStand.localPosition;
		carPos.x = 0f;
		m_carStand.localPosition = carPos;
		foreach (GameObject g in m_carObjects) g.SetActive(true);
		m_bigSpinner.SetActive(false);
	}
	
	private IEnumerator MoveGift(bool showGift)
	{
		m_carOutAudioLink.Play();
		float timer = 0f;
		Vector3 carPos = m_carStand.localPosition;
		while (timer < m_animTime)
		{
			carPos.x = Mathf.LerpUnclamped(0f, m_offscreenX, m_animCurve.Evaluate(timer/m_animTime));
			m_carStand.localPosition = carPos;
			timer += Time.deltaTime;
			yield return null;
		}
		if (showGift)
		{
			foreach (GameObject g in m_carObjects) g.SetActive(false);
			m_bigSpinner.SetActive(true);
			m_spinnerControl.Reset();
		}
		else
		{
			foreach (GameObject g in m_carObjects) g.SetActive(true);
			m_bigSpinner.SetActive(false);
			// Reapplies the last requested car, since the car objects were hidden while the
			// spinner showed.
			if (m_lastCar != null) m_carController.SwitchCar(m_lastCar);
		}
		yield return new WaitForSeconds(0.1f);
		m_carInAudioLink.Play();
		timer = 0f;
		while (timer < m_animTime)
		{
			carPos.x = Mathf.LerpUnclamped(m_offscreenX, 0f, m_animCurve.Evaluate(timer/m_animTime));
			m_carStand.localPosition = carPos;
			timer += Time.deltaTime;
			yield return null;
		}
		carPos.x = 0f;
		m_carStand.localPosition = carPos;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			// The current flag is passed before flipping, so the first press (flag false) hides
			// the spinner and the second press shows it.
			SwitchGift(m_giftOn);
			m_giftOn = !m_giftOn;
		}
	}
}
