/*
 * Each time the component is enabled, or when Explode is chosen from its inspector context menu,
 * puts the rigidbody back on a reference pose, clears its velocity and applies a randomized throw
 * impulse plus a fixed torque impulse.
 */
using UnityEngine;

public class AddPhysicsTorque : MonoBehaviour
{
    public Rigidbody colliderToSpin;
    public Transform originalTransform;
    public Vector3 throwDirection = Vector3.left;
    public Vector3 throwRandom = Vector3.left;
    public Vector3 torqueDirection = Vector3.left;

    [ContextMenu("Explode")]
    public void OnEnable()
    {
        colliderToSpin.transform.position = originalTransform.position;
        colliderToSpin.transform.rotation = originalTransform.rotation;
        colliderToSpin.velocity = Vector3.zero;
        
        // x and z vary by ±throwRandom and y only upward: throwDirection (0,5,0) with throwRandom
        // (2,3,1) gives x in [-2,2], y in [5,8], z in [-1,1].
        Vector3 throwDirection = new Vector3(this.throwDirection.x + Random.Range(-throwRandom.x, throwRandom.x), this.throwDirection.y + Random.Range(0, throwRandom.y), this.throwDirection.z + Random.Range(-throwRandom.z, throwRandom.z));
        colliderToSpin.AddForce( throwDirection, ForceMode.Impulse);
        
        colliderToSpin.AddTorque( torqueDirection, ForceMode.Impulse);
    }
}
