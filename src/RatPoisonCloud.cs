/*
 * Cloud that, on touching an airborne character, makes the character's fall-on-back air move its
 * only special move, unless it is already doing that move, and clears its tmpGrabvictim. The base
 * class then resolves the impact as usual.
 */
using UnityEngine;

public class RatPoisonCloud : ProjectileController
{


    public override bool ProjectileImpact(object impactWith, MoveCollisionInfo collisionInfo, bool destroyedByCharacterHit = false)
    {
        BrawlerCharacterController victim = impactWith as BrawlerCharacterController;

        if (victim && !victim.Character.Movement.State.IsCollidingBelow)
        {
            if (!victim.Character.CurrentMove.Move || victim.Character.CurrentMove.Move != victim.Character.CharacterInfo.moveSet.fallOnBackAirMove)
            {
                victim.Character.specialMoves = new MoveInfo[] { victim.Character.CharacterInfo.moveSet.fallOnBackAirMove };

                victim.tmpGrabvictim = null;
            }
        }
        return base.ProjectileImpact(impactWith, collisionInfo, destroyedByCharacterHit);
    }
}
