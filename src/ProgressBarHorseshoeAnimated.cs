/*
 * Shows a counter and animates a ProgressBarHorseshoe from an initial to a final percent after a
 * short delay. An optional indicator texture and total label show the target and the total.
 */
using System.Collections;
using UnityEngine;

public class ProgressBarHorseshoeAnimated : MonoBehaviour
{
    public ProgressBarHorseshoe progressbar;
    public UITexture progressFillIndicator;
    public UILabel labelNumberUnlocked, labelNumberTotal;

    /// <summary>
    /// Waits initialDelay and then interpolates over totalTime, both in scaled time. The last lerp
    /// step is below 1 because the loop exits before time reaches totalTime, so the final value is
    /// set explicitly afterwards.
    /// </summary>
    IEnumerator GrowProgressBarCR(ProgressBarHorseshoe progressBar, float initialValue, float finalValue, float initialDelay, float totalTime = 0.5f)
    {
        yield return new WaitForSeconds(initialDelay);
        float time = 0;
        while (time < totalTime)
        {
            progressBar.FillPercent = Mathf.Lerp(initialValue, finalValue, time / totalTime);
            time += Time.deltaTime;
            yield return null;
        }
        progressBar.FillPercent = finalValue;
    }

    public void Show(int displayCurrent, float percentFilledInitial, float percentFilledFinal, float delayToStartFillAnimation = 0.2f, int displayTotal = -1)
    {
        // The bar starts at the initial value, while the indicator jumps straight to the final
        // value to show the target.
        progressbar.FillPercent = percentFilledInitial;
        if (progressFillIndicator != null)
        {
            progressFillIndicator.fillAmount = percentFilledFinal;
        }
        labelNumberUnlocked.text = displayCurrent.ToString();
        // -1 means no total, and in that case the total label keeps whatever it had.
        if (displayTotal != -1 && labelNumberTotal != null)
        {
            labelNumberTotal.text = "/" + displayTotal.ToString();
        }
        // Coroutines cannot start on an inactive object, so an inactive bar jumps straight to the
        // final value.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(GrowProgressBarCR(progressbar, percentFilledInitial, percentFilledFinal, delayToStartFillAnimation));
        }
        else
        {
            progressbar.FillPercent = percentFilledFinal;
        }
    }

    /// <summary>
    /// Both overloads below fill from 0 to percentFilled.
    /// </summary>
    public void Show(int displayCurrent, float percentFilled, float delayToStartFillAnimation = 0.2f, int displayTotal = -1)
    {
        Show(displayCurrent, 0f, percentFilled, delayToStartFillAnimation, displayTotal);
    }

    public void Show(int displayCurrent, float percentFilled, float delayToStartFillAnimation = 0.2f)
    {
        Show(displayCurrent, 0f, percentFilled, delayToStartFillAnimation);
    }
}
