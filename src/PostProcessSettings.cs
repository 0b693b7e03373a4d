/*
 * Gives the behaviour its own copy of the profile asset in Awake, so runtime changes touch the
 * copy and not the asset; OnDestroy destroys that copy.
 */
using UnityEngine;

public class PostProcessSettings : MonoBehaviour
{
    public UnityEngine.PostProcessing.PostProcessingBehaviour postProcessBehaviour;
    public UnityEngine.PostProcessing.PostProcessingProfile postProcessProfile;

    private void Awake()
    {
        postProcessBehaviour.profile = Instantiate(postProcessProfile);
    }

    void OnDestroy ()
    {
        Destroy(postProcessBehaviour.profile);
        postProcessBehaviour.profile = null;   
    }
}
