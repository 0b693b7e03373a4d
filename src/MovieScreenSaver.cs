/*
 * Shows or hides this object and records the result in Active, which only PlayMovie and StopMovie
 * can change.
 */
using UnityEngine;

public class MovieScreenSaver : MonoBehaviour
{
    public bool Active { get; private set; }

    public UITexture movieTexture;
    public AudioSource movieAudioSource;

    public void PlayMovie()
    {
        gameObject.SetActive(true);
        Active = true;
    }

    public void StopMovie()
    {
        gameObject.SetActive(false);
        Active = false;
    }
}
