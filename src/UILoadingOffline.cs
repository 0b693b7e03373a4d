/*
 * Switches a placeholder between a loading image and an offline image with its label. Both Show
 * methods call Hide first so only one state is visible, and any unassigned reference is skipped.
 */
using UnityEngine;

public class UILoadingOffline : MonoBehaviour 
{

    [SerializeField]
    private GameObject textureLoading;
    [SerializeField]
    private GameObject textureOffline;
    [SerializeField]
    private GameObject labelOffline;

    public void Hide()
    {
        if (textureLoading)
            textureLoading.SetActive(false);
        if (textureOffline)
            textureOffline.SetActive(false);
        if (labelOffline)
            labelOffline.SetActive(false);
    }

    public void ShowLoading()
    {
        Hide();
        if (textureLoading)
            textureLoading.SetActive(true);
    }

    public void ShowOffline()
    {
        Hide();
        if (textureOffline)
            textureOffline.SetActive(true);
        if (labelOffline)
            labelOffline.SetActive(true);
    }
}
