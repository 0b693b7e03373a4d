/// <summary>
/// A hit landed on a character during a frame, applied by the gameplay controller once every
/// character has moved.
/// </summary>
public class RegisteredHit
{
	public Hit hit;
	public MoveCollisionInfo collisionInfo;
	public BrawlerCharacter opponent;
}
