/*
 * Camera that tracks a player each LateUpdate and runs two independent timed lerps, one for a 2D
 * rotation about z and one for orthographic zoom. SetRotate and SetZoom only load start, target
 * and duration, and LateUpdate advances them. A new request is ignored while the matching lerp
 * runs, unless it is a reset.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public static CameraFollow instance;

    public PlayerController target;

    public float[] zoomSizes;

    private bool isRotating;

    private bool isZooming;

    private Vector3 offset;

    private Vector3 velocity;

    private float currRotate;

    private float newRotate;

    private float zoomVel;

    private float currZoom;

    private float nextZoom;

    private Camera cam;

    private float totalTimeRotate;

    private float elapsedTimeRotate;

    private float totalTimeZoom;

    private float elapsedTimeZoom;

    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        nextZoom = cam.orthographicSize;
        currZoom = nextZoom;
        newRotate = 0f;
        totalTimeRotate = 0f;
        elapsedTimeRotate = 0f;
        totalTimeZoom = 1f;
        elapsedTimeZoom = 0f;
    }

    private void Start()
    {
        // The offset captured here stays fixed, so the camera keeps its starting distance from the
        // target.
        offset = base.transform.position - target.transform.position;
        cam.transparencySortMode = TransparencySortMode.Orthographic;
    }

    private void LateUpdate()
    {
        Vector3 position = base.transform.position;
        Vector3 targetPosition = target.transform.position + offset;
        // A smooth time equal to the frame time keeps the follow lag very short.
        base.transform.position = Vector3.SmoothDamp(position, targetPosition, ref velocity, Time.deltaTime);
        // A rotation within 2 degrees of its target counts as finished, and the angle then stays
        // where the last lerp left it.
        if (elapsedTimeRotate >= totalTimeRotate || Mathf.Abs(currRotate - newRotate) <= 2f)
        {
            isRotating = false;
        }
        else
        {
            isRotating = true;
            elapsedTimeRotate += Time.deltaTime;
            float rotation = Mathf.Lerp(currRotate, newRotate, elapsedTimeRotate / totalTimeRotate);
            base.transform.SetRotation2D(rotation);
        }
        if (elapsedTimeZoom >= totalTimeZoom || Mathf.Abs(currZoom - nextZoom) <= 0.1)
        {
            isZooming = false;
            return;
        }
        isZooming = true;
        cam.orthographicSize = Mathf.Lerp(currZoom, nextZoom, elapsedTimeZoom / totalTimeZoom);
        elapsedTimeZoom += Time.deltaTime;
    }

    public void SetRotate(float rotate, float time = 1f)
    {
        if (!isRotating || rotate == -1f)
        {
            currRotate = base.transform.GetRotation2D();
            // A rotate of -1 is a reset: it targets 0 and applies even mid-rotation. Other values
            // are relative, so from 30 degrees a rotate of 90 aims at 120.
            newRotate = (rotate == -1f) ? 0f : rotate + currRotate;
            elapsedTimeRotate = 0f;
            totalTimeRotate = time;
        }
    }

    public void SetZoom(float time = 2f, bool isReset = false)
    {
        if (!isZooming || isReset)
        {
            currZoom = cam.orthographicSize;
            // A reset returns to zoomSizes[0]. Otherwise a random entry is chosen, possibly the
            // current size, in which case the 0.1 threshold ends the zoom at once.
            nextZoom = isReset ? zoomSizes[0] : zoomSizes[UnityEngine.Random.Range(0, zoomSizes.Length)];
            elapsedTimeZoom = 0f;
            totalTimeZoom = time;
        }
    }
}
