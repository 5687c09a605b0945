/*
 * Passes pointer down, drag and up events on this object to C# events, which KVirtualJoystick
 * subscribes to. Each event starts with an empty handler, so Invoke works with no subscribers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KVirtualJoystickHandle : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler {

    public event System.Action<PointerEventData> OnDragEvent = (eventData) => {};
    public event System.Action<PointerEventData> OnPointerDownEvent = (eventData) => {};
    public event System.Action<PointerEventData> OnPointerUpEvent = (eventData) => {};

    public void OnDrag(PointerEventData eventData)
    {
        OnDragEvent.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnPointerUpEvent.Invoke(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPointerDownEvent.Invoke(eventData);
    }
}
