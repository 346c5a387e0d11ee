/// <summary>
/// Network health runs from 0 (wrecked) up to Full.
/// </summary>
public enum HealthValue
{
	Full = 3,
}
