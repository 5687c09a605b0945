/*
 * Assigns Camera.main as this object's Canvas camera on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoWorldCanvasSetter : MonoBehaviour
{
    void Awake() {
        GetComponent<Canvas>().worldCamera = Camera.main;
    }
}
