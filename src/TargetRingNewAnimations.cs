/*
 * Animates a mesh ring by scaling its transform and rewriting its vertex colours: red for hostile
 * targets and green for friendly ones. Awake caches the renderer and filter and sizes a colour
 * buffer to the mesh's vertex count, which every later SetColors call relies on. Show fades and
 * scales the ring in unless it is already rendered. Hide stops any running animation and collapses
 * the ring. The shooting coroutine swells the ring, then drops its scale to zero.
 */
using System.Collections;
using UnityEngine;

public class TargetRingNewAnimations : MonoBehaviour
{
    public AnimationCurve m_shootCurve;
    public AnimationCurve m_alphaCurve;
    public GameObject m_arrow;
    public GameObject m_friendlyArrow;
    /// <summary>
    /// One colour per vertex; the whole buffer is refilled on each SetColors call.
    /// </summary>
    private Color32[] m_colors;
    private MeshRenderer m_renderer;
    private MeshFilter m_filter;

    [Header("Animation for showing ring")]
    [SerializeField] private AnimationCurve m_ringAnimInScale;
    [SerializeField] private AnimationCurve m_ringAnimInAlpha;
    [SerializeField] private float m_ringAnimInTime;

    int m_arrowObjects = 0;
    public float m_startingScale = 2.5f;
    public float m_scaleExtraAmount = 4f;
    public float m_scaleTime = 0.5f;

    /// <summary>
    /// Static, so these colours are shared by every ring.
    /// </summary>
    static Color32 m_hostileColor = Color.red;
    static Color32 m_friendlyColor = Color.green;

    public void StartShootingNew(bool isFriendly = false)
    {
        // StartCoroutine fails on an inactive object, so the call is skipped in that case.
        if (gameObject.activeInHierarchy)
            StartCoroutine(ShootingAnimationNew(isFriendly));
    }

        private void Awake()
        {
            m_renderer = GetComponent<MeshRenderer>();
            m_filter = GetComponent<MeshFilter>();

            m_colors = new Color32[GetComponent<MeshFilter>().sharedMesh.vertices.Length];
            SetColors(1, false);
        }

        public void Show(bool isFriendly = false)
        {
            // A ring that is already visible keeps its current animation instead of restarting.
            if (m_renderer.enabled)
                return;

            // The start pose is set at once, so the ring shows the curves' initial values from its
            // first rendered frame.
            transform.localScale = Vector3.one * m_startingScale * m_ringAnimInScale.Evaluate(0);

            m_renderer.enabled = true;

            SetColors(m_ringAnimInAlpha.Evaluate(0), isFriendly);

            if (gameObject.activeInHierarchy)
                StartCoroutine(ShowingAnimation(isFriendly));
        }

        public void Hide()
        {
            m_renderer.enabled = false;
            transform.localScale = Vector3.zero;

            // Stopping coroutines keeps a running show or shoot animation from rescaling the
            // hidden ring.
            StopAllCoroutines();

        }
        public void AddArrowObject(bool isFriendly = false)
        {
            m_arrowObjects++;
        }

        private void SetColors(float alpha, bool isFriendly)
        {
            var color = isFriendly ? m_friendlyColor : m_hostileColor;
            // Alpha in 0–1 becomes a byte by truncation, e.g. 0.5 gives 127.
            color.a = (byte)(alpha * 255f);

            for (int i = 0; i < m_colors.Length; i++)
                m_colors[i] = color;

            // Reading mesh gives this object its own mesh copy, so other objects sharing the asset
            // keep their colours. UploadMeshData(false) keeps the mesh readable for the next
            // write.
            m_filter.mesh.colors32 = m_colors;
            m_filter.mesh.UploadMeshData(false);
        }


        private IEnumerator ShowingAnimation(bool isFriendly)
        {
            float timer = 0;

            while (timer < m_ringAnimInTime)
            {
                float timerRatio = timer / m_ringAnimInTime;

                transform.localScale = Vector3.one * (m_startingScale * m_ringAnimInScale.Evaluate(timerRatio));
                SetColors(m_ringAnimInAlpha.Evaluate(timerRatio), isFriendly);

                timer += Time.deltaTime;
                yield return null;
            }

            transform.localScale = Vector3.one * m_startingScale;
            SetColors(1, isFriendly);
        }



        public void RemoveArrowObject()
        {
            m_arrowObjects--;
        }

        private IEnumerator ShootingAnimationNew(bool isFriendly)
        {
            float timer = 0;
            (isFriendly ? m_friendlyArrow : m_arrow).SetActive(true);
            while (timer < m_scaleTime)
            {
                var timerRatio = (timer / m_scaleTime);


                // With the default fields, a curve value of 0.5 gives 2.5 + 0.5 × 4 = 4.5.
                transform.localScale = Vector3.one * (m_startingScale + m_shootCurve.Evaluate(timerRatio) * m_scaleExtraAmount);

                SetColors(m_alphaCurve.Evaluate(timerRatio), isFriendly);

                timer += Time.deltaTime;
                yield return null;
            }

            // Ends collapsed but with the renderer still enabled, so Show returns early until Hide
            // is called.
            transform.localScale = Vector3.zero;
        }
}
