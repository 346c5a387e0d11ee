/*
 * On Start, builds 2D road segments in the x-z plane from children of a root transform whose names
 * start with Road_. Each segment runs from the child to its single grandchild. The queries skip
 * roads farther than a given distance and compare each road's angle with a heading in both
 * directions. GetRoadName returns the name of the best-aligned road, or an empty string if none is
 * near. GetCorrectionAngle returns the best-aligned road angle within maxAngle, or float.MaxValue
 * if none fits.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadManager : MonoBehaviour 
{
	[SerializeField]
	private Transform m_roadInfo = null;

	private List<LineSegment2D> m_roads = new List<LineSegment2D>();
	private List<string> m_roadNames = new List<string>();
	void Start()
	{
		if (m_roadInfo == null)
			return;

		// Collect all roads into a lookup
		for (int i = 0; i < m_roadInfo.transform.childCount; ++i)
		{
			var child = m_roadInfo.GetChild(i);
			if (!child.name.StartsWith("Road_"))
				continue;

			if (child.childCount != 1)
			{
				Debug.LogError("Node " + child.name + " is a road but has " + child.childCount + " children!");
				continue;
			}
			
			Vector2 a = new Vector2(child.position.x,child.position.z);
			Vector2 b = new Vector2(child.GetChild(0).position.x,child.GetChild(0).position.z);
			
			m_roads.Add(new LineSegment2D(a, b));
			// Names are kept in a list parallel to m_roads, so the same index refers to the same
			// road in both.
			m_roadNames.Add(child.GetChild(0).name);
		}
	}

	public string GetRoadName(Vector3 position, float angle, float maxDistance)
	{		
		string roadName = string.Empty;
		float bestAngle =  float.MaxValue;

		 Vector2 position2 = new Vector2(position.x, position.z);
		int i = 0;
		foreach(LineSegment2D road in m_roads)
		{		
			Vector2 closestPointOnLine = GeometryExtensions.ClosestPointOnLine(road.a, road.b, position2);
			if ((position2 - closestPointOnLine).magnitude > maxDistance)
			{				
				// i must also advance on skipped roads to keep it aligned with m_roadNames.
				++i;
				continue;
			}			

			float deltaAngle = Mathf.DeltaAngle(road.angle, angle);
			
			if (Mathf.Abs(deltaAngle) < bestAngle)
			{
				bestAngle = Mathf.Abs(deltaAngle);
				roadName = m_roadNames[i];
			}			

			// Testing angle + 180 treats a road as two-way; for example, a road at 90 matches a
			// heading of 270 with a delta of 0.
			deltaAngle = Mathf.DeltaAngle(road.angle, angle + 180);
			if (Mathf.Abs(deltaAngle) < bestAngle)
			{
				bestAngle = Mathf.Abs(deltaAngle);
				roadName = m_roadNames[i];
			}

			++i;
		}
		
		return roadName;
	}

	public float GetCorrectionAngle(Vector3 position, float angle, float maxDistance, float maxAngle)
	{
		float bestAngle =  float.MaxValue;
		float correctAngle = float.MaxValue;
		// The distance is squared so it can be compared with sqrMagnitude without a square root.
		maxDistance*=maxDistance;

		Vector2 position2 = new Vector2(position.x, position.z);
        
        for (int i = 0; i < m_roads.Count; i++)
		{
            LineSegment2D road = m_roads[i];

            Vector2 closestPointOnLine = GeometryExtensions.ClosestPointOnLine(road.a, road.b, road.BANorm, road.Distance, position2);
			if ((position2 - closestPointOnLine).sqrMagnitude > maxDistance)
				continue;
			
			float delta = Mathf.Abs(Mathf.DeltaAngle(road.angle, angle));
			if (delta < maxAngle && delta < bestAngle)
			{
				bestAngle = delta;
				correctAngle = road.angle;
			}
			else
			{
				delta = Mathf.Abs(Mathf.DeltaAngle(road.angle, angle + 180));
				if (delta < maxAngle && delta < bestAngle)
				{
					bestAngle = delta;
					// A reversed match flips the road angle; for example, road 30 gives -150,
					// which the check below wraps to 210.
					correctAngle = road.angle - 180;
				}
			}
		}

		if (correctAngle != float.MaxValue)
		{
			if (correctAngle < 0)
				correctAngle+=360;
			else if (correctAngle > 360)
				correctAngle-=360;
		}

		return correctAngle;
	}
}
