/*
 * Scatters prefab trees on a jittered grid over the combined renderer bounds of m_bounds and its
 * direct children, clearing any earlier batch first. Each grid cell may be skipped at random. A
 * tree is kept only where downward raycasts hit both ground and an object inside the m_bounds
 * hierarchy; it is then dropped to the ground hit height. Spawned trees are tracked so that
 * DeleteTrees can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;
public class TreeStamper : MonoBehaviour
{
    [SerializeField] private Transform m_bounds;
    [SerializeField] private GameObject[] m_prefabs;
    Vector3 currPos;
    Bounds bounds;

    [SerializeField]
    float m_spacing;
    [SerializeField]
    MinMax m_rotation;
    [SerializeField]
    float m_positionJitter;
    /// <summary>
    /// Probability per cell: 0 keeps every cell, while 1 skips nearly all of them.
    /// </summary>
    [SerializeField]
    float m_chanceOfSkip;
    List<GameObject> m_instantiatedObjects = new List<GameObject>();

    public void StampTrees()
    {
        DeleteTrees();
        Vector3 currentStartingPoint = Vector3.zero;
        // Zero extents mark the bounds as empty, so the first renderer found replaces them instead
        // of being merged with the origin.
        bounds.extents = Vector3.zero;
        bounds.center = Vector3.zero;

        Renderer rend = m_bounds.GetComponent<Renderer>();
        if (rend != null)
        {
            if (bounds.extents == Vector3.zero)
                bounds = rend.bounds;
            else
                bounds.Encapsulate(rend.bounds);
        }

        // Enumerating a Transform visits only its direct children.
        foreach (Transform t in m_bounds)
        {
            rend = null;
            rend = t.GetComponent<Renderer>();

            if (rend != null)
            {
                if (bounds.extents == Vector3.zero)
                    bounds = rend.bounds;
                else
                    bounds.Encapsulate(rend.bounds);

            }
        }

        Debug.Log(m_bounds.childCount);

            currentStartingPoint = bounds.min;

        // Cells per axis, e.g. a size of 104 with spacing 10 rounds to 10 columns starting at
        // bounds.min.
        var widths = Mathf.RoundToInt(bounds.size.x / m_spacing);
        var lengths = Mathf.RoundToInt(bounds.size.z / m_spacing);

        currPos = currentStartingPoint;
        for (int x = 0; x < widths; x++)
        {
            for (int z = 0; z < lengths; z++)
            {
                InstantiateTree();
                currPos.z += m_spacing;
            }

            currPos.x += m_spacing;
            // Rewind z for the next column.
            currPos.z = currentStartingPoint.z;
        }

        Debug.Log($"Created {m_instantiatedObjects.Count} objects!");
    }

    private void InstantiateTree()
    {
        // Chance to skip tree
        if (Random.Range(0f, 1f) < m_chanceOfSkip)
            return;

        // Random.Range with ints excludes the maximum, so the index stays inside the array.
        GameObject tree = m_prefabs[Random.Range(0, m_prefabs.Length)];
        Quaternion rotation = Quaternion.AngleAxis(m_rotation.Random(), Vector3.up);
        Vector3 pos = Vector3.zero;
        // Jitter is a fraction of spacing, e.g. 0.3 with spacing 10 offsets a tree by up to 3
        // units.
        pos.x = m_spacing * Random.Range(-m_positionJitter, m_positionJitter);
        pos.z = m_spacing * Random.Range(-m_positionJitter, m_positionJitter);
        // Rays start at height 10 and run 20 units down, so only surfaces between y 10 and -10 are
        // found.
        currPos.y = 10;

        int layerMask = 1 << Layers.Ground;

        var ray = new Ray(currPos + pos, Vector3.down);
        if (Physics.Raycast(ray, out RaycastHit hit, 20, layerMask))
        {
            int terrainLayer = 1 << 2;

            // The second cast must hit layer 2 on m_bounds or one of its descendants; IsChildOf
            // also accepts m_bounds itself.
            if (Physics.Raycast(ray, out RaycastHit objectHit, 20, terrainLayer) && objectHit.transform.IsChildOf(m_bounds))
            {
                GameObject g = Instantiate(tree, currPos + pos, rotation, transform);

                m_instantiatedObjects.Add(g);

                Vector3 treePos = g.transform.position;
                // Only the height comes from the ground hit; x and z keep the jittered grid
                // position.
                treePos.y = hit.point.y;
                g.transform.position = treePos;
            }
        }
    }

    public void DeleteTrees()
    {
        foreach (var item in m_instantiatedObjects)
        {
            // Items sharing m_bounds' name are not destroyed, but the list is cleared either way.
            if (item.name != m_bounds.name)
                DestroyImmediate(item);
        }
        m_instantiatedObjects.Clear();
    }
}
