/*
 * Counts taps on a UI element and, once m_numberOfClicks taps arrive with no gap longer than
 * m_clickTime between them, raises a network event for admin accounts. Each tap restarts a timer
 * coroutine that resets the count if it expires first.
 */
using UnityEngine;

public class UIDebugSmashables : MonoBehaviour
{
    [SerializeField]
    private float m_clickTime;
    [SerializeField]
    private int m_numberOfClicks;

    private int m_clickCounter;
    public void Clicked()
    {
        // Stopping the previous timer here is what lets a quick follow-up tap keep the sequence
        // going.
        StopAllCoroutines();
        m_clickCounter++;

        // The count must equal m_numberOfClicks exactly; on a match the counter resets and no
        // timer is started.
        if(m_clickCounter == m_numberOfClicks)
        {
            DoDebugAction();
            m_clickCounter = 0;
        }
        else
        {
            StartCoroutine(Timer());
        }
    }

    public void DoDebugAction()
    {
        if(Bootstrap.Instance.PlayfabManager.IsAdmin)
        {
            Debug.Log("Activated");
            PhotonNetwork.RaiseEvent(106, null, true, RaiseEventOptions.Default);
        }
        else
        {
            Debug.Log("No Admin rights");
        }

    }

    System.Collections.IEnumerator Timer()
    {
        yield return new WaitForSeconds(m_clickTime);
        m_clickCounter = 0;
        StopAllCoroutines();
    }
}
