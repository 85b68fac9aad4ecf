/*
 * Places this object at the mouse position scaled per axis while keeping its own depth. It
 * publishes that position to VRInputModule and forwards entering, leaving and left-clicking the
 * touched trigger collider to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/VR Cursor")]
    public class VRCursor : MonoBehaviour
    {
        public float xSens;
        public float ySens;

        /// <summary>
        /// Holds the last collider entered. Any exit clears it, so leaving one of two overlapping
        /// colliders clears it while the other is still touched.
        /// </summary>
        private Collider currentCollider;

        void Update()
        {
            Vector3 p = new Vector3();
            p.x = Input.mousePosition.x * xSens;
            p.y = Input.mousePosition.y * ySens - 1;
            // Keeping z holds the cursor in its own depth plane.
            p.z = transform.position.z;

            transform.position = p;
            VRInputModule.cursorPosition = transform.position;

            // Submits only while a collider is held, since a null or destroyed Collider tests
            // false.
            if (Input.GetMouseButtonDown(0) && currentCollider)
            {
                VRInputModule.PointerSubmit(currentCollider.gameObject);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            VRInputModule.PointerEnter(other.gameObject);
            currentCollider = other;
        }

        void OnTriggerExit(Collider other)
        {
            VRInputModule.PointerExit(other.gameObject);
            currentCollider = null;
        }
    }
}
