using UnityEngine;

/// <summary>
/// The main camera as a scene object: it reports the camera's size and aspect, follows an object
/// or moves to it once, and goes back to its start position and size in InitialState and when
/// the run stops. The start is remembered the first time InitialState runs.
/// </summary>
public class KCameraBehavior : KBehavior
{
    // Share of the remaining distance covered per second when easing.
    private const float easeSpeed = 5f;

    private Camera cameraComponent;

    private bool startSaved;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private float startOrthoSize;

    private Transform followTarget;
    private bool followSmooth;
    private bool followOrientation;

    private bool moving;
    private Vector3 moveGoal;

    private Camera CameraComponent
    {
        get
        {
            if (cameraComponent == null)
            {
                cameraComponent = GetComponent<Camera>();
            }
            return cameraComponent;
        }
    }

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.ObjectBase;

        behaviorName = "Camera";
        behaviorClassName = "KCameraBehavior";
        version = new int[] { 2, 0, 0 };
    }

    public void InitialState()
    {
        if (!startSaved)
        {
            startPosition = transform.position;
            startRotation = transform.rotation;
            startOrthoSize = CameraComponent.orthographicSize;
            startSaved = true;
        }

        followTarget = null;
        moving = false;
        transform.position = startPosition;
        transform.rotation = startRotation;
        CameraComponent.orthographicSize = startOrthoSize;
    }

    public float ViewportSize()
    {
        return CameraComponent.orthographicSize;
    }

    public float Aspect()
    {
        return (float)CameraComponent.pixelWidth / CameraComponent.pixelHeight;
    }

    /// <summary>
    /// From now on the camera keeps to the target's x and y (its own z stays), easing toward it
    /// when smooth, and takes the target's z angle when followOrientation.
    /// </summary>
    public void SetFollowObject(GameObject target, bool smooth, bool followOrientation)
    {
        moving = false;
        followTarget = target.transform;
        followSmooth = smooth;
        this.followOrientation = followOrientation;
    }

    /// <summary>
    /// Moves once to where the target is now, at once or eased over the next frames. Any
    /// following stops.
    /// </summary>
    public void SetCameraPosition(Transform target, bool smooth)
    {
        followTarget = null;
        moveGoal = new Vector3(target.position.x, target.position.y, transform.position.z);
        moving = smooth;
        if (!smooth)
        {
            transform.position = moveGoal;
        }
    }

    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            InitialState();
        }
    }

    private void LateUpdate()
    {
        float ease = Mathf.Clamp01(easeSpeed * Time.deltaTime);

        if (followTarget != null)
        {
            Vector3 goal = new Vector3(followTarget.position.x, followTarget.position.y, transform.position.z);
            transform.position = followSmooth ? Vector3.Lerp(transform.position, goal, ease) : goal;

            if (followOrientation)
            {
                Quaternion goalRotation = Quaternion.Euler(0f, 0f, followTarget.eulerAngles.z);
                transform.rotation = followSmooth ? Quaternion.Lerp(transform.rotation, goalRotation, ease) : goalRotation;
            }
        }
        else if (moving)
        {
            transform.position = Vector3.Lerp(transform.position, moveGoal, ease);
            if ((transform.position - moveGoal).magnitude < 0.01f)
            {
                transform.position = moveGoal;
                moving = false;
            }
        }
    }
}
