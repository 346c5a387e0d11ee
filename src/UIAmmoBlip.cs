/*
 * Flashes a group of UI images to show one unit of ammo being used, then leaves them in a spent
 * colour until ResetAmmo restores the colour Awake recorded from the first image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIAmmoBlip : MonoBehaviour
{
    [SerializeField] private Image[] m_images;
    [SerializeField] private Color m_flashColour;
    [SerializeField] private Color m_spentColour;
    [SerializeField] private float m_flashTime;

    private Color m_originalColour;

    private void Awake()
    {
        // Needs at least one image. ResetAmmo sets every image back to this single colour.
        m_originalColour = m_images[0].color;
    }

    public void SpendAmmo()
    {
        StartCoroutine(SpendAmmoAnimation());
    }

    /// <summary>
    /// Holds the flash colour for m_flashTime seconds of frame time, then sets the spent colour.
    /// For example, 0.2 s is about 12 frames at 60 fps. A ResetAmmo call during the flash is
    /// overwritten when the flash ends.
    /// </summary>
    private IEnumerator SpendAmmoAnimation()
    {
        float timer = 0f;
        while (timer < m_flashTime)
        {
            foreach (Image image in m_images)
            {
                image.color = m_flashColour;
            }

            timer += Time.deltaTime;
            yield return null;
        }

        foreach (Image image in m_images)
        {
            image.color = m_spentColour;
        }
    }

    public void ResetAmmo()
    {
        foreach (Image image in m_images)
        {
            image.color = m_originalColour;
        }
    }
}
