/*
 * Settings asset for collecting tokens: start chance and per-token multiplier, minimum chance,
 * health boost, token cap, and the message colours.
 */
using UnityEngine;

public class PropCarCurrency : ScriptableObject
{
	[Header("Tokens")]
	public float m_startTokenChance = 30f;

	public float m_tokenChanceMultiplierPerCollected = 10f;

	public int m_tokenHealthBoost = 30;

	public float m_tokenHealthMultiplier = 2f;

	public float m_tokenTimeDown = 1f;

	public float m_tokenMinChance = 3f;

	public int m_maxTokens = 5;

	public Color m_tokenMessageColor = Color.black;

	public Color m_dailyGemMessageColor = Color.green;
}
