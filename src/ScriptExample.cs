using UnityEngine;

/// <summary>
/// Unity calls Start once before the first frame and Update every frame.
/// </summary>
public class ScriptExample : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
