/*
 * Drives a table-viewing camera from keyboard, mouse drag, scroll wheel and two-finger touch, and
 * animates it between preset views. Update builds a horizontal positionDelta and a zoomDelta from
 * input each frame and applies them to the position and to the zoom field. LateUpdate then writes
 * zoom into the height and clamps x and z to the bounds for the current mode. SwitchMode and
 * CycleView restart the DoTranslate coroutine, which sets animating so both update methods stand
 * aside while it interpolates to the target view. With the static camera option on, free movement
 * is skipped and the targets come from CameraPosition instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class GameCamera : MonoBehaviour
{
    private const float animationTime = 1.5f;
    /// <summary>
    /// Compared against the per-frame change in squared pixel distance between two fingers.
    /// Example: fingers moving from 100 px to 140 px apart give 19600 - 10000 = 9600, which exceeds
    /// 8000, so zoomDelta drops by 9600 * 0.0008 = 7.68.
    /// </summary>
    private const float pinchThreshold = 8000.0f;
    private const float pinchSpeed = 0.0008f;

    public Transform topView;
    public Transform isoView;
    public Transform laneView;

    /// <summary>
    /// Searched in order by BoundsFor; the first entry whose mode matches is used.
    /// </summary>
    public BoundsForMode[] bounds;

    private bool animating = false;
    public CameraMode mode;

    public LayerMask dragLayerMask;

    public float zoomSensitivity = 5.0f;
    public float zoomSpeed = 5.0f;
    public float scrollSpeed = 0.5f;
    public float zoomMax = 100f;
    public float zoomMin = 15f;
    public float translationSpeed = 1.0f;

    /// <summary>
    /// Target height of the camera; LateUpdate copies it into position.y, so any other write to y
    /// is overwritten each frame.
    /// </summary>
    private float zoom;

    private Camera camera;
    private Vector3 touchStart;
    private bool dragging = false;
    private bool pinching = false;
    private float hitDistance;

    private int tableLayer;

    private float fingerDistance;

    private Vector3 lastMousePosition;

    /// <summary>
    /// Persists between frames and decays toward zero, so the camera glides briefly after input
    /// stops.
    /// </summary>
    private Vector3 positionDelta;
    private float zoomDelta;
    private float keyboardZoom;

    private Vector3[] TopCameraPositions = new Vector3[]
        {
            new Vector3(0.0f, 350.0f, -15.0f),
            new Vector3(-105.0f, 120.0f, 90.0f),
            new Vector3(-105.0f, 120.0f, 20.0f),
            new Vector3(-105.0f, 120.0f, -55.0f),
            new Vector3(152.5f, 120.0f, 90.0f),
            new Vector3(152.5f, 120.0f, 20.0f),
            new Vector3(152.5f, 120.0f, -55.0f)
        };

    /// <summary>
    /// Advanced by CycleView and wrapped back to 0 inside CameraPosition when out of range.
    /// </summary>
    public int cycleIndex = 0;

    void Start()
    {
        camera = GetComponent<Camera>();
        camera.transparencySortMode = TransparencySortMode.Orthographic;

        hitDistance = camera.farClipPlane;

        transform.position = topView.position;
        zoom = transform.localPosition.y;

        tableLayer = LayerMask.NameToLayer("Table");

        // Replaces the inspector value with the stored option at startup.
        zoomSensitivity = Options.zoomSensitivity;
    }

    void Update()
    {
        Vector3 mouseDelta = Input.mousePosition - lastMousePosition;
        lastMousePosition = Input.mousePosition;

        bool uiHit = false;
        if (EventSystem.current.IsPointerOverGameObject())
        {
            uiHit = true;
        }
        else
        {
            foreach (Touch touch in Input.touches)
            {
                if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                {
                    uiHit = true;
                    break;
                }
            }
        }

        // Pointer over UI blocks camera input, except while a drag is already running, so a drag
        // passing over UI is not cut off.
        if (uiHit && !dragging)
        {
            return;
        }

        if (animating)
        {
            return;
        }

        if(Options.staticCameraMode.Value)
        {
            return;
        }

        // At 60 fps the factor is about 0.083, so roughly 92% of the previous delta survives each
        // frame.
        positionDelta = Vector3.Lerp(positionDelta, Vector3.zero, Time.deltaTime * 5.0f);
        zoomDelta = 0;

        // Keys overwrite the axis instead of adding, giving a constant step; if A and D are both
        // held, D wins.
        if (Input.GetKey(KeyCode.A))
        {
            positionDelta.x = -translationStep;
        }
        if (Input.GetKey(KeyCode.D))
        {
            positionDelta.x = translationStep;
        }
        if (Input.GetKey(KeyCode.W))
        {
            positionDelta.z = translationStep;
        }
        if (Input.GetKey(KeyCode.S))
        {
            positionDelta.z = -translationStep;
        }

        if (Input.touches.Length == 2)
        {
            Vector3 pos = (Input.touches[0].position + Input.touches[1].position) / 2;
            float sqrDistance = (Input.touches[0].position - Input.touches[1].position).sqrMagnitude;

            float distanceDelta = sqrDistance - fingerDistance;
            // A mouse drag in progress is cancelled and its anchor moved to the finger midpoint,
            // so panning does not jump.
            if (dragging)
            {
                touchStart = pos;
            }
            dragging = false;

            // fingerDistance is 0 on the first frame of a two-finger gesture, when no previous
            // distance exists to compare.
            if (fingerDistance != 0 && Mathf.Abs(distanceDelta) > pinchThreshold)
            {
                pinching = true;
                zoomDelta -= distanceDelta * pinchSpeed;

                // Spreading the fingers also pulls the camera halfway toward the ray origin under
                // the midpoint, keeping its height, so it zooms toward the fingers.
                if (distanceDelta > 0)
                {
                    touchStart = pos;

                    Ray ray = camera.ScreenPointToRay(pos);
                    Vector3 hitPoint = ray.origin;
                    hitPoint.y = transform.position.y;
                    transform.position = Vector3.Lerp(transform.position, hitPoint, 0.5f);
                }
            }
            else
            {
                pinching = false;
            }
            fingerDistance = sqrDistance;

            if (!pinching)
            {
                if (touchStart != Vector3.zero)
                {
                    // Screen y maps to world z. Example: the midpoint moving from (200,300) to
                    // (210,280) gives (-10,20,0), then (-10,0,20), times 0.5 = (-5,0,10).
                    positionDelta = touchStart - pos;
                    positionDelta.z = positionDelta.y;
                    positionDelta.y = 0;

                    positionDelta *= scrollSpeed;
                }
            }

            touchStart = pos;
        }
        else if (!dragging)
        {
            // Without two touches or a drag, both anchors are reset so the next gesture starts
            // fresh.
            fingerDistance = 0.0f;
            touchStart = Vector3.zero;
        }

        if (dragging && Input.GetMouseButton(0))
        {
            Ray oldRay = camera.ScreenPointToRay(Input.mousePosition - mouseDelta);

            // Intersects the ray with the plane y = 0: origin y 100 and direction y -0.5 give t =
            // 200. The previous and current mouse rays give the world movement of the point under
            // the cursor.
            float oldT = -oldRay.origin.y / oldRay.direction.y;
            Vector3 oldPoint = oldRay.GetPoint(oldT);

            Ray ray = camera.ScreenPointToRay(Input.mousePosition);

            float t = -ray.origin.y / ray.direction.y;
            Vector3 end = ray.GetPoint(t);

            Vector3 delta = end - oldPoint;
            delta.y = 0;

            // Subtracting moves the camera opposite to the cursor, so the table point stays under
            // it; the result is averaged with the previous delta.
            positionDelta = (positionDelta - delta) * 0.5f;

            touchStart = Input.mousePosition;
        }

        if (Input.GetMouseButtonDown(0) && Input.touches.Length != 2)
        {
            touchStart = Input.mousePosition;

            Ray ray = camera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            // A drag starts only when the click hits a collider in dragLayerMask whose object is
            // on the Table layer.
            if (Physics.Raycast(ray, out hit, hitDistance, dragLayerMask))
            {
                if (hit.collider.gameObject.layer == tableLayer)
                {
                    dragging = true;
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            dragging = false;
        }

        if (positionDelta.sqrMagnitude > 0.0001f)
        {
            NotificationCenter.Announce(Notification.CAMERA_MOVED, null);
        }

        zoomDelta -= Input.GetAxis("Mouse ScrollWheel") * zoomSensitivity;

        bool zoomingIn = Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.E);
        bool zoomingOut = Input.GetKey(KeyCode.Minus) || Input.GetKey (KeyCode.KeypadMinus) || Input.GetKey(KeyCode.Q);
        if (!zoomingIn && !zoomingOut)
        {
            // keyboardZoom ramps toward -1 or 1 at 4 per second and back to 0 at 3 per second; it
            // is then multiplied by 15 each frame.
            keyboardZoom = Mathf.MoveTowards(keyboardZoom, 0, 3.0f * Time.deltaTime);
        }
        if (zoomingIn)
        {
            keyboardZoom = Mathf.MoveTowards(keyboardZoom, -1, 4.0f * Time.deltaTime);
        }
        if (zoomingOut)
        {
            keyboardZoom = Mathf.MoveTowards(keyboardZoom, 1, 4.0f * Time.deltaTime);
        }
        zoomDelta += keyboardZoom * 15.0f;

        if (zoomDelta != 0)
        {
            NotificationCenter.Announce(Notification.CAMERA_ZOOMED, null);
        }

        zoom += zoomDelta;

        if (zoom < zoomMin)
        {
            zoom = zoomMin;
            // Resetting the ramp at a limit stops it from building up while the zoom is pinned.
            keyboardZoom = 0;
        }
        else if (zoom > zoomMax)
        {
            zoom = zoomMax;
            keyboardZoom = 0;
        }

        // Movement grows with height: at zoomMin the factor is 0.75; at zoom 100 with min 15 and
        // max 100 it is (85/100 + 1) * 0.75 = 1.3875.
        transform.position += positionDelta * (((zoom - zoomMin) / zoomMax) + 1.0f) * 0.75f;
    }

    void LateUpdate()
    {
        if(animating)
        {
            return;
        }

        if(Options.staticCameraMode.Value)
        {
            return;
        }

        Vector3 pos = transform.position;
        pos.y = zoom;

        CameraBounds bounds = BoundsFor(mode);

        if (Mathf.Abs(pos.x) > bounds.x)
        {
            pos.x = bounds.x * Mathf.Sign(pos.x);
        }

        float factor = 1.0f;
        if(mode == CameraMode.ISO)
        {
            // In ISO mode the z limits widen as the camera lowers: at zoom 50 with zoomMax 100
            // they double.
            factor = zoomMax / zoom;
        }

        if (pos.z > bounds.maxZ * factor)
        {
            pos.z = bounds.maxZ * factor;
        }
        if (pos.z < bounds.minZ * factor)
        {
            pos.z = bounds.minZ * factor;
        }

        transform.position = pos;
    }

    public void SwitchMode(CameraMode newMode)
    {
        mode = newMode;
        Translate();
    }

    void Translate()
    {
        // Starting by name lets StopCoroutine by name cancel an animation already running before
        // the new one begins.
        StopCoroutine("DoTranslate");
        StartCoroutine("DoTranslate");
    }

    IEnumerator DoTranslate()
    {
        // animating is set only after this delay, so input is still processed for those 0.1
        // seconds.
        yield return new WaitForSeconds(0.1f);

        animating = true;

        float totalTime = 0.0f;

        Vector3 originalPosition = transform.position;
        Quaternion originalRotation = transform.rotation;

        Vector3 targetPos = Vector3.zero;
        Quaternion targetRot = Quaternion.Euler(90, 0, 0);
        switch (mode)
        {
            default:
            case CameraMode.TOP:
                targetPos = topView.position;
                targetRot = topView.rotation;

                if (Options.staticCameraMode.Value)
                {
                    targetPos = CameraPosition;
                }
                break;
            case CameraMode.ISO:
                targetPos = isoView.position;
                targetRot = isoView.rotation;
                break;
            case CameraMode.LANE:
                targetPos = laneView.position;
                targetRot = laneView.rotation;

                if (Options.staticCameraMode.Value)
                {
                    targetPos = CameraPosition;
                }
                break;
        }

        // Setting zoom to the target height keeps LateUpdate from pulling the camera off it after
        // the animation.
        zoom = targetPos.y;

        float length = Options.staticCameraMode.Value ? 0.75f : animationTime;

        while (totalTime < length)
        {
            totalTime += Time.deltaTime;

            float t = totalTime / length;

            t = Mathfx.Sinerp(0, 1, t);

            transform.position = Vector3.Lerp(originalPosition, targetPos, t);
            transform.rotation = Quaternion.Lerp(originalRotation, targetRot, t);

            yield return null;
        }

        // Snaps exactly to the target, since the loop ends on whichever frame passes the length.
        transform.position = targetPos;
        transform.rotation = targetRot;

        animating = false;
    }

    private CameraBounds BoundsFor(CameraMode mode)
    {
        foreach (BoundsForMode b in bounds)
        {
            if (b.mode == mode)
            {
                return b.bounds;
            }
        }

        return null;
    }

    private float translationStep
    {
        // Proportional to height, so a higher camera pans faster: zoom 60, speed 1 and deltaTime
        // 0.02 give 0.2.
        get { return (zoom * translationSpeed * Time.deltaTime) / 6; }
    }

    public Camera Camera
    {
        get
        {
            // Fetches lazily so callers reaching this before Start still get the component.
            if (!camera)
            {
                camera = GetComponent<Camera>();
            }

            return camera;
        }
    }

    private Vector3 CameraPosition
    {
        get
        {
            if (mode == CameraMode.TOP)
            {
                if (cycleIndex >= TopCameraPositions.Length)
                {
                    cycleIndex = 0;
                }

                return TopCameraPositions[cycleIndex];
            }
            else
            {
                // Index 0 views the whole combat area; index k views combatHolders[k - 1].
                if (cycleIndex > Game.instance.divisions.Count)
                {
                    cycleIndex = 0;
                }

                int lastIndex = Game.instance.divisions.Count - 1;

                Vector3 leftCenter = GameController.instance.combatHolders[0].position;
                Vector3 rightCenter = GameController.instance.combatHolders[lastIndex].position;

                float combatAreaWidth = (leftCenter - rightCenter).z;

                if (cycleIndex == 0)
                {
                    // Height is the larger of 450 and width + 225: a z difference of 300 gives
                    // 525; z sits midway between the end holders, shifted by -30.
                    Vector3 combatAreaCenterPos = new Vector3(0, Mathf.Max(450.0f, combatAreaWidth + 225.0f), ((leftCenter.z + rightCenter.z) * 0.5f) - 30.0f);
                    return combatAreaCenterPos;
                }
                else
                {
                    Vector3 lanePos = GameController.instance.combatHolders[cycleIndex - 1].position;
                    // Single-lane view at a fixed height of 315, shifted 45 units toward negative
                    // x.
                    lanePos.y = 315.0f;
                    lanePos.x -= 45.0f;

                    return lanePos;
                }
            }
        }
    }

    public void CycleView()
    {
        // Cycling applies only in static camera mode; otherwise the call does nothing.
        if (!Options.staticCameraMode.Value)
        {
            return;
        }

        cycleIndex++;

        Translate();
    }
}
