// Stand-in for the Unity engine: UnityEngine.UI components (values kept, nothing drawn) and Sprite, Font, Canvas.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Sprite : Object
	{
	}

	public class Font : Object
	{
	}

	public class Canvas : Behaviour
	{
	}
}

namespace UnityEngine.UI
{
	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController
	{
	}

	public static class LayoutRebuilder
	{
		/// <summary>Lays the rect out at once: its enabled layout controllers set horizontal, then vertical.</summary>
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			// This stub calls the controllers at once and only on this rect. Unity only queues the
			// rect, then lays out its whole layout root during the next canvas update.
			foreach (ILayoutController controller in rect.GetComponents<ILayoutController>())
			{
				Behaviour behaviour = controller as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				controller.SetLayoutHorizontal();
				controller.SetLayoutVertical();
			}
		}
	}

	public class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
	}

	public class Text : Graphic
	{
		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}
	}

	public class Image : Graphic
	{
		[SerializeField] private Sprite m_Sprite;

		[System.NonSerialized] private Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		/// <summary>The sprite shown: the override when one is set, else sprite.</summary>
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}
	}

	public class Selectable : UIBehaviour, IMoveHandler
	{
		[SerializeField] private bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>
		/// Only the flag decides this here. In Unity an enclosing CanvasGroup that blocks
		/// interaction also makes this false.
		/// </summary>
		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		/// <summary>Selects the nearest active, interactable Selectable ahead in the direction, if any.</summary>
		public virtual void OnMove(AxisEventData eventData)
		{
			// Here the direction alone picks the target. Unity's Selectable first consults its
			// navigation settings, such as explicit links or navigation turned off.
			Selectable next = FindSelectable(eventData.moveDir);
			EventSystem system = EventSystem.current;
			if (next != null && system != null)
				system.SetSelectedGameObject(next.gameObject);
		}

		// By world position, in this transform's plane; the score (distance / cosine) favours near ones in line.
		Selectable FindSelectable(MoveDirection dir)
		{
			Vector3 axis;
			switch (dir)
			{
				case MoveDirection.Left: axis = new Vector3(-1f, 0f, 0f); break;
				case MoveDirection.Right: axis = new Vector3(1f, 0f, 0f); break;
				case MoveDirection.Up: axis = new Vector3(0f, 1f, 0f); break;
				case MoveDirection.Down: axis = new Vector3(0f, -1f, 0f); break;
				default: return null;
			}
			axis = transform.rotation * axis;

			Selectable best = null;
			float bestScore = float.MaxValue;
			foreach (Selectable other in FindObjectsOfType<Selectable>())
			{
				if (other == this || !other.IsActive() || !other.IsInteractable())
					continue;
				Vector3 delta = other.transform.position - transform.position;
				float along = Vector3.Dot(delta, axis);
				if (along <= 0f)
					continue;
				float score = delta.sqrMagnitude / along;
				if (score < bestScore)
				{
					bestScore = score;
					best = other;
				}
			}
			return best;
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[SerializeField] private UnityEvent m_OnClick = new UnityEvent();

		public UnityEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}

		void Press()
		{
			if (IsActive() && IsInteractable())
				m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[SerializeField] private bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set { m_IsOn = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			Flip();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Flip();
		}

		/// <summary>
		/// Here only the stored value flips. Unity's Toggle also raises onValueChanged and honours
		/// a toggle group.
		/// </summary>
		void Flip()
		{
			if (IsActive() && IsInteractable())
				m_IsOn = !m_IsOn;
		}
	}

	public class InputField : Selectable
	{
		[SerializeField] private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}
	}
}
