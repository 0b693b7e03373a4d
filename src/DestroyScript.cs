using UnityEngine;

public class DestroyScript : MonoBehaviour
{
    public float destroyTime = 0.5f;

    void Start()
    {
        // This removes the whole GameObject destroyTime seconds after Start, not just this
        // component.
        Destroy(this.gameObject, destroyTime);
    }
}
