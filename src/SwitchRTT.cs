/*
 * Draws a texture at the top-left with immediate-mode GUI in front of other GUI. Enable shows it
 * static, and StartAnimating slides it along x by a curve scaled to the texture width. Once the
 * elapsed time reaches m_backToMenuTime, Disable clears the texture and hides the object.
 */
using UnityEngine;

public class SwitchRTT : MonoBehaviour {

	public Texture2D m_texture = null;
	public float m_backToMenuTime = 1f;
	public AnimationCurve m_backToMenuCurve = null;
	private bool m_animated = false;
	private float m_currentBackToMenuTime;

	void OnGUI () 
	{
		if (m_texture != null)
		{
			float x = 0;
			if (m_animated)
			{
				x = m_backToMenuCurve.Evaluate(m_currentBackToMenuTime / m_backToMenuTime) * m_texture.width;
			}
			GUI.depth = -1000;
			GUI.DrawTexture(new Rect(x, 0, (float)m_texture.width, (float)m_texture.height), m_texture);

			// OnGUI runs several times per frame, so time advances only on Repaint events.
			if (m_animated && Event.current.type == EventType.Repaint)
			{
				m_currentBackToMenuTime +=Time.deltaTime;
				if (m_currentBackToMenuTime >= m_backToMenuTime)
					Disable();
			}
		}
	}

	public void Enable()
	{
		m_currentBackToMenuTime = 0;
		m_animated = false;
		gameObject.SetActive(true);
	}

	public void StartAnimating()
	{
		m_animated = true;
	}

	public void Disable()
	{
		m_texture = null;
		gameObject.SetActive(false);
	}
}
