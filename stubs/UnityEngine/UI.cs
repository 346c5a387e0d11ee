// Stand-in for the engine's UI (not the engine itself): graphics keep their values and draw
// nothing; a button's click is a real event; input fields keep their text.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		/// <summary>
		/// Here anchoredPosition is only localPosition's x and y, with anchors and the parent's
		/// size ignored; in Unity it is measured from the anchors' reference point.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3( value.x, value.y, localPosition.z ); } }
		public Vector2 sizeDelta { get; set; } = new Vector2( 100f, 100f );
		public Vector2 anchorMin { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 anchorMax { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 pivot { get; set; } = new Vector2( 0.5f, 0.5f );
		/// <summary>
		/// Built from sizeDelta and pivot alone, so the default 100 by 100 with pivot 0.5 spans -50
		/// to 50; in Unity, stretched anchors add the parent's size to it.
		/// </summary>
		public Rect rect { get { return new Rect( -pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y ); } }

		internal void CopyRect( RectTransform o ) { sizeDelta = o.sizeDelta; anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; }
		internal override void CopyFrom( Transform other ) { base.CopyFrom( other ); if ( other is RectTransform r ) CopyRect( r ); }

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

	public partial class Canvas : Behaviour
	{
	}

	public partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool blocksRaycasts { get; set; } = true;
	}

	[Serializable]
	public partial struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0, uv1;
	}
}

namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public partial class BaseEventData
	{
	}

	public partial class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown( PointerEventData eventData ); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp( PointerEventData eventData ); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag( PointerEventData eventData ); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag( PointerEventData eventData ); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag( PointerEventData eventData ); }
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
		public void PopulateUIVertex( ref UIVertex vertex, int i ) { vertex = m_vertices[i]; }
		public void SetUIVertex( UIVertex vertex, int i ) { m_vertices[i] = vertex; }
		public void GetUIVertexStream( List<UIVertex> stream ) { stream.Clear(); foreach ( int i in m_indices ) stream.Add( m_vertices[i] ); }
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
		public virtual void ModifyMesh( Mesh mesh ) { using ( var vh = new VertexHelper( mesh ) ) { ModifyMesh( vh ); vh.FillMesh( mesh ); } }
		public abstract void ModifyMesh( VertexHelper vh );
	}

	public partial class Shadow : BaseMeshEffect
	{
		/// <summary>
		/// Leaves the vertices as they are in this stub; Unity's Shadow adds an offset, recolored
		/// copy of them.
		/// </summary>
		public override void ModifyMesh( VertexHelper vh ) { }
	}

	public abstract partial class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract partial class MaskableGraphic : Graphic
	{
	}

	public partial class Text : MaskableGraphic
	{
		[SerializeField] internal string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get; set; } = 14;
		/// <summary>
		/// A fixed estimate rather than Unity's measurement with the font: "Driver" at size 14
		/// gives 6 × 14 × 0.5 = 42.
		/// </summary>
		public float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
	}

	public partial class Image : MaskableGraphic
	{
		[SerializeField] internal Sprite m_Sprite;
		[SerializeField] internal float m_FillAmount = 1f;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01( value ); } }
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public partial class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public virtual bool IsInteractable() { return interactable && isActiveAndEnabled; }
		public virtual void Select() { }
	}

	public partial class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		/// <summary>What a tap on an interactable button does.</summary>
		public void Press() { if ( IsInteractable() ) m_OnClick.Invoke(); }
	}

	public partial class ScrollRect : UIBehaviour
	{
		public Vector2 velocity { get; set; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; } = 1f;
		/// <summary>
		/// These drag handlers do nothing here, so velocity and the normalized positions change
		/// only when set; Unity's ScrollRect drags its content.
		/// </summary>
		public virtual void OnBeginDrag( PointerEventData eventData ) { }
		public virtual void OnDrag( PointerEventData eventData ) { }
		public virtual void OnEndDrag( PointerEventData eventData ) { }
	}

	public partial class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[SerializeField] string m_Text = "";
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public string text
		{
			get { return m_Text; }
			set { string v = value ?? ""; if ( v == m_Text ) return; m_Text = v; onValueChanged.Invoke( v ); }
		}
	}

	public interface ILayoutElement { }

	public partial class LayoutElement : UIBehaviour, ILayoutElement
	{
		public float preferredWidth { get; set; } = -1f;
	}

	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}
	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace UnityEngine
{
	[Serializable]
	public partial class RectOffset
	{
		public int left;
		public RectOffset() { }
	}
}
