// Stand-in for Unity 5's UI, events and event system (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems), with only the members that the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	/// <summary>
	/// Listener lists, event-trigger entries and UI widgets kept as plain fields. Nothing draws,
	/// lays out or raises pointer events, so callbacks run only when some code calls Invoke.
	/// </summary>
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in calls.ToArray()) call();
		}
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public enum EventTriggerType { BeginDrag = 13, EndDrag = 15 }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
		public TextAnchor alignment;
		public int fontSize = 14;

		// A plain estimate: lines of half-em wide characters in a 900 units wide box
		public float preferredHeight
		{
			get
			{
				int perLine = Math.Max(1, (int)(900f / (fontSize * 0.5f)));
				int lines = 0;
				foreach (string line in text.Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
				return lines * fontSize * 1.2f;
			}
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public struct SpriteState
	{
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public SpriteState spriteState;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class LayoutElement : MonoBehaviour
	{
		public float preferredWidth, preferredHeight;
	}

	public class ScrollRect : MonoBehaviour
	{
		public Vector2 velocity;
	}

	public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
	{
		public float spacing;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : MonoBehaviour
	{
		public Vector2 cellSize;
	}
}
