/*
 * Asset listing major level-up unlock rewards; CurrencyRewards pairs a currency ID with an amount.
 */
using System;
using UnityEngine;
using PlayFab.AdminModels;

public class LevelRewardList : ScriptableObject
{
    [Serializable]
    public class CurrencyRewards
    {
        public string m_currencyID;
        public int m_amount;
    }

    [SerializeField]
    public LevelRewardProperties[] m_majorUnlocks;
}
