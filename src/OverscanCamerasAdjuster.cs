/*
 * Scales the UI camera transforms and sets the field of view of the perspective cameras from a
 * single overscan value, applied when AdjustCameras runs, for example from the inspector's context
 * menu.
 */
using UnityEngine;

public class OverscanCamerasAdjuster : MonoBehaviour
{
    public Transform[] UICamerasToAdjust;
    public Camera[] PerspectiveCamerasToAdjust;

    public float perspectiveFOVMax = 30;
    public float perspectiveFOVMin = 33;

    public float uiCameraScaleMax = 1;
    public float uiCameraScaleMin = 0.9f;
    private const float overscanMax = 1f;
    private const float overscanMin = 0.9f;

    [Range(0.9f, 1)]
    public float currentOverscan = 0.9f;

    [ContextMenu("Adjust Overscan")]
    public void AdjustCameras()
    {
        // Maps currentOverscan onto 0 to 1: with the defaults, 0.95 gives (0.95 - 0.9) / (1 - 0.9)
        // = 0.5, so UI scale becomes 0.95 and field of view 31.5.
        float normalizedOverscan = (currentOverscan - overscanMin) / (uiCameraScaleMax - overscanMin);

        for (int i = 0; i < UICamerasToAdjust.Length; i++)
        {
            UICamerasToAdjust[i].localScale = Vector3.one * Mathf.Lerp(uiCameraScaleMin, uiCameraScaleMax, normalizedOverscan);
        }

        for (int i = 0; i < PerspectiveCamerasToAdjust.Length; i++)
        {
            PerspectiveCamerasToAdjust[i].fieldOfView = Mathf.Lerp(perspectiveFOVMin, perspectiveFOVMax, normalizedOverscan);
        }
    }

    private void Awake()
    {
    }

    private void OnDestroy()
    {
    }

    private void ConsoleInterface_OnApplicationResume()
    {
    }
}
