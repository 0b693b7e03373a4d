/*
 * Stores a target Rigidbody and a force magnitude, 500 by default.
 */
using UnityEngine;

public class AddRigidbodyForceMouseDown : MonoBehaviour
{
    public Rigidbody rigidbodyLlama;
    public float force = 500f;
}
