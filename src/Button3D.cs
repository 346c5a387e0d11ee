/*
 * A pressable UI button that shifts its visual child by an offset and darkens its backing colour
 * on press. On release it fires a click, or a moved-off event if the pointer travelled 50 pixels
 * or more. Drag events are passed to an enclosing ScrollRect so lists still scroll over buttons.
 * Escape fakes a press and release on the back button that was last added to a shared static list.
 * A coroutine started on enable hides the button while it is beyond the main camera's far clip
 * plane, and the mesh modifier writes a vertical 0 to 1 gradient into uv1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class Button3D : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IMeshModifier, IBeginDragHandler, IEndDragHandler {
	[SerializeField] private bool m_isForward = true;
	[SerializeField] private bool m_darkenOnDepress = true;
	[SerializeField] private bool m_isGradient = true;
	[SerializeField] private UnityEvent m_clickEvent, m_pressEvent, m_movedOffEvent;
	// The button prefab to move for showing press
	[SerializeField] private GameObject m_buttonVisual;
	[SerializeField] private Vector3 m_buttonPressOffset;
	/// <summary>
	/// Rest local position of the visual, captured in Awake; the pressed position is this plus
	/// m_buttonPressOffset.
	/// </summary>
	Vector3 originalPosition;
	[SerializeField] private bool m_isDisabled;
	public bool isDisabled {
		get{ return m_isDisabled; }
		// Assigning reapplies the disabled or enabled visuals at once.
		set{ m_isDisabled = value; SetEnabled (); }
	}
	[SerializeField] private bool m_depressedOnDisable = true;
	[SerializeField] private Material m_disabledMaterial;
	[SerializeField] private Sprite m_disabledImage;
	[SerializeField] private bool m_staysOnScreen;
	[SerializeField] private CanvasController m_goToCanvas;
	[SerializeField] private bool m_ignoreSmartDisable;
	[SerializeField] private bool m_isBackButton;
	[SerializeField, MasterAudioBusGroup( new string[2]{"Menu", "Interface"})]
	private MasterAudioLink m_onDownAudioLink,m_onUpAudioLink;
	/// <summary>
	/// While true, release and reset paths leave the visual pressed and darkened.
	/// </summary>
	private bool m_forcedDown;

	/// <summary>
	/// Pointer position at press; OnDrag and OnPointerUp measure travel from here against 50
	/// pixels.
	/// </summary>
	Vector2 originalInputPos;
	/// <summary>
	/// False while SmartDisable has switched this component, its Image and its text off.
	/// </summary>
	bool isChildrenActive = true;
	List<Transform> m_disabledItems = new List<Transform> ();
	/// <summary>
	/// Static and shared by every instance; only the last entry reacts to Escape.
	/// </summary>
	private static List<Button3D> m_backButtonStack = new List<Button3D> ();

	void Awake () {
		originalPosition = m_buttonVisual.transform.localPosition;
		backingImage = m_buttonVisual.GetComponent<Image> ();
		buttonText = m_buttonVisual.GetComponentInChildren<Text> ();
		// Originals are captured only when darkening is on, so SetEnabled later does nothing for
		// buttons without darkening, as it needs originalBackingMaterial.
		if (m_darkenOnDepress) {
			originalBackingMaterial = backingImage.material;
			origBackingColour = backingImage.color;
		}
		if (buttonText != null) {
			originalTextColour = buttonText.color;
		}
		scrollRect = GetComponentInParent<ScrollRect> ();
	}

	Camera m_myCam;
	Image backingImage;
	Text buttonText;
	Material originalBackingMaterial;
	Color originalTextColour;
	ScrollRect scrollRect;
	public void ModifyMesh(Mesh mesh)
	{
		var helper = new UnityEngine.UI.VertexHelper(mesh);
		ModifyMesh(helper);
	}

	// Gradients top to bottom  
	public void ModifyMesh(VertexHelper helper)
	{
		if (!gameObject.activeInHierarchy || helper.currentVertCount == 0)
			return;

		List<UIVertex> list = new List<UIVertex>();
		helper.GetUIVertexStream(list);
		float bottomY = float.MaxValue;
		float topY = float.MinValue;
		for (int i=0; i<list.Count; i++) {
			bottomY = Mathf.Min (bottomY, list [i].position.y);
			topY = Mathf.Max (topY, list [i].position.y);
		}


		// For vertices spanning y from -20 to 30 the height is 50, so a vertex at y 5 gets uv1.y
		// of 0.5.
		float uiElementHeight = topY - bottomY;
		UIVertex vertex = new UIVertex();
		for (int i = 0; i < helper.currentVertCount; ++i)
		{
			helper.PopulateUIVertex(ref vertex, i);
			if( m_isGradient )
				vertex.uv1 = new Vector2(0f, (vertex.position.y - bottomY ) / uiElementHeight );
			else
				vertex.uv1 = new Vector2(0f, 1f );
			helper.SetUIVertex(vertex, i);
		}
	}

	bool canClick;
	public void Update(){
		if (m_isBackButton && Input.GetKeyDown (KeyCode.Escape) && m_backButtonStack[m_backButtonStack.Count-1] == this) {
			// Fake a click
			OnPointerDown (null);
			// Invoke looks the method up by name, so renaming TriggerPointerUpBackButton silently
			// stops the release. A null release counts as a click.
			Invoke ("TriggerPointerUpBackButton", 0.1f);
		}
	}

	public void TriggerPointerUpBackButton(){
		OnPointerUp (null);
	}

	public void SetForcedDown(bool val){
		// Repeated calls with the same value change nothing.
		if (m_forcedDown == val) {
			return;
		}
		m_forcedDown = val;
		if (m_forcedDown) {
			m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
			if (m_darkenOnDepress) {
				// Three-argument Color sets alpha to 1; for example (0.5, 0.6, 0.7) becomes (0.4,
				// 0.5, 0.6).
				backingImage.color = new Color (origBackingColour.r -0.1f, origBackingColour.g-0.1f, origBackingColour.b-0.1f);
			}
		} else if (!canClick) {
			m_buttonVisual.transform.localPosition = originalPosition;
			if (m_darkenOnDepress) {
				backingImage.color = origBackingColour;
			}
		}
	}

	Color origBackingColour;
	void OnEnable(){
		m_buttonVisual.transform.localPosition = originalPosition;
		// Camera.main is refetched each enable for SmartDisable's distance test.
		m_myCam = Camera.main;
		SetEnabled ();
		if (!m_ignoreSmartDisable) {
			StartCoroutine (SmartDisable ());
		}
		if (m_isBackButton) {
			m_backButtonStack.Add (this);
		}
	}

	#region IDragHandler implementation
	public void OnDrag (UnityEngine.EventSystems.PointerEventData data)
	{
		// Moving 50 pixels or more from the press point cancels the click; OnPointerUp then fires
		// the moved-off event and resets the visuals.
		if( (data.position - originalInputPos).magnitude > 50 ){
			canClick = false;
			OnPointerUp( data );
		}
		if (scrollRect != null) {
			scrollRect.OnDrag (data);
		}
	}
	#endregion
	#region IBeginDragHandler implementation
	public void OnBeginDrag (PointerEventData data)
	{
		if (scrollRect != null) {
			scrollRect.OnBeginDrag (data);
		}
	}
	#endregion
	#region IEndDragHandler implementation
	public void OnEndDrag (PointerEventData data)
	{
		if (scrollRect != null) {
			scrollRect.OnEndDrag (data);
		}
	}
	#endregion
	#region IPointerDownHandler implementation
	public void OnPointerDown (UnityEngine.EventSystems.PointerEventData data)
	{
		// Disabled buttons ignore presses entirely, with no sound or event.
		if (m_isDisabled) {
			return;
		}
		canClick = true;
		m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
		if (m_darkenOnDepress) {
			backingImage.color = new Color (origBackingColour.r -0.1f, origBackingColour.g-0.1f, origBackingColour.b-0.1f);
		}
		// Null data can be sent to mimic a press
		if (data != null) {
			originalInputPos = data.position;
		}
		m_onDownAudioLink.Play ();
		m_pressEvent.Invoke();
	}
	#endregion

	// For choosing customisation, etc.
	public void FireEvents(){
		m_clickEvent.Invoke ();
	}

	#region IPointerUpHandler implementation
	public void OnPointerUp (PointerEventData data)
	{
		if (m_isDisabled) {
			return;
		}
		// For null data the difference stays zero, so a faked release passes the distance test.
		Vector2 diff = new Vector2 ();
		if (data != null) {
			diff = data.position - originalInputPos;
		}
		// Allow null view etc.
		if ((data == null || diff.magnitude < 50) && canClick) {
			// Buttons that stay on screen pop back up; others are left pressed.
			if( m_staysOnScreen ){
				if( !m_forcedDown )
					m_buttonVisual.transform.localPosition = originalPosition;
			}else{
				m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
			}
			if( !m_forcedDown )
			if (m_darkenOnDepress) {
				backingImage.color = origBackingColour;
			}
			m_onUpAudioLink.Play ();
			// If the target canvas is already current, MoveMenu refuses and the method returns
			// before m_clickEvent is invoked.
			if (m_goToCanvas != null && !MoveMenu ()) {
				Debug.LogWarning ("Could not rotate menu");
				return;
			}
			m_clickEvent.Invoke ();
		} else {
			// The moved-off event needs real pointer travel; a release after a cancelled press
			// that came back near the start only resets.
			if( diff.magnitude >= 50 )
				m_movedOffEvent.Invoke ();
			// Reset on non-clicks if required
			if (!m_forcedDown) {
				m_buttonVisual.transform.localPosition = originalPosition;
				if (m_darkenOnDepress) {
					backingImage.color = origBackingColour;
				}
			}
		}
		// Needed in case of spasm slides
		canClick = false;
	}
	#endregion
	bool MoveMenu(){
		if (m_goToCanvas == WallController.instance.m_currentCanvas) {
			return false;
		}

		// Add canvas to current layout queue
		if (m_isForward) {
			// Forward targets get the current wall plus 1 and backward targets plus 3; from wall 2
			// that gives 3 or 5.
			m_goToCanvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 1;
		} else {
			m_goToCanvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 3;
		}
		WallController.instance.GoToWallByMenu (m_goToCanvas);
		return true;
	}

	void SetEnabled(){
		if (backingImage == null || m_disabledMaterial == null || originalBackingMaterial == null) {
			return;
		}
		if (isDisabled) {
			if (m_darkenOnDepress) {
				backingImage.material = m_disabledMaterial;
				backingImage.color = Color.white;
			}

			if (m_depressedOnDisable) {
				m_buttonVisual.transform.localPosition = originalPosition + m_buttonPressOffset;
			} else {
				m_buttonVisual.transform.localPosition = originalPosition;
			}

			if (m_disabledImage != null) {
           		// The sprite goes on this object's Image, not the backing image, and enabling
           		// again does not put the previous sprite back.
           		GetComponent<Image>().sprite = m_disabledImage;
			}
		} else {
			if (m_darkenOnDepress) {
				backingImage.material = originalBackingMaterial;
				backingImage.color = origBackingColour;
			}
			m_buttonVisual.transform.localPosition = originalPosition;
		}
		if (buttonText == null) {
			return;
		}
		if (m_darkenOnDepress) {
			if (isDisabled) {
				// Label greyed to 0.4 while disabled.
				buttonText.color = new Color (0.4f, 0.4f, 0.4f);
			} else {
				buttonText.color = originalTextColour;
			}
		}
	}

	void OnValidate(){
		// Inspector edits made during play mode are applied immediately.
		if (Application.isPlaying) {
			SetEnabled ();
		}
	}


	/// <summary>
	/// Sets the label, if any, and returns the click event so the caller can add listeners.
	/// </summary>
	public UnityEvent AssignButton(string s){
		if( buttonText != null )
			buttonText.text = s;
		return m_clickEvent;
	}

	/// <summary>
	/// Non global - we have to force disable or it's very hard to do a back button i.e. can't press two!
	/// </summary>
	IEnumerator SmartDisable(){
		// Checking starts after one second and waits while the button is disabled.
		yield return new WaitForSeconds (1f);

		// Don't bother coming back on this one, not essential
		while (m_isDisabled) {
			yield return null;
		}

		// The loop goes on while this component is switched off by it, and ends once it is switched
		// back on, as OnEnable starts the next check.
		while (gameObject.activeInHierarchy && (isActiveAndEnabled || !isChildrenActive) && !m_isDisabled) {
			// Beyond the far clip plane the component, the Image on this object and the text are
			// switched off.
			if ((transform.position - m_myCam.transform.position).magnitude > m_myCam.farClipPlane) {
				if (isChildrenActive) {
					isChildrenActive = !isChildrenActive;
					// Disabling this component calls OnDisable, which removes a back button from
					// the stack. As isChildrenActive is already false, OnDisable leaves this
					// coroutine running.
					GetComponent<Button3D>().enabled = false;
					GetComponent<Image> ().enabled = false;
					if (buttonText != null)
						buttonText.enabled = false;
				}
			}else{
				if (!isChildrenActive) {
					isChildrenActive = !isChildrenActive;
					GetComponent<Button3D>().enabled = true;
					GetComponent<Image> ().enabled = true;
					if (buttonText != null)
						buttonText.enabled = true;
					// Re-enabling ran OnEnable, which started a fresh SmartDisable, so this one
					// ends.
					yield break;
				}
			}
			yield return null;
		}
	}

	void OnDisable(){
		if (m_isBackButton) {
			m_backButtonStack.Remove (this);
		}
		if (isChildrenActive)
			StopAllCoroutines ();
	}

	public void ResetColour(Color c){
		// Only the colour restored on release or enable changes; the current colour stays until
		// then.
		origBackingColour = c;
	}
}
