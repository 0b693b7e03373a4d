/*
 * Maps a 0–1 percent into the texture fill range between progressBarUIMinFill and
 * progressBarUIMaxFill. For example, with min 0.25 and max 0.75, a value of 0.4 gives 0.45.
 */
using UnityEngine;

public class ProgressBarHorseshoe : MonoBehaviour
{
    public UITexture progressFill;

    public float FillPercent
    {
        set
        {
            progressFill.fillAmount = progressBarUIMinFill + (value * (progressBarUIMaxFill - progressBarUIMinFill) );
        }
    }

    public float progressBarUIMinFill;
    public float progressBarUIMaxFill = 1f;
}
