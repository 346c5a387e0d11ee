namespace CrashyTownServerData
{
	/// <summary>
	/// Room event payload: the outcome of one shot, counted per impact. Hit and crit points are
	/// per impact; source and destination are world positions of the shooter and the target.
	/// </summary>
	public class WeaponFireResult
	{
		public uint m_weaponID;
		public int m_senderViewID;
		public int[] m_targetViewIDs;
		public byte m_hits;
		public byte m_crits;
		public byte m_misses;
		public byte m_hitPnts;
		public byte m_critPnts;
		/// <summary>
		/// Server time in milliseconds at which the shot lands.
		/// </summary>
		public int m_time;
		public float m_sourceX;
		public float m_sourceY;
		public float m_sourceZ;
		public float m_destX;
		public float m_destY;
		public float m_destZ;
	}
}
