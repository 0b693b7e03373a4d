/*
 * Inspector context-menu command that reactivates this component's GameObject.
 */
using UnityEngine;

public class GameObjectAlwaysEnabledInScene : MonoBehaviour {

    [ContextMenu("Enable")]
    public void Enable()
    {
        gameObject.SetActive(true);
    }
}
