/*
 * Slides Fill left by the unfilled share: 30 of 100 on a bar 200 wide gives x = 60 − 200 = −140.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {

    public Image Fill;
    public Image Background;

    public void RefreshUI(float value, float maxValue)
    {
        float xValue = 0;
        xValue = ((value/maxValue) * Background.rectTransform.rect.width) - (Background.rectTransform.rect.width);

        Fill.rectTransform.localPosition = new Vector2(xValue, 0);
    }
}
