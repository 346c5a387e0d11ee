/*
 * Colours a UI graphic's vertices from a gradient, either bottom to top or left to right.
 * ModifyMesh finds the mesh's extent along the chosen axis, maps each vertex to 0 at the low edge
 * and 1 at the high edge, and samples the gradient there. SetColors replaces the gradient with two
 * opaque keys and toggles the Image off and on so that it rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class UIImageGradient : BaseMeshEffect
{
    public Color32 topColor = Color.white;
    public Color32 middleColor = Color.gray;
    public Color32 bottomColor = Color.black;
    public Gradient m_gradient = new Gradient();
    public bool vertical = true;

    public void SetColors(Color col1, Color col2)
    {
        // col2 sits at 0 and col1 at 1, so col2 colours the bottom (or left) and col1 the top (or
        // right).
        m_gradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey() { color = col2, time = 0 }, new GradientColorKey() { color = col1, time = 1.0f } },
            new GradientAlphaKey[] { new GradientAlphaKey() { alpha = 1.0f, time = 0 }, new GradientAlphaKey() { alpha = 1.0f, time = 1.0f } }
            );
        if (GetComponent<Image>() != null)
        {
            GetComponent<Image>().enabled = !GetComponent<Image>().enabled;
            GetComponent<Image>().enabled = !GetComponent<Image>().enabled;
        }
    }

    public override void ModifyMesh(VertexHelper helper)
    {
        if (!IsActive() || helper.currentVertCount == 0)
            return;

        List<UIVertex> vertexList = new List<UIVertex>();
        helper.GetUIVertexStream(vertexList);

        float bottomY = float.MaxValue;
        float topY = float.MinValue;

        if (vertical)
        {
            for (int i = 0; i < vertexList.Count; i++)
            {
                bottomY = Mathf.Min(bottomY, vertexList[i].position.y);
                topY = Mathf.Max(topY, vertexList[i].position.y);
            }
        }
        else
        {
            for (int i = 0; i < vertexList.Count; i++)
            {
                bottomY = Mathf.Min(bottomY, vertexList[i].position.x);
                topY = Mathf.Max(topY, vertexList[i].position.x);
            }
        }
        // In the horizontal case these names still say Y but hold X extents, e.g. vertices from x
        // = -50 to 50 give a span of 100, and a vertex at 0 samples the gradient at 0.5.
        float height = topY - bottomY;
        UIVertex vertex = new UIVertex();

        for (int i = 0; i < helper.currentVertCount; i++)
        {
            float x = 0;
            helper.PopulateUIVertex(ref vertex, i);

            if (vertical)
            {
                x = (vertex.position.y - bottomY) / height;
            }
            else
            {
                x = (vertex.position.x - bottomY) / height;
            }

            vertex.color = m_gradient.Evaluate(x);

            helper.SetUIVertex(vertex, i);
        }
    }
}
