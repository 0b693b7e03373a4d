/*
 * Base for scene objects that are initialized and then stepped with a delta time and an
 * input-frame flag.
 */
using UnityEngine;

public abstract class InputUpdateObject:MonoBehaviour
{
    public abstract void DoUpdate(float deltaTime,bool inputFrame);
    public abstract void Initialize();
}
