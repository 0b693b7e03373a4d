/*
 * Animation event handler that pauses the editor and logs the current time.
 */
using UnityEngine;

public class debug_event : MonoBehaviour
{
    void DebugEvent(AnimationEvent ae)
    {
        Debug.Break();
        Debug.Log("event + " + Time.time);
    }
}
