/*
 * Player controller that returns early if _initialized is already true; otherwise it adds a
 * PlayerInput component and stores it in _input before base initialization runs.
 */
using UnityEngine;

public class PlayerController : BrawlerCharacterController
{

  public override void Initialize(Player p)
  {
    if (_initialized == true)
    {
      return;
    }

    PlayerInput propInput = (PlayerInput)gameObject.AddComponent<PlayerInput>();
    _input = propInput;
    base.Initialize(p);
  }
}
