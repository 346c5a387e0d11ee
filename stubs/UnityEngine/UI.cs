// Stand-in for the engine's UI (not the engine itself): graphics keep their values and draw
// nothing; a button's onClick is a real event; input fields keep their text.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }

		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3( value.x, value.y, localPosition.z ); } }
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Vector2 sizeDelta { get; set; } = new Vector2( 100f, 100f );
		public Vector2 anchorMin { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 anchorMax { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 pivot { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 offsetMin { get { return anchoredPosition - Vector2.Scale( sizeDelta, pivot ); } set { } }
		public Vector2 offsetMax { get { return anchoredPosition + Vector2.Scale( sizeDelta, Vector2.one - pivot ); } set { } }
		public Rect rect { get { return new Rect( -pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y ); } }

		internal void CopyRect( RectTransform o ) { sizeDelta = o.sizeDelta; anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; }
		internal override void CopyFrom( Transform other ) { base.CopyFrom( other ); if ( other is RectTransform r ) CopyRect( r ); }

		public void SetSizeWithCurrentAnchors( Axis axis, float size ) { sizeDelta = axis == Axis.Horizontal ? new Vector2( size, sizeDelta.y ) : new Vector2( sizeDelta.x, size ); }
		public void SetInsetAndSizeFromParentEdge( Edge edge, float inset, float size ) { SetSizeWithCurrentAnchors( edge == Edge.Left || edge == Edge.Right ? Axis.Horizontal : Axis.Vertical, size ); }
		public void GetWorldCorners( Vector3[] fourCornersArray ) { GetLocalCorners( fourCornersArray ); for ( int i = 0; i < 4; i++ ) fourCornersArray[i] = TransformPoint( fourCornersArray[i] ); }
		public void GetLocalCorners( Vector3[] fourCornersArray )
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3( r.xMin, r.yMin );
			fourCornersArray[1] = new Vector3( r.xMin, r.yMax );
			fourCornersArray[2] = new Vector3( r.xMax, r.yMax );
			fourCornersArray[3] = new Vector3( r.xMax, r.yMin );
		}
	}

	public static partial class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint( RectTransform rect, Vector2 screenPoint ) { return false; }
		public static bool RectangleContainsScreenPoint( RectTransform rect, Vector2 screenPoint, Camera cam ) { return false; }
		public static bool ScreenPointToLocalPointInRectangle( RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint ) { localPoint = rect.InverseTransformPoint( screenPoint ); return true; }
		public static Vector2 WorldToScreenPoint( Camera cam, Vector3 worldPoint ) { return cam != null ? (Vector2)cam.WorldToScreenPoint( worldPoint ) : (Vector2)worldPoint; }
	}

	public partial class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float planeDistance { get; set; } = 100f;
		public bool pixelPerfect { get; set; }
		public static void ForceUpdateCanvases() { }
	}

	public partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public partial class CanvasRenderer : Component
	{
		public void SetAlpha( float alpha ) { }
		public float GetAlpha() { return 1f; }
		public void SetColor( Color color ) { }
		public Color GetColor() { return Color.white; }
		public bool cull { get; set; }
	}

	[Serializable]
	public partial struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
		public Vector2 uv0, uv1, uv2, uv3;
		public static UIVertex simpleVert { get { return new UIVertex { color = Color.white, normal = Vector3.back }; } }
	}
}

namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
		public bool IsDestroyed() { return this == null; }
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnValidate() { }
		protected virtual void OnRectTransformDimensionsChange() { }
	}

	public enum PointerEventDataInputButton { Left, Right, Middle }

	public partial class BaseEventData
	{
		public BaseEventData( EventSystem eventSystem ) { }
		public bool used { get; private set; }
		public void Use() { used = true; }
		public GameObject selectedObject { get; set; }
	}

	public partial class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData( EventSystem eventSystem ) : base( eventSystem ) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public int pointerId { get; set; }
		public int clickCount { get; set; }
		public float clickTime { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerEnter { get; set; }
		public Camera pressEventCamera { get; set; }
		public Camera enterEventCamera { get; set; }
	}

	public partial class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject( int pointerId ) { return false; }
		public void SetSelectedGameObject( GameObject selected ) { currentSelectedGameObject = selected; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown( PointerEventData eventData ); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp( PointerEventData eventData ); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick( PointerEventData eventData ); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter( PointerEventData eventData ); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit( PointerEventData eventData ); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag( PointerEventData eventData ); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag( PointerEventData eventData ); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag( PointerEventData eventData ); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll( PointerEventData eventData ); }
}

