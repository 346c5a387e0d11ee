/// <summary>
/// Upgrade categories, numbered as the server's upgrade IDs (Upgrade.m_serverID). The server
/// packs a car's upgrades two bits per category.
/// </summary>
public static class CarUpgrade
{
	public enum Category
	{
		BoostTime,
		MaxSpeed,
		AccelTime,
		Score,
		Armour,
		Regen,
		NUM_CATEGORIES
	}
}
