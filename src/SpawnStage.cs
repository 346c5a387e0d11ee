/// <summary>
/// Frame counts in the set-up of a network car: upgrades queued for it wait QueuedInstantiate
/// frames, so the car is built before they are added.
/// </summary>
public enum SpawnStage
{
	QueuedInstantiate = 2,
}
