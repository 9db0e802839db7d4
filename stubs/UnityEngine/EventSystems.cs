// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem selection, UIBehaviour, event data, handler interfaces).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public enum MoveDirection
	{
		Left,
		Up,
		Right,
		Down,
		None
	}

	public interface IEventSystemHandler { }

	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		/// <summary>Screen position of the pointer, in pixels.</summary>
		public Vector2 position { get; set; }

		/// <summary>The camera of the canvas the press hit; null for a screen-space overlay canvas.</summary>
		public Camera pressEventCamera { get; set; }
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

		public MoveDirection moveDir { get; set; }
	}

	/// <summary>Base of the UI components; the loop calls these messages on the most derived override.</summary>
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }

		protected virtual void OnEnable() { }

		protected virtual void Start() { }

		protected virtual void OnDisable() { }

		protected virtual void OnDestroy() { }

		protected virtual void OnValidate() { }

		protected virtual void OnRectTransformDimensionsChange() { }

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	/// <summary>Holds the UI selection. current is the first enabled EventSystem, in the order they were enabled.</summary>
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		[SerializeField] private GameObject m_FirstSelected;

		[System.NonSerialized] private GameObject m_CurrentSelected;

		public static EventSystem current
		{
			get
			{
				s_Systems.RemoveAll(s => s == null);
				foreach (EventSystem system in s_Systems)
				{
					if (system.isActiveAndEnabled)
						return system;
				}
				return null;
			}
		}

		public GameObject firstSelectedGameObject
		{
			get { return m_FirstSelected; }
			set { m_FirstSelected = value; }
		}

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public void SetSelectedGameObject(GameObject selected)
		{
			m_CurrentSelected = selected;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_Systems.Contains(this))
				s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}
	}
}
