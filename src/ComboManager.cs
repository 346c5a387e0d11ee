/*
 * Tracks timed combos for each named style and turns them into on-screen messages, sounds, saved
 * progress and achievements. Callers report events through AddCombo, which looks up the style and
 * restarts its tracker when the last event is older than the cut-off window. It then lets
 * Style.Add add the points and move through the ordered sequence list. A sequence that fires goes
 * to Trigger, which on its first firing appends its progress id to a comma-separated PlayerPrefs
 * string and sets a flag that the next Update consumes to send that string to the Playfab manager.
 * Start rebuilds each sequence's triggered flag from the saved string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComboManager : MonoBehaviour
{
    [Serializable]
    protected class Style
    {
        /// <summary>
        /// Running state for one style: the UTC ticks of the last counted event, the points so far,
        /// the index of the next sequence to reach, and the ids already counted when tracking
        /// individually.
        /// </summary>
        public struct Tracker
        {
            public long m_lastTimeStamp;

            public int m_counter;

            public int m_nextIdx;

            public List<int> m_idList;

            public void Reset()
            {
                m_lastTimeStamp = 0L;
                m_counter = (m_nextIdx = 0);
                // A default struct starts with a null id list, so the first reset creates it
                // before Add uses it for individual tracking.
                if (m_idList == null)
                {
                    m_idList = new List<int>();
                }

                m_idList.Clear();
            }
        }

        [Serializable]
        public class Sequence
        {
            [SerializeField]
            public string m_progressId;

            [SerializeField]
            public int m_count;

            [MasterAudioBusGroup(new string[]
            {
                "Interface"
            }), SerializeField]
            public MasterAudioLink m_audio;

            [SerializeField]
            public bool m_achievement;

            [HideInInspector]
            public bool m_triggered;

            [SerializeField]
            public float m_cutOffScale = 1f;

            [SerializeField]
            public string m_message = string.Empty;

            [SerializeField]
            public Color m_color = Color.white;

            [SerializeField]
            public string m_achievementId = string.Empty;

            /// <summary>
            /// True only when adding points carries the counter from below m_count to at least
            /// m_count, so a jump of several points still fires once. Example: m_count 3, previous 2,
            /// current 4 fires; previous 3, current 5 does not.
            /// </summary>
            public bool Fire(int previous, int current)
            {
                return previous < m_count && m_count <= current;
            }
        }

        [SerializeField]
        public string m_type;

        [SerializeField]
        public float m_cutOffTime;

        [SerializeField]
        public bool m_trackIndividual;

        [SerializeField]
        public Sequence[] m_comboList;

        [SerializeField]
        public UIMessageManager.MessageSprite m_icon = UIMessageManager.MessageSprite.DEATH;

        [SerializeField]
        public bool m_enable = true;

        [HideInInspector]
        public Tracker m_tracker = default(Tracker);

        /// <summary>
        /// The window is m_cutOffTime times the scale of the next sequence, or of the last one once
        /// all have fired. For example, 2 s with scale 1.5 accepts an event within 3 s of the
        /// previous one. After a reset the stored timestamp is 0, so this returns false.
        /// </summary>
        public bool InTime()
        {
            long ticks = DateTime.UtcNow.AddSeconds((double)(-m_cutOffTime * m_comboList[Math.Min(m_tracker.m_nextIdx, m_comboList.Length - 1)].m_cutOffScale)).Ticks;
            return ticks <= m_tracker.m_lastTimeStamp;
        }

        /// <summary>
        /// The index returned is the sequence tested before advancing, so on true it names the one
        /// that fired. At most one sequence fires per call: with counts 2 and 4, a counter of 1
        /// plus 5 fires only the first, and the second can no longer fire because later calls start
        /// from 6.
        /// </summary>
        public bool Add(int points, int id, out int index)
        {
            index = m_tracker.m_nextIdx;
            if (m_trackIndividual)
            {
                // A repeated id is ignored entirely: it adds no points and does not refresh the
                // timestamp.
                if (m_tracker.m_idList.Contains(id))
                {
                    return false;
                }

                m_tracker.m_idList.Add(id);
            }

            int counter = m_tracker.m_counter;
            m_tracker.m_counter += points;
            m_tracker.m_lastTimeStamp = DateTime.UtcNow.Ticks;
            if (m_tracker.m_nextIdx < m_comboList.Length && m_comboList[m_tracker.m_nextIdx].Fire(counter, m_tracker.m_counter))
            {
                m_tracker.m_nextIdx++;
                return true;
            }

            return false;
        }
    }

    public const string COMBO_SAVE_KEY = "ComboProgress";

    /// <summary>
    /// Trigger sets this and Update clears it, so several new triggers within one frame produce a
    /// single upload.
    /// </summary>
    protected bool m_upload;

    [SerializeField]
    protected List<Style> m_styleList = new List<Style>();

    public void Start()
    {
        string progress = PlayerPrefs.GetString(COMBO_SAVE_KEY, string.Empty);
        for (int i = 0; i < m_styleList.Count; i++)
        {
            for (int j = 0; j < m_styleList[i].m_comboList.Length; j++)
            {
                m_styleList[i].m_comboList[j].m_triggered = progress.Contains(m_styleList[i].m_comboList[j].m_progressId);
                m_styleList[i].m_tracker.Reset();
            }
        }

        m_upload = false;
    }

    public void Update()
    {
        if (m_upload)
        {
            string progress = PlayerPrefs.GetString(COMBO_SAVE_KEY, string.Empty);
            Bootstrap.Instance.PlayfabManager.OnCombo(progress);
            Debug.LogFormat("Send combo string : {0}", progress);
            m_upload = false;
        }
    }

    public void AddCombo(string style, int id, int num = 1)
    {
        // Takes the first style whose m_type matches; an unknown or disabled style makes the call
        // do nothing.
        Style comboStyle = m_styleList.Find((Style x) => x.m_type.Equals(style));
        if (comboStyle != null && comboStyle.m_enable)
        {
            // A lapsed combo restarts from zero before this event is counted, so this event begins
            // a new run.
            if (!comboStyle.InTime())
            {
                comboStyle.m_tracker.Reset();
            }

            int index;
            if (comboStyle.Add(num, id, out index))
            {
                Trigger(comboStyle, comboStyle.m_comboList[index]);
            }
        }
    }

    protected void Trigger(Style style, Style.Sequence combo)
    {
        // The message and sound play every time a sequence fires, while saving and upload happen
        // only on its first firing.
        Game.Instance.UIMessageManager.CreateMessage(style.m_icon, combo.m_color, combo.m_message, 0.2f, null);
        combo.m_audio.Play();
        if (!combo.m_triggered)
        {
            combo.m_triggered = true;
            string text = PlayerPrefs.GetString(COMBO_SAVE_KEY, string.Empty);
            if (string.IsNullOrEmpty(text))
            {
                text = combo.m_progressId;
            }
            else
            {
                text = string.Format("{0},{1}", text, combo.m_progressId);
            }

            PlayerPrefs.SetString(COMBO_SAVE_KEY, text);
            PlayerPrefs.Save();
            m_upload = true;
        }

        if (combo.m_achievement)
        {
            Achievement.Give(combo.m_achievementId);
        }
    }

    /// <summary>
    /// Only PlayerPrefs changes here; the in-memory m_triggered flags are left as they are.
    /// </summary>
    public static void Import(string str)
    {
        PlayerPrefs.SetString(COMBO_SAVE_KEY, str);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Keys are each sequence's message, so messages must be unique across all styles or
    /// Dictionary.Add throws.
    /// </summary>
    public Dictionary<string, bool> GetComboProgess()
    {
        Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
        for (int i = 0; i < m_styleList.Count; i++)
        {
            for (int j = 0; j < m_styleList[i].m_comboList.Length; j++)
            {
                dictionary.Add(m_styleList[i].m_comboList[j].m_message, m_styleList[i].m_comboList[j].m_triggered);
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Clears the saved progress and, when Bootstrap holds a ComboManager, also its triggered flags
    /// and trackers.
    /// </summary>
    public static void DebugReset()
    {
        PlayerPrefs.DeleteKey(COMBO_SAVE_KEY);
        PlayerPrefs.Save();
        if (Bootstrap.Instance != null && Bootstrap.Instance.ComboManager != null)
        {
            for (int i = 0; i < Bootstrap.Instance.ComboManager.m_styleList.Count; i++)
            {
                for (int j = 0; j < Bootstrap.Instance.ComboManager.m_styleList[i].m_comboList.Length; j++)
                {
                    Bootstrap.Instance.ComboManager.m_styleList[i].m_comboList[j].m_triggered = false;
                    Bootstrap.Instance.ComboManager.m_styleList[i].m_tracker.Reset();
                }
            }
        }
    }
}
