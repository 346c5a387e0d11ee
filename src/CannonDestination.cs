using UnityEngine;

public class CannonDestination : MonoBehaviour 
{
    [SerializeField]
    public ShopLaunchSequencer m_shop;

    public Vector3 GetPoint(float t)
    {
        return new Vector3(0,0,0);
    }

    void Awake()
    {
    }

    /// <summary>
    /// Snaps the point onto ground below by casting down from 10 units above against the Ground
    /// and HigherGround layers. If nothing is hit, the point keeps its position.
    /// </summary>
    void Start()
    {
        // Move position to be downwards into any ground that may be there
        RaycastHit hit;
        var ray = new Ray(transform.position + new Vector3(0, 10, 0), Vector3.down);
        if (Physics.Raycast(ray, out hit, float.MaxValue, ((1 << Layers.Ground) | (1 << Layers.HigherGround))))
            transform.position = hit.point;

        if (m_shop != null)
        {
            m_shop.RegisterDestination(this);
        }
        else
        {
            Debug.LogWarning("Cannon destination has no shop!");
        }
    }

    void OnDestroy()
    {
    }
}
