using WyrmTale;
using UnityEngine;

/// <summary>
/// Detects if this object/particle system is within the camera view
/// </summary>
public class KSprite : MonoBehaviour
{
    bool inCameraView = false;

    /// <summary>
    /// Assigns the caller's delegate through ref so it can poll visibility later.
    /// </summary>
    public void SetCallback(ref KBaseBehavior.CameraViewDelegate cameraViewDelegate)
    {
        cameraViewDelegate = new KBaseBehavior.CameraViewDelegate(IsInCameraView);
    }

    private bool IsInCameraView()
    {
        return inCameraView;
    }


    /// <summary>
    /// Unity sends these for renderers only, so a renderer must sit on this GameObject.
    /// </summary>
    void OnBecameVisible()
    {
        inCameraView = true;
    }

    void OnBecameInvisible()
    {
        inCameraView = false;
    }
}
