/// <summary>
/// Child indices of an AI car's sensor object.
/// </summary>
public enum AISensors
{
	Left,
	Right,
}
