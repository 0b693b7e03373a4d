using UnityEngine;

/// <summary>
/// Note that when speaking about displacement, you are probably interested in a given difference between two vectors over time.
/// This scripting interface expects a vector representing the displacement, not the velocity.
/// To convert velocity into displacement, simply multiply velocity * Time.fixedDeltaTime;
/// </summary>
public interface IMovingPlatformReceiverInterface
{
    /// <summary>
    /// Call this method to displace an object inside a moving platform
    /// </summary>
    void SetMovingPlatformDisplacement(Vector3 displacement);
}
