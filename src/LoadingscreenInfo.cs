/*
 * Holds label and texture references for a loading screen's info panel.
 */
using UnityEngine;

public class LoadingscreenInfo : MonoBehaviour
{
    public UILabel title;
    public UILabel description_1;
    public UILabel description_2;
    public UILabel footer;

    public UITexture gameModeTexture;
}
