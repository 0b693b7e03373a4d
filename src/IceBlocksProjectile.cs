/*
 * Ice blocks that rise out of the ground as a destructible projectile. Spawn rewinds a
 * hand-sampled rise animation, builds one circular hurtbox per sphere collider and listens for
 * health changes on an environment damage receiver. While the rise plays, DoUpdate advances it on
 * input frames and lifts any characters already hit to the top of the blocks. When the rise ends
 * the blocks join pathfinding and stop hitting. At zero health, or on any other deactivation, they
 * shatter into pooled break effects, leave pathfinding and reset the owner's recovery.
 */
using System.Collections.Generic;
using UnityEngine;

public class IceBlocksProjectile : ProjectileController
{
    public MeshRenderer[] iceBlockRenderers;
    public SphereCollider[] characterHitColliders;
    public float maxHeightDist = 10;
    public Animation anim;
    AnimationState aState;

    public EnvironmentDamageReceiver envDR;

    public SoundEffect breakSound;
    public FxActivatorIceBlockBreak breakFX;

    private List<HurtBoxInstance> hurtboxes;

    private Collider[] colliders;

    private bool initialAnimEnded;
    
    public Transform iceBlocksTop;

    private bool alive = true;
    
    public override void Spawn(Projectile projectile, BrawlerCharacter bc, CurrentMoveInfo currentMove, Vector3 position)
    {
        // The default clip's state is cached so that its time can be set and sampled by hand
        // instead of playing the clip.
        aState = anim[anim.clip.name];

        base.Spawn(projectile, bc, currentMove, position);

        envDR.Initialize(bc);

        // Rewinding and sampling puts the blocks back in their starting pose each time the
        // projectile is reused.
        aState.time = 0;
        anim.Sample();

        alive = true;
        initialAnimEnded = false;

        // hurtboxes[i] is built from characterHitColliders[i] in the same order, and TestCollision
        // relies on that pairing when it refreshes positions.
        hurtboxes = new List<HurtBoxInstance>(characterHitColliders.Length);
        for (int i = 0, c = characterHitColliders.Length; i < c; i++)
        {
            SphereCollider col = characterHitColliders[i];

            hurtboxes.Add(new HurtBoxInstance(new HurtBox
            {
                radius = col.radius,
                offSet = Vector2.zero,
                shape = HitBoxShape.circle  
            }, col.transform.position));
        }

        // This handler is removed again in DeactivateProjectile.
        envDR.OnHealthChanged += EnvDR_onHealthChanged;

        colliders = GetComponentsInChildren<Collider>();
    }

    public override void DeactivateProjectile(bool forceNow = false, bool captured = false)
    {
        // alive makes the shattering run once per spawn, whether it is triggered by zero health or
        // by an outside deactivate call.
        if (alive)
        {
            envDR.OnHealthChanged -= EnvDR_onHealthChanged;
            envDR.Reset();
            
            Singleton<AudioManager>.Instance.PlayCharacterSound(transform, breakSound);
            
            // spawn break fx
            for (int i = 0; i < iceBlockRenderers.Length; i++)
            {
                if (iceBlockRenderers[i] != null)
                {
                    // One pooled break effect is spawned per remaining renderer and shaped after
                    // that block.
                    FxActivatorIceBlockBreak fx = ObjectPool.GetObject(breakFX);
                    fx.SetupRenderer(iceBlockRenderers[i]);
                    fx.Spawn(CurrentPosition);
                }
            }

            base.DeactivateProjectile(forceNow, captured);
            alive = false;
            
            // The colliders gathered at spawn are removed from the navigation data here.
            ManagerBase<LevelSetup>.Instance.pathfinding.NavigationElementRemove(colliders);

            Owner.ResetRecovery();
        }
    }

    private void EnvDR_onHealthChanged(EnvironmentDamageReceiver arg1, float health)
    {
        // Any hit that drops health to zero or below shatters the blocks through the same path as
        // every other deactivation.
        if (health <= 0.0f)
        {
            DeactivateProjectile();
        }
    }

    public override ProjectileCollisionInfo TestCollision(BrawlerCharacter opponent)
    {
        if (!_hurtBoxesActive)
            return null;
        
        if (!ObjectRehitOk(opponent.Controller))
        {
            return null;
        }

		//hurtboxes (only fx is updated in controller) position update for collision
		// do not update array position during loop
		for (int i = 0, c = hurtboxes.Count; i < c; i++)
        {
            HurtBoxInstance hb = hurtboxes[i];
            // Writing the element back stores the new position whether HurtBoxInstance is a class
            // or a struct.
            hb.Position = characterHitColliders[i].transform.position;
            hurtboxes[i] = hb;
        }
        
        MoveCollisionInfo info = HitBoxesScript.TestCollision(opponent.HitBoxesScript.hitBoxes, hurtboxes, HitConfirmType.Hit);
        
        if (info != null)
        {
            // distancePercent is fixed at 1; only the position and the hidden-hitbox flag are
            // carried over from the hit result.
            return new ProjectileCollisionInfo
            {
                hitBoxHidden = info.hitBoxHidden,
                position = info.position,
                distancePercent = 1.0f
            };
        }

        return null;
    }

    public override void UpdateHurtboxPosition()
    {
        // Only the first base hurtbox follows the main effect.
        _hurtBoxes[0].Position = mainProjectileFX.transform.position;
    }

    public override void DoUpdate(bool isInputFrame)
    {
        base.DoUpdate(isInputFrame);
        // normalizedTime is the time divided by the clip length: a 0.5 s clip with an input step
        // of 1/60 s finishes after about 30 input frames.
        if (aState.normalizedTime <= 1 && !initialAnimEnded)
        {
            if (isInputFrame)
            {
                aState.time += GameplayController.InputDeltaTime;
                // Sample applies the new time at once, because the clip is driven here instead of
                // being played.
                anim.Sample();

                //move characters attached to ice block to top
                foreach (KeyValuePair<object, int> character in _objectsHit)
                {
                    // Hit objects that are not character controllers are skipped.
                    BrawlerCharacterController controller = character.Key as BrawlerCharacterController;
                    if (controller != null)
                    {
                        // Hit characters keep their x and z but are held at the blocks' top height
                        // while the blocks rise.
                        controller.Character.Movement.SetDesiredPosition(new Vector3(controller.Character.Movement.CurrentPosition.x, iceBlocksTop.position.y, controller.Character.Movement.CurrentPosition.z));
                    }
                }
            }
        }
        else
        {
            if (!initialAnimEnded)
            {
                // initialAnimEnded makes sure the colliders are added to navigation only on the
                // first frame after the rise.
                ManagerBase<LevelSetup>.Instance.pathfinding.NavigationElementAdd(colliders);
            }
            
            initialAnimEnded = true;
            // Clearing the list ends character hits from the rising blocks, and the refresh loop
            // in TestCollision then has nothing to update.
            hurtboxes.Clear();
        }
    }

    public override void AddPrefabsToObjectPool(List<ObjectPool.PrefabAndCount> cache)
    {
        base.AddPrefabsToObjectPool(cache);
        // Three break effects are pooled up front for the per-renderer spawns in
        // DeactivateProjectile.
        cache.Add(new ObjectPool.PrefabAndCount
        {
            prefab = breakFX.gameObject,
            count = 3
        });
    }
}
