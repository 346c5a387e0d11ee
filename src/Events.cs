/*
 * Holds designer-authored event definitions in a ScriptableObject asset and converts between them
 * and the strings the leaderboard side uses. StatMinified maps a Statistic to a PlayfabManager
 * statistic ID, and StatDeminified maps an ID back; TimedEventsManager.EventFromServer calls
 * StatDeminified on the server's short name. FullStatisticName joins that ID with the event's date
 * range. TournamentReward.Serialize writes the JSON shape that EventFromServer's constructor reads
 * back, including the quote escaping of the car field. Dates are kept as d/M/yyyy strings and
 * parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class Events : ScriptableObject
{
    public List<Event> m_events = new List<Event>();

    [Serializable]
    public class Event
    {
        public string m_description;

        [Header("Dates")]
        public string m_startDate;
        public string m_endDate;

        public string m_titleLocKey;
        public string m_descLocKey;

        public string m_imageURL;

        public Color m_color;

        [Header("Tournament")]
        public bool m_isTournament;

        public Statistic m_statistic;

        public StatAggregation m_statAggregation;

        private string GetEventString()
        {
            string s = string.Empty;
            // Both strings must parse before either is formatted. If either fails, the fixed
            // marker text is returned instead of an exception being thrown.
            if (ValidDate(m_startDate) && ValidDate(m_endDate))
            { 
                DateTime startDate = DateTime.ParseExact(m_startDate, "d/M/yyyy", CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.ParseExact(m_endDate, "d/M/yyyy", CultureInfo.InvariantCulture);

                // Parsing is culture-invariant, but this formatting passes no culture, so day and
                // month names follow the current culture.
                s += "From " + startDate.ToString("dddd, dd MMMM") + " to " + endDate.ToString("dddd, dd MMMM");
            }
            else
            {
                s += "INVALID DATE";
            }

            return s;
        }


        public enum StatAggregation
        {
            Best,
            Total,
            Minimum,
        }

        public enum Statistic
        {
            Score,
            CarsWrecked,
            XP,
            Distance,
            TokensSpent,
            TokensCollected,
            ObjectsSmashed,
            Repairs,
            RaceLapTime,
            RaceLapCount,
        }

        public string StatMinified
        {
            get
            {
                // Enum names and IDs differ for some entries: CarsWrecked maps to Kills and
                // RaceLapTime maps to RaceTime. XP has no PlayfabManager entry and uses the
                // literal "XP", which StatDeminified also checks for. A value outside the switch
                // yields an empty string.
                switch (m_statistic)
                {
                    case Statistic.CarsWrecked:
                        return PlayfabManager.Statistics.Kills.ID;

                    case Statistic.Score:
                        return PlayfabManager.Statistics.Score.ID;

                    case Statistic.Distance:
                        return PlayfabManager.Statistics.Distance.ID;

                    case Statistic.TokensSpent:
                        return PlayfabManager.Statistics.TokensSpent.ID;

                    case Statistic.TokensCollected:
                        return PlayfabManager.Statistics.TokensCollected.ID;

                    case Statistic.ObjectsSmashed:
                        return PlayfabManager.Statistics.ObjectsSmashed.ID;

                    case Statistic.Repairs:
                        return PlayfabManager.Statistics.Repairs.ID;

                    case Statistic.RaceLapTime:
                        return PlayfabManager.Statistics.RaceTime.ID;

                    case Statistic.RaceLapCount:
                        return PlayfabManager.Statistics.RaceLaps.ID;

                    case Statistic.XP:
                        return "XP";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses StatMinified by comparing the string against each ID in turn. Any name that
        /// matches none, including null or empty, falls back to Score, so an unknown server stat
        /// shows as Score in the UI.
        /// </summary>
        public static Statistic StatDeminified(string statisticName)
        {
            if (statisticName == PlayfabManager.Statistics.Kills.ID)
            {
                return Statistic.CarsWrecked;
            }

            if (statisticName == PlayfabManager.Statistics.Score.ID)
            {
                return Statistic.Score;
            }

            if (statisticName == PlayfabManager.Statistics.Distance.ID)
            {
                return Statistic.Distance;
            }

            if (statisticName == PlayfabManager.Statistics.TokensSpent.ID)
            {
                return Statistic.TokensSpent;
            }

            if (statisticName == PlayfabManager.Statistics.TokensCollected.ID)
            {
                return Statistic.TokensCollected;
            }

            if (statisticName == PlayfabManager.Statistics.ObjectsSmashed.ID)
            {
                return Statistic.ObjectsSmashed;
            }

            if (statisticName == PlayfabManager.Statistics.Repairs.ID)
            {
                return Statistic.Repairs;
            }

            if (statisticName == "XP")
            {
                return Statistic.XP;
            }
            
            if (statisticName == PlayfabManager.Statistics.RaceTime.ID)
            {
                return Statistic.RaceLapTime;
            }

            if (statisticName == PlayfabManager.Statistics.RaceLaps.ID)
            {
                return Statistic.RaceLapCount;
            }

            return Statistic.Score;
        }

        public string FullStatisticName
        {
            get
            {
                // Builds the ID, then the start as yyyy-MM-dd, then " to ", then the end plus one
                // day. An m_endDate with day 9 therefore prints day 10, so the end day counts in
                // full. Unlike GetEventString, an unparsable date throws FormatException here.
                return StatMinified
                    + " " + DateTime.ParseExact(m_startDate, "d/M/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    + " to " + DateTime.ParseExact(m_endDate, "d/M/yyyy", CultureInfo.InvariantCulture).Add(new TimeSpan(1, 0, 0, 0)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        [Serializable]
        public class GameChange
        {
            /// <summary>
            /// EventFromServer looks game changes up by prop.ToString(), so server keys must spell
            /// these names exactly, e.g. "DailyGems".
            /// </summary>
            public enum Property
            {
                DailyGems,
                XP,
            }

            public Property m_property;
            public int m_amount;
        }

        public enum EventType
        {
            GemRush,
            Tournament,
        }

        [Serializable]
        public class TournamentReward
        {
            /// <summary>
            /// Rank cutoff for this tier: ranks 1 through m_topPlaces qualify, as compared in
            /// EventFromServer.TournamentFinalReward and RewardIfEndedNow.
            /// </summary>
            public int m_topPlaces;

            [SerializeField]
            private StoredCar m_carReward;

            [HideInInspector]
            public CarInstanceDefinition m_car;

            public EquipItemProperties m_equipableReward;

            public int m_gemReward;

            public int m_coinReward;

            [HideInInspector]
            public int m_currentScoreForPosition;

            /// <summary>
            /// topPlaces is always written, but coins and gems only when nonzero, so a zero amount
            /// and a missing one read back the same. The car JSON has its double quotes escaped
            /// before being nested as a string, and EventFromServer unescapes them. The item is
            /// written by asset name so that FindEquippableItem can find it again.
            /// </summary>
            public JSONObject Serialize()
            {
                JSONObject obj = new JSONObject();
                obj.AddField("topPlaces", m_topPlaces);
                if (m_coinReward != 0)
                {
                    obj.AddField("coins", m_coinReward);
                }
                if (m_gemReward != 0)
                {
                    obj.AddField("gems", m_gemReward);
                }
                if (m_carReward != null)
                {
                    obj.AddField("car", m_carReward.CarInstanceDefinition.Serialize().Replace("\"", "\\\""));
                }
                if (m_equipableReward != null)
                {
                    obj.AddField("item", m_equipableReward.name);
                }
                return obj;
            }
        }

        [Header("Game Changes")]
        public List<GameChange> m_gameChanges = new List<GameChange>();

        public List<TournamentReward> m_tournamentRewards = new List<TournamentReward>();

        /// <summary>
        /// Returns false for any string ParseExact rejects, including null, by catching the
        /// exception.
        /// </summary>
        private bool ValidDate(string date)
        {
            try
            {
                DateTime.ParseExact(date, "d/M/yyyy", CultureInfo.InvariantCulture);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
