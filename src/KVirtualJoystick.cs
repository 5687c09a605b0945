/*
 * An on-screen joystick that turns a drag into an axis vector clamped to unit length. Its first
 * child must hold the background Image, and that child's first child the handle Image. With
 * AnyTouchActivatesControl set before Awake, Update reads mouse drags anywhere on screen;
 * otherwise the handle gets a KVirtualJoystickHandle whose pointer events drive HandleDrag. Both
 * routes end in HandleDragPosition, which stores inputVector and moves the handle, or in HandleUp,
 * which resets them; the getters read the stored x and z.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class KVirtualJoystick : MonoBehaviour {
    Image backgroundJoystick;
    Image joystickHandle;
    /// <summary>
    /// Handle scale while dragging; HandleUp sets it back to 1.
    /// </summary>
    [SerializeField]float sizeHandleDrag = 1.1f;
    /// <summary>
    /// Pixels-to-axis factor in the screen-wide mode: at 0.1, a 10 pixel drag gives 1.
    /// </summary>
    [SerializeField]float powerDragScreen = 0.1f;
    /// <summary>
    /// Axis values are kept in x and z, and y stays 0 on both drag paths.
    /// </summary>
    Vector3 inputVector;
    public bool VisibleWhenNotActive = true;
    bool dragging;
    Vector3 downMousePosition;
    Vector3 deltaPosition;

    public bool PositionAtTouchLocation;
    public bool AnyTouchActivatesControl;

    public string Name;

    void Awake()
    {
        backgroundJoystick = transform.GetChild (0).GetComponent<Image> ();
        joystickHandle = transform.GetChild (0).GetChild (0).GetComponent<Image> ();
        // Checked only in Awake, so changing the flag later neither adds nor removes the handle
        // listeners.
        if(!AnyTouchActivatesControl)
        {
            KVirtualJoystickHandle handleScript = joystickHandle.gameObject.AddComponent<KVirtualJoystickHandle>();
            handleScript.OnDragEvent += Handle_OnDragEvent;
            handleScript.OnPointerDownEvent += Handle_OnPointerDownEvent;
            handleScript.OnPointerUpEvent += Handle_OnPointerUpEvent;
        }
    }


    void Update()
    {
        // Only alpha changes; the background keeps its current RGB.
        if(!VisibleWhenNotActive)
        {
            if(dragging){
                backgroundJoystick.color = new Color(backgroundJoystick.color.r, backgroundJoystick.color.g, backgroundJoystick.color.b, 1f);
            }
            else{
                backgroundJoystick.color = new Color(backgroundJoystick.color.r, backgroundJoystick.color.g, backgroundJoystick.color.b, 0f);

            }
        }

        if(AnyTouchActivatesControl)
        {
            if (Input.GetMouseButtonDown(0))
            {
                downMousePosition = Input.mousePosition;
            }

            if (Input.GetMouseButton(0))
            {
                // Offset from the press point: a drag of 15 by 5 pixels at 0.1 gives (1.5, 0.5),
                // whose length of about 1.58 is then normalized to about (0.95, 0.32).
                deltaPosition = (Input.mousePosition - downMousePosition)*powerDragScreen;
                HandleDragPosition(new Vector3(deltaPosition.x, 0.0f, deltaPosition.y));
            }

            if (Input.GetMouseButtonUp(0))
            {
                HandleUp();
            }
        }

        // Moves the joystick to the press point, projected onto this RectTransform's plane through
        // the Canvas camera, with z set to 0; this object itself must carry a Canvas.
        if (Input.GetMouseButtonDown(0) && PositionAtTouchLocation)
        {
            Vector3 worldClickPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), Input.mousePosition, GetComponent<Canvas>().worldCamera, out worldClickPoint);

            transform.position = new Vector3(worldClickPoint.x, worldClickPoint.y,0);

            if (!AnyTouchActivatesControl)
            {
                // Sends synthetic drag events to the handle every frame until release, so the
                // press that placed the joystick also steers it without the pointer starting on
                // the handle.
                StartCoroutine(MoveDragWaiter());
            }
        }
    }

    IEnumerator MoveDragWaiter()
    {
        PointerEventData pe = new PointerEventData(EventSystem.current);
        // Loops until the frame the button is released; then a pointer-up goes to the handle,
        // which ends in HandleUp.
        while (!Input.GetMouseButtonUp(0))
        {
            pe.button = PointerEventData.InputButton.Left;
            pe.position = Input.mousePosition;
            pe.pressPosition = Input.mousePosition;
            ExecuteEvents.Execute(transform.GetChild(0).GetChild(0).gameObject, pe, ExecuteEvents.dragHandler);
            yield return null;
        }

        pe.position = Input.mousePosition;
        pe.pressPosition = Input.mousePosition;
        ExecuteEvents.Execute(transform.GetChild(0).GetChild(0).gameObject, pe, ExecuteEvents.pointerUpHandler);
    }


    #region Public Methods
    public void Release()
    {
        if(Application.isPlaying)
        {
            // Destroy applies only in play mode, so the editor path uses DestroyImmediate.
            GameObject.DestroyObject(transform.gameObject);
        }
        else
        {
            GameObject.DestroyImmediate(transform.gameObject);
        }
    }

    public void SetColor(Color color)
    {
        backgroundJoystick.color = color;
        joystickHandle.color = color;
    }
    #endregion

    #region Helper Methods
    private void HandleDragPosition(Vector3 inputVector)
    {
        dragging = true;
        // Inputs of length 1 or more become unit vectors; shorter ones pass through unchanged for
        // proportional control.
        this.inputVector = (inputVector.magnitude >= 1.0f) ? inputVector.normalized : inputVector;
        // The handle moves a third of the background size per unit of input: on a background 300
        // wide, x = 0.5 puts it 50 to the side.
        joystickHandle.rectTransform.anchoredPosition = 
            new Vector3(this.inputVector.x * (backgroundJoystick.rectTransform.sizeDelta.x / 3),
                        this.inputVector.z * (backgroundJoystick.rectTransform.sizeDelta.y / 3));

        joystickHandle.transform.localScale = Vector3.one * sizeHandleDrag;
    }

    private void HandleDrag(PointerEventData eventData)
    {
        Vector2 localPoint;
        // Skipped when the screen point cannot be projected onto the background's plane, and the
        // last input then stays.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(backgroundJoystick.rectTransform, 
            eventData.position, GetComponent<Canvas>().worldCamera, out localPoint))
        {
            // The point relative to the pivot is divided by the size: (75, -30) on 300 by 300
            // gives (0.25, 0, -0.1).
            localPoint.x /= backgroundJoystick.rectTransform.sizeDelta.x;
            localPoint.y /= backgroundJoystick.rectTransform.sizeDelta.y;

            inputVector = new Vector3(localPoint.x, 0, localPoint.y);

            HandleDragPosition(inputVector);
        }
    }

    private void HandleUp()
    {
        dragging = false;
        this.inputVector = Vector3.zero;
        joystickHandle.rectTransform.anchoredPosition = Vector3.zero;
        joystickHandle.transform.localScale = Vector3.one;
    }
    #endregion

    #region Private Methods
    private void Handle_OnPointerUpEvent(PointerEventData eventData)
    {
        HandleUp();
    }

    private void Handle_OnPointerDownEvent(PointerEventData eventData)
    {
        HandleDrag(eventData);
    }

    private void Handle_OnDragEvent(PointerEventData eventData)
    {
        HandleDrag(eventData);
    }
    #endregion

    #region Getters
    public float AxisX
    {
        get
        {
            return inputVector.x;
        }
    }

    public float AxisY
    {
        get
        {
            // The vertical axis comes from z, where both drag paths store it.
            return inputVector.z;
        }
    }

    /// <summary>
    /// Square of the length of the vector
    /// </summary>
    public float MagnitudeSqr
    {
        get
        {
            return AxisX * AxisX + AxisY * AxisY;
        }
    }

    /// <summary>
    /// Angle in radians
    /// </summary>
    public float AngleRadians
    {
        get
        {
            // At rest both axes are 0 and Atan2 gives 0; straight up gives π/2, or 90 degrees
            // below.
            return Mathf.Atan2(AxisY, AxisX);
        }
    }

    /// <summary>
    /// Angle in degrees
    /// </summary>
    public float AngleDegrees
    {
        get
        {
            return Mathf.Rad2Deg * Mathf.Atan2(AxisY, AxisX);
        }
    }

    public bool Dragging
    {
        get
        {
            return dragging;
        }
    }
    #endregion
}
