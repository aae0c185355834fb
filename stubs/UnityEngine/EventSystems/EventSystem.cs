// Stand-in for UnityEngine.EventSystems: each frame, before Update, the EventSystem sends the host's pointer to the UI
// object it is over (down, up, click, exit, drag go to the first handler on that object or its parents, as Unity's
// ExecuteEvents do), keeps the selected object and passes the frame's keys to the input field being edited.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }

    public class PointerEventData {}

    public abstract class UIBehaviour : MonoBehaviour {}

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject hovered, pressed, dragged, selected;
        Vector3 lastPosition;

        public static EventSystem current { get { return systems.FirstOrDefault(s => s); } }

        void OnEnable() { systems.Add(this); }
        void OnDisable() { systems.Remove(this); }

        public bool IsPointerOverGameObject(int pointerId = -1) { return UnderPointer() != null; }

        // The UI object the pointer is over: active, with a RectTransform or a Graphic, under no disabled canvas and no
        // canvas group that lets rays through.
        static GameObject UnderPointer()
        {
            GameObject go = Input.PointerObject;
            if (!go || !go.activeInHierarchy || !(go.transform is RectTransform || go.GetComponent<Graphic>())) return null;
            if (go.GetComponentsInParent<Canvas>().Any(c => !c.enabled)) return null;
            if (go.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) return null;
            return go;
        }

        internal static void Process()
        {
            EventSystem es = current;
            if (es == null) return;
            es.ProcessPointer();
            InputField field = es.selected ? es.selected.GetComponent<InputField>() : null;
            if (field) field.ProcessKeys();
        }

        void ProcessPointer()
        {
            GameObject over = UnderPointer();
            var data = new PointerEventData();
            if (over != hovered)
            {
                for (Transform t = hovered ? hovered.transform : null; t != null && !(over && over.transform.IsChildOf(t)); t = t.parent)
                {
                    Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
                }
                hovered = over;
            }
            if (Input.GetMouseButtonDown(0))
            {
                if (selected != Handler<Selectable>(over)) Select(null);
                pressed = Send<IPointerDownHandler>(over, h => h.OnPointerDown(data), true) ?? Handler<IPointerClickHandler>(over);
                dragged = Handler<IDragHandler>(over);
                lastPosition = Input.mousePosition;
            }
            else if (Input.GetMouseButton(0) && dragged && Input.mousePosition != lastPosition)
            {
                lastPosition = Input.mousePosition;
                Send<IDragHandler>(dragged, h => h.OnDrag(data));
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (pressed)
                {
                    Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                    if (pressed == Handler<IPointerClickHandler>(over)) Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
                }
                pressed = dragged = null;
            }
        }

        // Selecting an input field (again) starts its edit; selecting something else ends it.
        internal void Select(GameObject go)
        {
            InputField field = selected && selected != go ? selected.GetComponent<InputField>() : null;
            selected = go;
            if (field) field.EndEdit();
            field = go ? go.GetComponent<InputField>() : null;
            if (field) field.ActivateInputField();
        }

        static bool Eligible(object handler) { return !(handler is Behaviour b) || b.isActiveAndEnabled; }

        // The object itself or its first parent with an enabled handler of that kind.
        static GameObject Handler<T>(GameObject go) where T : class
        {
            for (Transform t = go ? go.transform : null; t != null; t = t.parent)
            {
                if (t.gameObject.GetComponents<T>().Any(Eligible)) return t.gameObject;
            }
            return null;
        }

        // Calls every enabled handler on the object (or, bubbling, on Handler's object); gives the object reached.
        static GameObject Send<T>(GameObject go, Action<T> call, bool bubble = false) where T : class
        {
            GameObject target = bubble ? Handler<T>(go) : go;
            if (!target) return null;
            foreach (T h in target.GetComponents<T>())
            {
                if (!Eligible(h)) continue;
                try { call(h); } catch (Exception e) { Debug.LogException(e); }
            }
            return target;
        }
    }
}
