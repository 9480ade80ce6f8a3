// Part of the stand-in for Unity: the event system. There is no UI raycast: the host names the object it taps
// (PlayerLoop.Tap), and each pointer event goes to the first object from there upward with an enabled handler.
using System;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler {}
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class BaseEventData
	{
		/// <summary>
		/// This stub drops the event system, while Unity keeps it in the event data.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) {}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}

	}

	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		/// <summary>
		/// The default threshold here is 5 pixels, while Unity's EventSystem defaults to 10.
		/// </summary>
		public int pixelDragThreshold { get; set; } = 5;

		void OnEnable() { current = this; }

		void OnDisable()
		{
			if (current == this) { current = null; }
		}

		/// <summary>Always false: the stand-in does not raycast the UI.</summary>
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }

		internal static void Tap(GameObject target)
		{
			if (target == null || !target.activeInHierarchy) { return; }
			PointerEventData data = new PointerEventData(current);
			Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
			Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
			Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
			Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
			Execute<IPointerExitHandler>(target, h => h.OnPointerExit(data));
		}

		static void Execute<T>(GameObject target, Action<T> call) where T : IEventSystemHandler
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				bool handled = false;
				foreach (Component component in t.gameObject.GetComponents<Component>())
				{
					Behaviour behaviour = component as Behaviour;
					if (!(component is T) || (behaviour != null && !behaviour.isActiveAndEnabled)) { continue; }
					handled = true;
					try { call((T)(object)component); }
					catch (Exception e) { Debug.LogException(e); }
				}
				if (handled) { return; }
			}
		}
	}

	public abstract class BaseInputModule : MonoBehaviour {}
	public class TouchInputModule : BaseInputModule {}
	public class StandaloneInputModule : BaseInputModule {}
}
