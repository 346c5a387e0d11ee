/*
 * Data asset for an equippable item, shown either as a mesh or as a texture with decal placement
 * and colour. The Texture property returns the assigned texture if there is one. If not, it builds
 * a texture once from the first compression step by copying one source row into every destination
 * row from a start row upward, then caches it. ToPlayfabCatalogItem maps the asset to a PlayFab
 * admin catalog entry keyed by the asset name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EquipItemProperties : ScriptableObject
{
    /// <summary>
    /// Texture reads only the first step in m_compression, using its texture, source row and
    /// destination start row.
    /// </summary>
    [Serializable]
    public class CompressionStep
    {
        public enum Command
        {
            Repeat
        }
        public Command m_command;
        public Texture m_texture;
        public int yPixelFrom;
        public int yPixelHeight = 1;
        public int yPixelToStart;
    }

    public enum DisplayType
    {
        Mesh,
        Texture
    }

    [SerializeField]
    public InventoryManager.Rarity m_rarity;

    [SerializeField]
    public InventoryManager.ItemGroup m_group;

    [SerializeField]
    public bool m_isExclusive;

    [SerializeField]
    public DisplayType m_displayType;
    
    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    List<CompressionStep> m_compression;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Mesh, true)]
    public Mesh m_mesh;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    private Texture m_texture;

    /// <summary>
    /// Cache for the generated texture; it is private and not serialised, so it is rebuilt once per
    /// load on first access.
    /// </summary>
    private Texture m_dynamicTexture;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    public Sprite m_sprite;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    private Vector2 m_decompressedSize = new Vector2(512, 512);

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    public Color m_decalColor = Color.white;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    public Vector2 m_position;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    public Vector2 m_sizeDelta;

    [SerializeField]
    [ConditionalHide("m_displayType", (int)DisplayType.Texture, true)]
    public float m_zRotation;

    [SerializeField]
    [MasterAudioBusGroup("Car")]
    public MasterAudioLink m_audio;

    [SerializeField]
    public Transform m_wheelParticles;

    public bool m_unlockable = true;

    public Texture Texture
    {
        get
        {
            if (m_texture == null)
            {
                if (m_dynamicTexture == null)
                {
                    // Size comes from m_decompressedSize truncated to int, 512×512 by default, as
                    // ARGB32 without mipmaps.
                    m_dynamicTexture = new Texture2D((int)m_decompressedSize.x, (int)m_decompressedSize.y, TextureFormat.ARGB32, false);
                    Color32[] outputTexturePixels = (m_dynamicTexture as Texture2D).GetPixels32();

                    Color32[] srcPixels = (m_compression[0].m_texture as Texture2D).GetPixels32();

                    // Unity pixel arrays start at the bottom row, so yPixelFrom, counted from the
                    // top, is flipped. For a 64-row, 32-wide source, yPixelFrom 0 gives row 63 and
                    // a start index of 63 × 32 = 2016.
                    int srcStart = (((m_compression[0].m_texture as Texture2D).height - 1 - m_compression[0].yPixelFrom) * (m_compression[0].m_texture as Texture2D).width);

                    // Every destination row from yPixelToStart to the top receives the same source
                    // row. Rows below yPixelToStart are not written. Array.Copy throws if the
                    // source row is narrower than the destination width.
                    for (int yDest = m_compression[0].yPixelToStart; yDest < (int)m_decompressedSize.y; yDest++)
                    {
                        Array.Copy(srcPixels, srcStart, outputTexturePixels, (yDest * (int)m_decompressedSize.x), (int)m_decompressedSize.x);
                    }

                    (m_dynamicTexture as Texture2D).SetPixels32(outputTexturePixels);
                    (m_dynamicTexture as Texture2D).Apply();
                }

                return m_dynamicTexture;
            }
            else
                return m_texture;
        }
    }

    /// <summary>
    /// ItemId and DisplayName are both the asset name and ItemClass is the rarity name; the item is
    /// not stackable, tradable or limited edition.
    /// </summary>
    public PlayFab.AdminModels.CatalogItem ToPlayfabCatalogItem()
    {
        PlayFab.AdminModels.CatalogItem catalogItem = new PlayFab.AdminModels.CatalogItem();
        catalogItem.ItemId = name;
        catalogItem.ItemClass = m_rarity.ToString();
        catalogItem.DisplayName = name;
        catalogItem.CanBecomeCharacter = false;
        catalogItem.IsStackable = false;
        catalogItem.IsTradable = false;
        catalogItem.IsLimitedEdition = false;
        catalogItem.InitialLimitedEditionCount = 0;
        return catalogItem;
    }
}
