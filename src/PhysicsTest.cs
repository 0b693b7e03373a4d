/*
 * Test rig that pins a model's transform to a rigidbody and drives its Animator. LateUpdate flags
 * a ground hit whenever the model is below 0.1 on Y. Catapult sets world gravity, then launches
 * the rigidbody with an impulse at angle degrees.
 */
using UnityEngine;

public class PhysicsTest : MonoBehaviour
{
    public Rigidbody rigidBody;
    public Transform migletTransform;
    public Transform rigidBodyTransform;
    public Animator migletAnimator;
    float collisionForce;
    public float angle = 45.0f;
    public float groundHitForce = 2.1f;

    public float forceStrength = 20;
    public float gravityForce = 10;

    public bool onGround = true;
    
    void LateUpdate()
    {
        migletTransform.position = rigidBodyTransform.position;

        if(migletTransform.position.y < 0.1f)
        {
            
            migletAnimator.SetFloat("GroundHitForce", groundHitForce);
            migletAnimator.SetBool("HitGround", true);
        }
        else
        {
            migletAnimator.SetBool("HitGround", false);
        }
    }
    void Catapult()
    {
        Physics.gravity = gravityForce * Vector3.down;

        if (angle < 0.0f)
        {
            angle = 0.0f;
        }

        // Angles of 360 or more wrap around, so 405 becomes 45; negative angles were already
        // clamped to 0 above rather than wrapped.
        if (angle >= 360.0f)
        {
            angle = angle % 360.0f;
        }

        Vector2 AngledVector = new Vector2(1, 0).Rotated(angle * Mathf.Deg2Rad);

        // Converting to Vector3 gives z = 0, so the launch force stays in the XY plane.
        Vector3 normalizedAngleVector = AngledVector.normalized;

        Vector3 force = normalizedAngleVector * forceStrength;

        migletAnimator.SetBool("HitGround", false);
        rigidBody.AddForce(force, ForceMode.Impulse);

        migletAnimator.SetBool("OnGround", onGround);
        migletAnimator.SetTrigger("Hit");
        migletAnimator.SetFloat("HitAngle", angle);
    }
}
