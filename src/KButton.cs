/*
 * A clickable UI element that tints its three images together and raises a pressed flag for a
 * single frame after each click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class KButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Image pressedSprite = null;
    [SerializeField]
    private Image upSprite = null;
    public Image baseSprite = null;

    int refCount = 0;
    public bool pressed { get; private set; }

    public void Retain()
    {
        refCount++;
    }

    public void Release()
    {
        refCount--;
        if (refCount <= 0)
        {
            //Do Nothing
        }
    }

    /// <summary>
    /// Each image is tinted when present; a missing one is only logged, so the others still change.
    /// </summary>
    public void UpdateColor(Color c)
    {
        if(null != pressedSprite)
        {
            pressedSprite.color = c;
        }
        else
        {
            Debug.Log("PressedSprite is null");
        }

        if(null != baseSprite)
        {
            baseSprite.color = c;
        }
        else
        {
            Debug.Log("baseSprite is null");
        }

        if (null != upSprite)
        {
            upSprite.color = c;
        }
        else
        {
            Debug.Log("upSprite is null");
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        StartCoroutine(Click());
    }

    /// <summary>
    /// pressed stays true until the coroutine resumes on the next frame, which gives code polling
    /// it a short window to see the click.
    /// </summary>
    IEnumerator Click()
    {
        pressed = true;
        yield return null;
        pressed = false;
    }
}
