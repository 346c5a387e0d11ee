/*
 * Shows one inventory item as a button and equips it when pressed. SetUpButton stores the item and
 * paints the button from a colour, a localised rarity label and the item's mesh. It uses the
 * locked material until the item is owned and shows the new sticker only on owned new items.
 * EquipItem unequips the item's group when this is the unequip item, and otherwise equips the
 * item; either way it then uploads the car's custom setup and plays the group's equip sound.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIInventoryItemButton : MonoBehaviour
{
    [SerializeField] private Text m_rarityText = null;
    [SerializeField] private Image m_frontImage = null;
    [SerializeField] private Image m_backImage = null;
    [SerializeField] private MeshFilter m_mesh = null;
    [SerializeField] private MeshRenderer m_meshRenderer = null;
    [SerializeField] private GameObject m_newSticker = null;
    [SerializeField] private Material m_lockedMaterial = null;
    [SerializeField] private GameObject m_warning = null;
    [SerializeField] private EquipItemProperties m_unequipItem = null;

    [SerializeField][MasterAudioBusGroup(new string[] { "Menu" })] private MasterAudioCollection m_equipAudioLink = null;

	[Header("Error Message")]
	[SerializeField]
	private UIBlockingMessageManager m_messageManager = null;

	public EquipItemProperties m_item;

    private Material m_defaultMaterial = null;

    public void SetUpButton(Color col, bool isSpecial, string specialString, Mesh mesh, EquipItemProperties item)
    {
        m_item = item;
        m_frontImage.color = col;
        // The back is the same colour at 60% brightness and full opacity, e.g. (1, 0.5, 0) becomes
        // (0.6, 0.3, 0).
        m_backImage.color = new Color(col.r * 0.6f, col.g * 0.6f, col.b * 0.6f, 1.0f);
        m_mesh.sharedMesh = mesh;
        
        m_rarityText.text = I2.Loc.ScriptLocalization.Get(specialString);

        // The material is replaced when the item is not owned, and the original one is put back
        // when it is owned, so a reused button shows the right look after a re-setup.
        if (m_defaultMaterial == null)
            m_defaultMaterial = m_meshRenderer.sharedMaterial;
        if (!Bootstrap.Instance.InventoryManager.HasItem(item))
            m_meshRenderer.sharedMaterial = m_lockedMaterial;
        else
            m_meshRenderer.sharedMaterial = m_defaultMaterial;

        if (Bootstrap.Instance.InventoryManager.IsNew(item) && Bootstrap.Instance.InventoryManager.HasItem(item))
            m_newSticker.SetActive(true);
        else
            m_newSticker.SetActive(false);

        m_warning.SetActive(false);
    }

    public void EquipItem()
    {
        if (m_item == m_unequipItem)
        {
            Bootstrap.Instance.InventoryManager.UnequipItem(m_item.m_group);
        }
        else
        {
            Bootstrap.Instance.InventoryManager.EquipItem(m_item, null);
            // Equipping clears the new sticker; unequipping leaves it as it was.
            m_newSticker.SetActive(false);
        }
        Bootstrap.Instance.InventoryManager.CurrentCar.UploadCustomToPlayfab();
        m_equipAudioLink.Play(m_item.m_group.ToString());
    }

}
