// Plain stand-in for the Unity engine's UI (RectTransform, Graphic, Image, raycasters), its event system (pointer events from Input) and TextMesh Pro text: state only, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    // The rect is sizeDelta in local units, placed around the pivot at localPosition.
    public sealed partial class RectTransform
    {
        /// <summary>
        /// anchoredPosition is simply the local position here and anchors are not modelled; in
        /// Unity it is measured from the anchor reference point, and sizeDelta equals the rect's
        /// size only when the anchors meet.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        internal void CopyRectFrom(RectTransform other)
        {
            sizeDelta = other.sizeDelta;
            pivot = other.pivot;
        }

        // Screen pixels: with no camera (screen-space overlay canvas) world x,y are screen pixels.
        internal bool ContainsScreenPoint(Vector2 point, Camera cam)
        {
            Rect r = rect;
            Vector2[] corners = Bounds.Corners(new Vector2(r.x, r.y), new Vector2(r.x + r.width, r.y + r.height));
            var screen = corners.Select(p =>
            {
                Vector3 world = TransformPoint(p);
                return cam != null ? cam.WorldToScreenPoint(world) : world;
            });
            Bounds.Enclose(screen, out Vector3 min, out Vector3 max);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        internal static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        internal static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        internal static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
        internal static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);

        // Calls the handler on every component of target that implements T (Behaviours only when active and enabled);
        // an exception in a handler is logged and the rest still run.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { EngineLoop.Log(e); }
            }
            return handlers.Count > 0;
        }

        // The first object from go up its parent chain that has a handler for T.
        internal static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static PointerEventData pointer;
        static GameObject pressTarget, dragTarget;
        static bool dragging;

        /// <summary>
        /// Found by searching the scene each time it is read; in Unity EventSystem.current is a
        /// static that the enabled event system sets for itself.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                EventSystem es = FindObjectOfType<EventSystem>();
                return es != null && es.enabled ? es : null;
            }
        }

        internal static void ResetState()
        {
            pointer = null;
            pressTarget = dragTarget = null;
            dragging = false;
        }

        // Mouse button 0 as the engine's input module sends it: down, begin drag / drag, up, click, end drag.
        internal static void Process()
        {
            // Only mouse button 0 is read here; touches and the other mouse buttons send nothing,
            // whereas Unity's input module handles those too.
            EventSystem es = current;
            if (es == null) { ResetState(); return; }
            Vector2 pos = Input.mousePosition;

            if (Input.GetMouseButtonDown(0))
            {
                pointer = new PointerEventData(es) { button = PointerEventData.InputButton.Left, position = pos, pressPosition = pos };
                GameObject hit = Raycast(pos);
                pressTarget = ExecuteEvents.GetEventHandler<IPointerDownHandler>(hit);
                ExecuteEvents.Execute(pressTarget, pointer, ExecuteEvents.pointerDownHandler);
                if (pressTarget == null) pressTarget = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                dragTarget = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
                dragging = false;
            }
            else if (pointer != null && Input.GetMouseButton(0) && pos != pointer.position)
            {
                pointer.position = pos;
                // Any movement while the button is held begins a drag at once; Unity's input
                // module waits until the pointer has moved past the event system's drag threshold
                // in pixels.
                if (dragTarget != null)
                {
                    if (!dragging) ExecuteEvents.Execute(dragTarget, pointer, ExecuteEvents.beginDragHandler);
                    dragging = true;
                    ExecuteEvents.Execute(dragTarget, pointer, ExecuteEvents.dragHandler);
                }
            }

            // Unity also sends OnDrop to the object under the pointer before OnEndDrag; no drop
            // event is sent here.
            if (pointer != null && Input.GetMouseButtonUp(0))
            {
                pointer.position = pos;
                ExecuteEvents.Execute(pressTarget, pointer, ExecuteEvents.pointerUpHandler);
                GameObject clickTarget = ExecuteEvents.GetEventHandler<IPointerClickHandler>(Raycast(pos));
                if (pressTarget != null && pressTarget == clickTarget)
                    ExecuteEvents.Execute(pressTarget, pointer, ExecuteEvents.pointerClickHandler);
                if (dragging) ExecuteEvents.Execute(dragTarget, pointer, ExecuteEvents.endDragHandler);
                ResetState();
            }
        }

        // Topmost object under the screen point: UI first, then scene colliders.
        static GameObject Raycast(Vector2 screen)
        {
            GameObject ui = GraphicHit(screen);
            return ui != null ? ui : ColliderHit(screen);
        }

        // Graphics under an enabled GraphicRaycaster, seen through the canvas's worldCamera (else Camera.main, as for a
        // world-space canvas); a higher canvas sortingOrder wins, then the later one in the hierarchy.
        static GameObject GraphicHit(Vector2 screen)
        {
            GameObject best = null;
            int bestOrder = 0;
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
            {
                if (!raycaster.enabled) continue;
                Canvas canvas = raycaster.GetComponent<Canvas>();
                Camera cam = canvas != null && canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
                int order = canvas != null ? canvas.sortingOrder : 0;
                if (best != null && order < bestOrder) continue;
                // Within one raycaster, the last enabled Graphic in GetComponentsInChildren order
                // wins; Unity sorts hits by drawing depth and honours each Graphic's
                // raycastTarget, which this Graphic does not have.
                foreach (Graphic g in raycaster.GetComponentsInChildren<Graphic>())
                {
                    if (!g.enabled || !g.rectTransform.ContainsScreenPoint(screen, cam)) continue;
                    best = g.gameObject;
                    bestOrder = order;
                }
            }
            return best;
        }

        // Enabled 2D colliders whose bounds hold the point, seen through the camera the object sits under (else Camera.main).
        // Objects under another camera (the UI camera) are above those seen by Camera.main; then higher renderer
        // sortingOrder, then smaller z.
        static GameObject ColliderHit(Vector2 screen)
        {
            Camera main = Camera.main;
            GameObject best = null;
            int bestRank = 0, bestOrder = 0;
            float bestZ = 0f;
            foreach (Collider2D col in Physics2D.LiveColliders())
            {
                Camera cam = col.GetComponentInParent<Camera>();
                if (cam == null) cam = main;
                if (cam == null) continue;
                Vector3 p = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
                Bounds b = col.bounds;
                if (p.x < b.min.x || p.x > b.max.x || p.y < b.min.y || p.y > b.max.y) continue;
                int rank = cam == main ? 0 : 1;
                Renderer r = col.GetComponentInChildren<Renderer>();
                int order = r != null ? r.sortingOrder : 0;
                float z = col.transform.position.z;
                bool better = best == null || rank > bestRank
                    || (rank == bestRank && (order > bestOrder || (order == bestOrder && z < bestZ)));
                if (!better) continue;
                best = col.gameObject;
                bestRank = rank;
                bestOrder = order;
                bestZ = z;
            }
            return best;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        // The object's RectTransform (the engine core gives Graphic objects one when the component is added).
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class GraphicRaycaster : BaseRaycaster { }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_FontAsset : UnityEngine.Object { }

    public enum TextAlignmentOptions
    {
        Left = 513,
        Center = 514,
        Right = 516,
    }

    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = topRight = bottomLeft = bottomRight = color;
        }

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }

    // Text is measured plainly: each character is half the font size wide, each line one font size high.
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);

        /// <summary>
        /// Rich-text tags such as &lt;b&gt; count as characters here, whereas TextMesh Pro leaves
        /// tags out of the measured text.
        /// </summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines()) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight { get { return Lines().Length * fontSize; } }

        string[] Lines() { return string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n'); }
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    // A press on the field (while interactable) focuses it; a press elsewhere or DeactivateInputField ends that.
    // While focused, each key pressed this frame types: letters (Shift for capitals), digits, Space, Backspace.
    public class TMP_InputField : Selectable, UnityEngine.EventSystems.IPointerDownHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string current = "";
        bool focused;
        int pressFrame = -1;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // Shows the text.
        public TMP_Text textComponent { get; set; }

        // Setting a different text fires onValueChanged with it.
        public string text
        {
            get { return current; }
            set
            {
                string v = value ?? "";
                if (v == current) return;
                current = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        public void DeactivateInputField() { focused = false; }

        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            focused = interactable;
            pressFrame = Time.frameCount;
        }

        /// <summary>
        /// The caret is always at the end, and punctuation, Tab and Enter type nothing; TextMesh
        /// Pro's field edits at the caret and takes typed characters from the system's text input.
        /// </summary>
        void Update()
        {
            if (Input.GetMouseButtonDown(0) && pressFrame != Time.frameCount) focused = false;
            if (!focused || !interactable) return;
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            string typed = current;
            for (KeyCode k = KeyCode.Backspace; k <= KeyCode.Z; k++)
            {
                if (!Input.GetKeyDown(k)) continue;
                if (k == KeyCode.Backspace && typed.Length > 0) typed = typed.Substring(0, typed.Length - 1);
                else if (k == KeyCode.Space || (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9)) typed += (char)k;
                else if (k >= KeyCode.A) typed += shift ? char.ToUpperInvariant((char)k) : (char)k;
            }
            text = typed;
        }
    }
}
