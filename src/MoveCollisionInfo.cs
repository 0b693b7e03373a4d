/// <summary>
/// Holds a move's position, its hurt and hit box positions, and hit box state.
/// </summary>
public class MoveCollisionInfo
{
    public UnityEngine.Vector3 position;
    public UnityEngine.Vector3 hurtBoxPosition;
    public UnityEngine.Vector3 hitBoxPosition;
    public bool hitBoxHidden;
    public BodyPart hitBoxBodyPart;
}
