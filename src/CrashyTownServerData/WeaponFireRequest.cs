namespace CrashyTownServerData
{
	/// <summary>
	/// Room event payload: a car asks the room server to fire its weapon at networked targets. The
	/// server rolls the outcome and answers with a WeaponFireResult.
	/// </summary>
	public class WeaponFireRequest
	{
		public int m_senderViewID;
		public uint m_weaponID;
		/// <summary>
		/// Server time in milliseconds at which the shot lands.
		/// </summary>
		public int m_time;
		public int[] m_targetViewIDs;
		public int m_power;
	}
}
