/*
 * Gives the post-processing behaviour its own copy of the PC profile on Awake and destroys that
 * copy on OnDestroy.
 */
using UnityEngine;
using UnityEngine.PostProcessing;


public class PlatformBasedPostProcessing : MonoBehaviour
{
    public PostProcessingBehaviour postProcessBehaviour;
    public PostProcessingProfile postProcessingProfilePC;
    public PostProcessingProfile postProcessingProfileXbox;
    public PostProcessingProfile postProcessingProfileXboxX;
    public PostProcessingProfile postProcessingProfilePS4;
    public PostProcessingProfile postProcessingProfilePS4Pro;
    public PostProcessingProfile postProcessingProfileSwitch;

    void Awake ()
    {
        // Instantiate makes a copy, so run-time changes through the behaviour leave the profile
        // asset untouched.
        postProcessBehaviour.profile = GameObject.Instantiate(postProcessingProfilePC);
    }

    void OnDestroy ()
    {
        // The copy belongs to this component; clearing the field keeps the behaviour from holding
        // the destroyed profile.
        GameObject.Destroy(postProcessBehaviour.profile);
        postProcessBehaviour.profile = null;
    }
}
