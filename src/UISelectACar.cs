/*
 * Runs the two-car pick screen: both cars' brand logos and built names are shown on enable, and
 * picking one slides the chosen car to the centre and the other off screen. It also swaps which
 * objects are active, then reports the choice to the Playfab manager once the slide has finished.
 * On success the showroom is exited; on failure a blocking error popup is queued, and Retry
 * resends the same choice.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UISelectACar : MonoBehaviour
{
    [SerializeField] private Car m_prefab;
    [SerializeField] private UILoadDisplayCar[] m_cars;

    [SerializeField] private Image m_logo1;
    [SerializeField] private Text m_name1;

    [SerializeField] private Image m_logo2;
    [SerializeField] private Text m_name2;

    [SerializeField] private UIShowroomController m_showroom;

    [SerializeField, Header("Animation")] private AnimationCurve m_moveCurve;
    [SerializeField] private float m_moveTime;

    [SerializeField] private GameObject[] m_objectsToTurnOff;
    [SerializeField] private GameObject[] m_objectsToTurnOn;

    [SerializeField] private UIBlockingMessageManager m_messageManager;
    [SerializeField] private UIMenuGenericMessagePopUp m_errorMessage;

    private Vector3 m_startPos0;
    private Vector3 m_startPos1;

    private int m_selectedForError;

    private void OnEnable()
    {
        SetUpCar(m_logo1, m_name1, m_cars[0].m_carToLoad.CarInstanceDefinition);
        SetUpCar(m_logo2, m_name2, m_cars[1].m_carToLoad.CarInstanceDefinition);

        m_startPos0 = m_cars[0].transform.parent.localPosition;
        m_startPos1 = m_cars[1].transform.parent.localPosition;
    }

    /// <summary>
    /// Builds the display name from two localised comma-separated lists. For example, a Pre entry
    /// "Big,Fast,Red" with m_namePart1 = 4 picks index 4 % 3 = 1, "Fast".
    /// </summary>
    private void SetUpCar(Image logo, Text name, CarInstanceDefinition cid)
    {
        logo.sprite = cid.m_carMakeAndModel.m_brandLogo;
        string pre = cid.m_carMakeAndModel.m_localisationName + " Pre";
        string post = cid.m_carMakeAndModel.m_localisationName + " Post";

        pre = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + pre);
        post = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + post);

        string[] preParts = pre.Split(',');
        string[] postParts = post.Split(',');

        name.text = preParts[cid.m_namePart1 % preParts.Length] + postParts[cid.m_namePart2 % postParts.Length];
    }

    public void SelectCar(int i)
    {
        // Remembered so Retry can resend the same pick without the caller passing it again.
        m_selectedForError = i;
        StartCoroutine(SelectCarConfirm(i));

        // The chosen car ends at local zero, the centre, and the other moves 1600 units out to its
        // own side.
        if (i == 0)
        {
            StartCoroutine(Move(m_cars[0].transform.parent, m_cars[0].transform.parent.localPosition, Vector3.zero));
            StartCoroutine(Move(m_cars[1].transform.parent, m_cars[1].transform.parent.localPosition, Vector3.right * 1600f));
        }
        else
        {
            StartCoroutine(Move(m_cars[0].transform.parent, m_cars[0].transform.parent.localPosition, Vector3.left * 1600f));
            StartCoroutine(Move(m_cars[1].transform.parent, m_cars[1].transform.parent.localPosition, Vector3.zero));
        }

        foreach (GameObject go in m_objectsToTurnOn)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in m_objectsToTurnOff)
        {
            go.SetActive(false);
        }
    }

    public void Retry()
    {
        StartCoroutine(SelectCarConfirm(m_selectedForError));
    }

    private IEnumerator SelectCarConfirm(int i)
    {
        // Waits the slide duration so the server call starts only after both Move coroutines have
        // finished.
        yield return new WaitForSeconds(m_moveTime);

        CarInstanceDefinition cid = m_cars[0].m_carToLoad.CarInstanceDefinition;

        Bootstrap.Instance.PlayfabManager.FinishTutorialNew(i, waitCallback);
    }

    /// <summary>
    /// Called by FinishTutorialNew with whether the request succeeded.
    /// </summary>
    private void waitCallback(bool success)
    {
        if (success)
        {
            m_showroom.ExitShowroom();
        }
        else
        {
            m_messageManager.CreatePrefilledMessage(m_errorMessage);
        }
    }

    /// <summary>
    /// Eases along m_moveCurve over m_moveTime, sampling the curve at elapsed time divided by
    /// duration.
    /// </summary>
    private IEnumerator Move(Transform t, Vector3 startPos, Vector3 endPos)
    {
        float timer = 0f;
        while (timer < m_moveTime)
        {
            t.localPosition = Vector3.Lerp(startPos, endPos, m_moveCurve.Evaluate(timer / m_moveTime));
            timer += Time.deltaTime;
            yield return null;
        }

        // The loop exits with timer at or past m_moveTime without drawing the last step, so the
        // end position is set exactly here.
        t.localPosition = endPos;
    }
}
