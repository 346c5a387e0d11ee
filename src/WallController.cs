using System.Collections;
using UnityEngine;

/// <summary>
/// The menu screens sit on the faces of a wall that turns a quarter turn per face to bring a
/// screen to the front. The screens (CanvasControllers) are children of this object; only the
/// current one, and the one leaving during a turn, are active.
/// </summary>
public class WallController : MonoBehaviour
{
    public static WallController instance;

    public CanvasController m_currentCanvas;

    /// <summary>
    /// Landscape turns the wall about its horizontal axis, portrait about its vertical axis.
    /// </summary>
    [HideInInspector] public bool isRotatationVertical = true;

    [SerializeField] private MenuController m_menuController;
    /// <summary>
    /// Where a screen sits, relative to the wall's centre, while its face is at the front.
    /// </summary>
    [SerializeField] private Vector3 m_faceOffset;
    [SerializeField] private float m_turnTime = 0.5f;
    [SerializeField] private AnimationCurve m_turnCurve;

    private float m_angle;
    private CanvasController m_leavingCanvas;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Start()
    {
        foreach (CanvasController canvas in GetComponentsInChildren<CanvasController>(true))
        {
            canvas.gameObject.SetActive(canvas == m_currentCanvas);
        }
        ResetRotations();
    }

    private Vector3 Axis
    {
        get { return isRotatationVertical ? Vector3.right : Vector3.up; }
    }

    /// <summary>
    /// Turns the wall the short way round to the screen's face, e.g. from face 2 to face 5 is one
    /// quarter back.
    /// </summary>
    public void GoToWallByMenu(CanvasController canvas)
    {
        StopAllCoroutines();
        FinishLeaving();

        if (canvas != m_currentCanvas)
        {
            m_leavingCanvas = m_currentCanvas;
        }
        m_currentCanvas = canvas;
        PlaceCanvas(canvas);
        canvas.gameObject.SetActive(true);

        StartCoroutine(Turn(m_angle, m_angle + Mathf.DeltaAngle(m_angle, canvas.m_myWall * 90f)));
    }

    /// <summary>
    /// Snaps the wall to the current screen, for instance after the layout, and with it the turning
    /// axis, has changed.
    /// </summary>
    public void ResetRotations()
    {
        StopAllCoroutines();
        FinishLeaving();

        if (m_currentCanvas != null)
        {
            PlaceCanvas(m_currentCanvas);
            m_angle = m_currentCanvas.m_myWall * 90f;
        }
        ApplyRotation();
    }

    /// <summary>
    /// Switches the current screen off and on again, so its screens refresh what they show.
    /// </summary>
    public void ResetCurrentCanvas()
    {
        if (m_currentCanvas != null)
        {
            m_currentCanvas.gameObject.SetActive(false);
            m_currentCanvas.gameObject.SetActive(true);
        }
    }

    private IEnumerator Turn(float from, float to)
    {
        float timer = 0f;
        while (timer < m_turnTime)
        {
            m_angle = Mathf.LerpUnclamped(from, to, m_turnCurve.Evaluate(timer / m_turnTime));
            ApplyRotation();
            timer += Time.deltaTime;
            yield return null;
        }

        m_angle = to;
        ApplyRotation();
        FinishLeaving();
    }

    private void FinishLeaving()
    {
        if (m_leavingCanvas != null && m_leavingCanvas != m_currentCanvas)
        {
            m_leavingCanvas.gameObject.SetActive(false);
        }
        m_leavingCanvas = null;
    }

    /// <summary>
    /// A screen on face n is turned back by n quarters, so turning the wall by n quarters brings
    /// it to the front.
    /// </summary>
    private void PlaceCanvas(CanvasController canvas)
    {
        Quaternion face = Quaternion.Inverse(Quaternion.AngleAxis(canvas.m_myWall * 90f, Axis));
        canvas.transform.localRotation = face;
        canvas.transform.localPosition = face * m_faceOffset;
    }

    private void ApplyRotation()
    {
        Quaternion layout = m_menuController != null ? Quaternion.Euler(m_menuController.GetWallRotations()) : Quaternion.identity;
        transform.rotation = layout * Quaternion.AngleAxis(m_angle, Axis);
    }
}
