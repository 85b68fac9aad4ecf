/*
 * Takes the VR cursor's position and passes its entering, leaving and clicking a UI collider to
 * that object's pointer-enter, pointer-exit and submit handlers (a Button clicks on submit).
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public static class VRInputModule
    {
        public static Vector3 cursorPosition;

        public static void PointerEnter(GameObject target)
        {
            ExecuteEvents.Execute(target, EventData(), ExecuteEvents.pointerEnterHandler);
        }

        public static void PointerExit(GameObject target)
        {
            ExecuteEvents.Execute(target, EventData(), ExecuteEvents.pointerExitHandler);
        }

        public static void PointerSubmit(GameObject target)
        {
            ExecuteEvents.Execute(target, EventData(), ExecuteEvents.submitHandler);
        }

        static PointerEventData EventData()
        {
            return new PointerEventData(EventSystem.current) { position = cursorPosition };
        }
    }
}
