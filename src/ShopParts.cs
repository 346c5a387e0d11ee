/// <summary>
/// Indices of the customisable parts in a car's component arrays.
/// </summary>
public enum ShopParts
{
	Headlights,
	Spoilers,
	BodyKits,
	Exhausts,
	Comps,
}
