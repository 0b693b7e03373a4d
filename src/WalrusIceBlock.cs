/*
 * Places ice-block projectiles with a cooldown measured from when the previous block deactivated
 * and, for a walrus character, a pillar budget. CustomEntryCondition checks the timeout and pillar
 * availability. CastProjectile takes a pooled projectile, consumes a pillar, clamps the spawn
 * height and subscribes to deactivation. The deactivation handler stamps the time that the next
 * cooldown runs from.
 */
using System;
using UnityEngine;

public class WalrusIceBlock : CustomMoveLogic
{
    /// <summary>
    /// Gameplay time of the last block deactivation; it stays 0 until a block has deactivated.
    /// </summary>
    private float _lastDeactivateAt;
    private UnityEngine.Object iceBlockPrefab;
    private WalrusCharacter _walrus;
    private float _maxHeight;
    private int _maxPillarsAllowed;

    public static CustomMoveParameterDefinition[] GetEditorParameters()
    {
        return new CustomMoveParameterDefinition[] { new CustomMoveParameterDefinition { name = "Ice Block Max height", type = CustomMoveParameterType.Float },
            new CustomMoveParameterDefinition { name = "Ice Wall Timeout", type = CustomMoveParameterType.Float },
            new CustomMoveParameterDefinition { name = "Max Pillars Allowed", type = CustomMoveParameterType.Int, defaultIntValue = 2 } };
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        _walrus = _character as WalrusCharacter;

        _maxHeight = currentMove.Move.GetCustomParameterAsFloat(0);
        _maxPillarsAllowed = currentMove.Move.GetCustomParameterAsInt(2);
    }

    public override bool CustomEntryCondition(MoveInfo move)
    {
        // The comparison is strictly greater: with a 2 second timeout and a deactivation at 10,
        // entry fails at 11.5 and passes at 12.1.
        bool canPlaceIceWall = GameplayController.Instance.GameplayTime - _lastDeactivateAt > move.GetCustomParameterAsFloat(1);

        // _walrus is set only in OnMoveStart, so before this logic's first start, or for a
        // non-walrus character, the pillar check is skipped.
        if (canPlaceIceWall && _walrus)
        {
            canPlaceIceWall = canPlaceIceWall && _walrus.HasPillarsAvailable();
        }
        return canPlaceIceWall;
    }

    public override ProjectileController CastProjectile(Projectile projectile, CurrentMoveInfo currentMove)
    {
        if (projectile.projectilePrefab != null)
        {
            ProjectileController proj = ObjectPool.GetObject(projectile.projectilePrefab).GetComponent<ProjectileController>();
            if (proj != null)
            {
                if (_walrus)
                {
                    _walrus.ConsumePillar(_maxPillarsAllowed);
                }
                var spawnPosition = _character.HitBoxesScript.GetBodyPartPosition(projectile.bodyPart);
                // This only lowers the spawn point: a body part at y 5 with a max height of 3
                // spawns at 3, and one at y 2 stays at 2.
                spawnPosition.y = Mathf.Min(spawnPosition.y, _maxHeight);

                proj.Spawn(projectile, _character, currentMove, spawnPosition);
                _character.AddProjectileSingleton(projectile);
                proj.OnProjectileDeactivate += ProjectileInstance_OnProjectileDeactivate;
            }
            else Debug.LogError("Projectile Does not have Controller!");
            return proj;
        }
        return null;
    }

    private void ProjectileInstance_OnProjectileDeactivate(ProjectileController projectile)
    {
        _lastDeactivateAt = GameplayController.Instance.GameplayTime;
        // Unsubscribing here means each spawn's handler runs at most once for that projectile.
        projectile.OnProjectileDeactivate -= ProjectileInstance_OnProjectileDeactivate;
    }
}
