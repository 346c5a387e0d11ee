using UnityEngine;

/// <summary>
/// The wreck left where a car blew up. Explode plays its particles, throws its debris on with the
/// car's velocity, shakes the camera of the player who was killed or did the killing, and scatters
/// the car's collectibles evenly around the wreck.
/// </summary>
public class CarExplosion : MonoBehaviour
{
	[SerializeField] private float m_explosionForce = 10f;
	[SerializeField] private float m_explosionRadius = 5f;
	[SerializeField] private ForceEffect m_cameraEffect;

	public void Explode(Vector3 velocity, int collectibles, Car source, Car car)
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
			particles.Play();

		foreach (Rigidbody debris in GetComponentsInChildren<Rigidbody>())
		{
			debris.velocity = velocity;
			debris.AddExplosionForce(m_explosionForce, transform.position, m_explosionRadius);
		}

		if (m_cameraEffect != null && Car.LocalPlayerCar != null && (source == Car.LocalPlayerCar || car == Car.LocalPlayerCar))
			m_cameraEffect.Apply(null, 1f);

		if (car == null || Game.Instance == null || car.PropWeapons.m_hitCollectiblePrefab == null)
			return;

		GameObject prefab = car.PropWeapons.m_hitCollectiblePrefab.gameObject;
		for (int i = 0; i < collectibles; i++)
		{
			Vector3 direction = Quaternion.AngleAxis(360f * i / collectibles, Vector3.up) * Vector3.forward;
			Collectible collectible = Game.Instance.PooledInstantiate(prefab, null, transform.position, Quaternion.identity).GetComponent<Collectible>();
			collectible.SetUpCollectible(car, direction, car.PropWeapons.m_hitCollectableProps, true, prefab);
		}
	}
}
