/*
 * Holds car visual settings: BRDF textures, car model lists, shop launch and camera curves and
 * timings, damage and paint data, effect prefabs and monster truck scaling. Bake copies two
 * colours per paint from the gradient texture into m_paintInfo. GetColorList gathers the mission
 * colour names from every paint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PropCarVisual : ScriptableObject
{
    [Header("Textures")]
    public Texture2D m_BRDFBase;
    public Texture2D m_BRDFGradient;

    [Header("Visual lists")]
    public CarMakeAndModel[] m_carMakeAndModels;
    public Transform m_wheelDamageEffect;
    [Header("Shop fire")]
    public AnimationCurve m_fireMovementCurve;
    public AnimationCurve m_heightToShadowCurve;
    public AnimationCurve m_shopSpringMoveToCurve;
    public float m_shopFireReattachCameraTime;
    public AnimationCurve m_shopCarMoveCameraCurve;
    public ForceEffect m_shopLaunchForceEffect;
    public ForceEffect m_shopLandForceEffect;
    public Transform m_monsterUpParticles;
    public Transform m_monsterDownParticles;

    [Header("Visual settings")]
    public float m_suspensionSpringOffset = 0.2f;
    public float m_onCarExplosionRangeX = 0.5f;
    public float m_onCarExplosionRangeZ = 1f;
    public float m_onCarExplosionHeight = 0.8f;

    [Header("Damage")]
    public float m_damageWobbleSpeed = 0.6f;
    public float m_damageWobbleAmount = 0.34f;
    /// <summary>
    /// Defaults to 35 entries to match m_BRDFCount. Bake indexes both by the same x, so the array
    /// must hold at least m_BRDFCount entries.
    /// </summary>
    public PaintInfo[] m_paintInfo = new PaintInfo[35];
    public int m_BRDFCount = 35;

    public float m_fireUpTime = 0.5f;
    public float m_fireUpDistance = 20;

    public float m_shopSpringMoveToTime = 1.5f;
    public float m_shopSpringRotateTime = 1f;
    public float m_shopPostRotateWait = 0.3f;
    public float m_shopFallForce = 25;
    public float m_shopCarMoveCameraLerpTime = 2.5f;
    public float m_whiteFlashTime = 0.048f;
    public float m_redFlashTime = 0.048f;


    public AnimationCurve m_reloadRedCurve;

    public Transform m_carExplosion;
    public Transform m_carSplash;
    public Transform m_carSink;

    [Header("Monster truck")]
    public Vector3 m_monsterWheelScale = new Vector3(2, 2, 2);
    public float m_monsterChassisLift = 0.4f;
    public float m_monsterChangeSpringVelOn = 150.0f;
    public float m_monsterChangeSpringVelOff = 150.0f;
    public Color m_monsterMessageColor = Color.yellow;
    public Vector3 m_monsterScale = new Vector3(1.2f, 1.2f, 1.2f);

    [System.Serializable]
    public class PaintInfo
    {
        public enum PaintType
        {
            Normal,
            Matte,
            SuperGloss,
            Pearlescent1,
            Pearlescent2,
        }
        public Color m_backingColor;
        public Color m_backingColor2;
        public Color m_textColor = Color.white;
        public bool m_useGradient;
        public float m_animateSpeed;
        public Texture2D m_paintTexture;
        public PaintType m_paintType;
        public string m_missionColors;
    }

    /// <summary>
    /// Paint x reads column x of the gradient at two rows, half height and 94% height. Example: for
    /// a texture 64 pixels tall and w wide, the backing colour is pixels[32*w + x] and the second
    /// colour is pixels[60*w + x], since 64*0.94 = 60.16 truncates to 60. The texture must be
    /// readable and at least m_BRDFCount wide.
    /// </summary>
    public void Bake()
    {
        var pixels = m_BRDFGradient.GetPixels32();
        for (int x = 0; x < m_BRDFCount; x++)
        {
            m_paintInfo[x].m_backingColor = pixels[(int)(m_BRDFGradient.height * 0.5) * m_BRDFGradient.width + x];
            m_paintInfo[x].m_backingColor2 = pixels[(int)(m_BRDFGradient.height * 0.94f) * m_BRDFGradient.width + x];
        }
    }
    /// <summary>
    /// Splits each paint's comma-separated m_missionColors, removes duplicates through the set and
    /// returns the names sorted. For example, "red,blue" and "blue" give [blue, red]. Parts are not
    /// trimmed, so "red, blue" yields " blue".
    /// </summary>
    public List<string> GetColorList()
    {
        var colorHash = new HashSet<string>();
        foreach (var c in m_paintInfo)
        {
            if (c.m_missionColors == string.Empty)
                continue;

            var splits = c.m_missionColors.Split(',');
            foreach (var split in splits)
            {
                colorHash.Add(split);
            }
        }
        var listOfItems = colorHash.ToList();
        listOfItems.Sort();
        return listOfItems;
    }
}
