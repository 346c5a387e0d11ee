// Stand-in for the standard assets' blur image effect (not the real one): drawing is inert, so it
// only keeps its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize = 3.0f;
	}
}