namespace UnityEngine.UI
{
	public interface IMeshModifier { void ModifyMesh( Mesh mesh ); void ModifyMesh( VertexHelper verts ); }

	public partial class VertexHelper : IDisposable
	{
		readonly List<UIVertex> m_vertices = new List<UIVertex>();
		readonly List<int> m_indices = new List<int>();

		public VertexHelper() { }
		public VertexHelper( Mesh m )
		{
			for ( int i = 0; i < m.vertices.Length; i++ )
				m_vertices.Add( new UIVertex { position = m.vertices[i], color = i < m.colors.Length ? (Color32)m.colors[i] : (Color32)Color.white, uv0 = i < m.uv.Length ? m.uv[i] : Vector2.zero } );
			m_indices.AddRange( m.triangles );
		}

		public int currentVertCount { get { return m_vertices.Count; } }
		public int currentIndexCount { get { return m_indices.Count; } }
		public void Clear() { m_vertices.Clear(); m_indices.Clear(); }
		public void PopulateUIVertex( ref UIVertex vertex, int i ) { vertex = m_vertices[i]; }
		public void SetUIVertex( UIVertex vertex, int i ) { m_vertices[i] = vertex; }
		public void AddVert( UIVertex v ) { m_vertices.Add( v ); }
		public void AddVert( Vector3 position, Color32 color, Vector2 uv0 ) { m_vertices.Add( new UIVertex { position = position, color = color, uv0 = uv0 } ); }
		public void AddTriangle( int a, int b, int c ) { m_indices.Add( a ); m_indices.Add( b ); m_indices.Add( c ); }
		public void GetUIVertexStream( List<UIVertex> stream ) { stream.Clear(); foreach ( int i in m_indices ) stream.Add( m_vertices[i] ); }
		public void AddUIVertexTriangleStream( List<UIVertex> verts )
		{
			foreach ( UIVertex v in verts ) { m_indices.Add( m_vertices.Count ); m_vertices.Add( v ); }
		}
		public void FillMesh( Mesh mesh )
		{
			mesh.vertices = m_vertices.ConvertAll( v => v.position ).ToArray();
			mesh.colors = m_vertices.ConvertAll( v => (Color)v.color ).ToArray();
			mesh.uv = m_vertices.ConvertAll( v => v.uv0 ).ToArray();
			mesh.triangles = m_indices.ToArray();
		}
		public void Dispose() { }
	}

