using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item button that shows its item as a picture (decals and horns) rather than a mesh. An item
/// the player does not own is tinted with the locked colour.
/// </summary>
public class UIDecalInventoryItem : MonoBehaviour
{
    [SerializeField] private Text m_rarityText;
    [SerializeField] private Image m_frontImage;
    [SerializeField] private Image m_backImage;
    [SerializeField] private RawImage m_picture;
    [SerializeField] private GameObject m_newSticker;
    [SerializeField] private Color m_lockedColour = Color.gray;

    public EquipItemProperties m_item;

    public void SetUpButton(Color col, bool isSpecial, string specialString, Texture texture, EquipItemProperties item)
    {
        m_item = item;
        m_frontImage.color = col;
        // The back face is the front colour darkened to 60%, as on the mesh item buttons.
        m_backImage.color = new Color(col.r * 0.6f, col.g * 0.6f, col.b * 0.6f, 1.0f);
        m_picture.texture = texture;
        m_rarityText.text = I2.Loc.ScriptLocalization.Get(specialString);

        bool owned = Bootstrap.Instance.InventoryManager.HasItem(item);
        m_picture.color = owned ? Color.white : m_lockedColour;
        m_newSticker.SetActive(owned && Bootstrap.Instance.InventoryManager.IsNew(item));
    }
}
