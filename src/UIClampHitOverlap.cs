using UnityEngine;

/// <summary>
/// Keeps floating hit numbers off the HUD elements listed here: a number inside one is pushed
/// away from its centre, and the push dies away by m_pushFriction once it is clear.
/// </summary>
public class UIClampHitOverlap : MonoBehaviour
{
	[SerializeField] private RectTransform[] m_elementsToAvoid = null;
	[SerializeField] private float m_pushForce = 4f;
	[SerializeField] private float m_pushFriction = 0.8f;

	private Vector3[] m_corners = new Vector3[4];

	public void CheckForOverlap(UIHitNumber hit)
	{
		Vector3 hitPos = hit.transform.position;
		bool overlapping = false;

		foreach (RectTransform element in m_elementsToAvoid)
		{
			if (element == null || !element.gameObject.activeInHierarchy)
			{
				continue;
			}

			// Compared in world space, as the element and the number may sit under different
			// parents; corner 0 is bottom left and corner 2 top right.
			element.GetWorldCorners(m_corners);
			if (hitPos.x >= m_corners[0].x && hitPos.x <= m_corners[2].x && hitPos.y >= m_corners[0].y && hitPos.y <= m_corners[2].y)
			{
				Vector2 away = (Vector2)(hitPos - (m_corners[0] + m_corners[2]) * 0.5f);
				if (away == Vector2.zero)
				{
					away = Vector2.up;
				}
				hit.m_UIPushVel += away.normalized * m_pushForce;
				overlapping = true;
			}
		}

		if (!overlapping)
		{
			hit.m_UIPushVel *= m_pushFriction;
		}

		hit.m_offset += hit.m_UIPushVel;
	}
}