	public abstract partial class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		protected Graphic graphic { get { return GetComponent<Graphic>(); } }
		public virtual void ModifyMesh( Mesh mesh ) { using ( var vh = new VertexHelper( mesh ) ) { ModifyMesh( vh ); vh.FillMesh( mesh ); } }
		public abstract void ModifyMesh( VertexHelper vh );
	}

	public partial class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color( 0f, 0f, 0f, 0.5f );
		public Vector2 effectDistance { get; set; } = new Vector2( 1f, -1f );
		public bool useGraphicAlpha { get; set; } = true;
		public override void ModifyMesh( VertexHelper vh ) { }
	}
	public partial class Outline : Shadow { }

	public abstract partial class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
		public virtual Texture mainTexture { get { return null; } }
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void SetLayoutDirty() { }
		public void CrossFadeAlpha( float alpha, float duration, bool ignoreTimeScale ) { Color c = color; c.a = alpha; color = c; }
		public void CrossFadeColor( Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha ) { color = targetColor; }
	}

	public abstract partial class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public partial class Font : Object { }

	public partial class Text : MaskableGraphic
	{
		[SerializeField] internal string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMaxSize { get; set; } = 40;
		public int resizeTextMinSize { get; set; } = 10;
		public float lineSpacing { get; set; } = 1f;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
		public float preferredHeight { get { return fontSize * 1.2f; } }
	}

	public partial class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public enum OriginHorizontal { Left, Right }
		public enum Origin360 { Bottom, Right, Top, Left }

		[SerializeField] internal Sprite m_Sprite;
		[SerializeField] internal float m_FillAmount = 1f;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01( value ); } }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;
		public bool preserveAspect { get; set; }
		public void SetNativeSize() { }
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect( 0f, 0f, 1f, 1f );
		public override Texture mainTexture { get { return texture; } }
	}

	public partial class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public Graphic targetGraphic { get; set; }
		public virtual bool IsInteractable() { return interactable && isActiveAndEnabled; }
		public virtual void Select() { }
	}

	public partial class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
		/// <summary>What a tap on an interactable button does.</summary>
		public void Press() { if ( IsInteractable() ) m_OnClick.Invoke(); }
	}

	public partial class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff { get; set; }
		public void SetAllTogglesOff() { }
	}

	public partial class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group { get; set; }
		public Graphic graphic { get; set; }
		public bool isOn
		{
			get { return m_IsOn; }
			set { if ( m_IsOn == value ) return; m_IsOn = value; onValueChanged.Invoke( value ); }
		}
	}

	public partial class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float m_Value;
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public bool wholeNumbers { get; set; }
		public float normalizedValue { get { return Mathf.InverseLerp( minValue, maxValue, m_Value ); } set { this.value = Mathf.Lerp( minValue, maxValue, value ); } }
		public float value
		{
			get { return m_Value; }
			set { float v = Mathf.Clamp( value, minValue, maxValue ); if ( v == m_Value ) return; m_Value = v; onValueChanged.Invoke( v ); }
		}
	}

	public partial class Scrollbar : Selectable
	{
		public float value { get; set; }
		public float size { get; set; }
	}

	public partial class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public Vector2 velocity { get; set; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; } = 1f;
		public Vector2 normalizedPosition { get { return new Vector2( horizontalNormalizedPosition, verticalNormalizedPosition ); } set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; } }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public void StopMovement() { velocity = Vector2.zero; }
		public virtual void OnBeginDrag( PointerEventData eventData ) { }
		public virtual void OnDrag( PointerEventData eventData ) { }
		public virtual void OnEndDrag( PointerEventData eventData ) { }
	}

	public partial class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[SerializeField] string m_Text = "";
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public int characterLimit { get; set; }
		public bool isFocused { get { return false; } }
		public string text
		{
			get { return m_Text; }
			set { string v = value ?? ""; if ( v == m_Text ) return; m_Text = v; onValueChanged.Invoke( v ); }
		}
		public void ActivateInputField() { }
		public void DeactivateInputField() { }
	}

	public partial class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
	public partial class RectMask2D : UIBehaviour { }
	public partial class GraphicRaycaster : UIBehaviour { }
	public partial class CanvasScaler : UIBehaviour { public Vector2 referenceResolution { get; set; } = new Vector2( 800f, 600f ); public float matchWidthOrHeight { get; set; } }

	public interface ILayoutElement { }

	public partial class LayoutElement : UIBehaviour, ILayoutElement
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
	}

	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
		public bool childControlWidth { get; set; }
		public bool childControlHeight { get; set; }
	}
	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public partial class GridLayoutGroup : LayoutGroup { public Vector2 cellSize { get; set; } = new Vector2( 100f, 100f ); public Vector2 spacing { get; set; } }

	public partial class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}

	public static partial class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate( RectTransform layoutRoot ) { }
		public static void MarkLayoutForRebuild( RectTransform rect ) { }
	}
}

namespace UnityEngine
{
	[Serializable]
	public partial class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset( int left, int right, int top, int bottom ) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}
}
