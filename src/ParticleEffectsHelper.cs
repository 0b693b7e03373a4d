/*
 * Spawns pooled particle effects for characters or fixed positions, and fires the effects attached
 * to moves and basic animations on the frame they are due. Both frame-driven methods walk an
 * effect list and compare each entry's casting frame with the current frame. Each due entry is
 * marked as cast so it fires once, and is then routed through the character overload of
 * PlayParticleEffect. That overload drops effects that don't affect gameplay while a replay is
 * being skipped or particles are disabled for debugging. The casted flags on basic-animation
 * effects persist between calls until SetCasted resets them.
 */
using UnityEngine;


public class ParticleEffectsHelper : Singleton<ParticleEffectsHelper>
{
	protected override void Awake()
	{
		base.Awake();
		
		// Disabling only stops Unity callbacks on this component, not calls to its public methods;
		// the character overload checks the same flag per effect, so effects marked as affecting
		// gameplay still spawn.
		if (GameplayController.DEBUG.disableParticles)
			enabled = false;
	}
	
	
	public FxActivator PlayParticleEffect(Vector3 position, ParticleInfo particleInfo, bool isMirrored, float angleOffset)
	{
		// Returns null when there is no prefab, or when a replay is being skipped and the effect
		// is purely visual.
		if (!particleInfo.prefab || (GameplayController.IsSkippingReplay && !particleInfo.affectsGameplay))
			return null;
		
		FxActivator fx = ObjectPool.GetObject<FxActivator>(particleInfo.prefab);
		
		// A zero or negative durationOverwrite keeps the prefab's own hideTime.
		if (particleInfo.durationOverwrite > 0f)
			fx.hideTime = particleInfo.durationOverwrite;
		
		Vector3 offSet = particleInfo.offSet;
		
		// Mirroring flips only the horizontal offset, e.g. an offset of (0.5, 1, 0) becomes (-0.5,
		// 1, 0).
		if (isMirrored)
			offSet.x *= -1f;
		
		fx.Spawn(position + offSet, isMirrored, angleOffset);

		return fx;
	}
	
	
	public FxActivator PlayParticleEffect(BrawlerCharacter character, ParticleInfo particleInfo)
	{
		if (!particleInfo.prefab || (GameplayController.IsSkippingReplay && !particleInfo.affectsGameplay) 
            || (GameplayController.DEBUG.disableParticles && !particleInfo.affectsGameplay))
			return null;
		
		FxActivator fx = ObjectPool.GetObject<FxActivator>(particleInfo.prefab);
		
		// Placement, attachment and timing are left to FxActivator.Spawn, which receives the whole
		// ParticleInfo.
		fx.Spawn(character, particleInfo);
		
		return fx;
	}
	
	
	public void PlayCurrentAnimationEffectsForFrame(CurrentMoveInfo currentMove, BrawlerCharacter character)
	{
		if (!currentMove.Move)
			return;
		
		int particleEffectsCount = currentMove.Move.particleEffects.Length;
		
		if (particleEffectsCount > 0)
		{
			MoveParticleEffect moveParticleEffect;
			FxActivator newFx;
			
			
			for (int i=0; i<particleEffectsCount; i++)
			{
				moveParticleEffect = currentMove.Move.particleEffects[i];
				
				// particleEffectsCasted is indexed in parallel with Move.particleEffects, and the
				// flag stops a second spawn if the same frame is processed again.
				if (!currentMove.particleEffectsCasted[i] && moveParticleEffect.castingFrame == currentMove.currentFrame)
				{
					currentMove.particleEffectsCasted[i] = true;
					
					newFx = PlayParticleEffect(character, moveParticleEffect.particleEffect);
					
					if (moveParticleEffect.autoKill)
						currentMove.AddAutoKillFx(newFx);
				}
			}
		}
	}
    
    public void PlayCurrentAnimationEffectsForFrame(BasicMoveInfo basicMove, BrawlerCharacter character, int currentFrame)
    {
        AnimationParticleEffect[] particleEffectsArray =  basicMove.particleEffects;
        
        // A non-blend-tree move with per-clip effects uses its second effect list while the
        // character is actually playing clip2.
        if (!basicMove.IsBlendTree && basicMove.UsesIndividualClipEffects && basicMove.clip2 && character.MecanimHelper.CurrentAnimationData.clip == basicMove.clip2)
            particleEffectsArray = basicMove.particleEffects2;
        
        int particleEffectsCount = particleEffectsArray.Length;
        
        if (particleEffectsCount > 0)
        {
            AnimationParticleEffect abf;
            FxActivator newFx;
            
            for(int i = 0; i < particleEffectsCount; ++i)
            {
                abf = particleEffectsArray[i];
                
                int castingFrame = abf.castingFrame;
                
                // For locomotion the authored frame is rescaled by the ratio of the current clip
                // length to clip2's length, e.g. frame 10 with a 1.5 s current clip and a 1.0 s
                // clip2 becomes frame 15.
                if (basicMove == character.MovesHelper.BasicMoves.bm_locomotion)
                {
                    castingFrame = Mathf.RoundToInt(castingFrame * character.MecanimHelper.GetCurrentClipLength() / basicMove.clip2.length);
                }
                
                // Here the casted flag lives on the effect entry itself, so it stays set until
                // SetCasted clears it.
                if (!abf.casted && castingFrame == currentFrame)
                {
                    // Landing effects without their own prefab borrow the prefab and any positive
                    // duration override from the physics options; the value is written into the
                    // entry, so later casts find it already set.
                    if (abf.particleEffect.prefab == null)
                    {
                        if (basicMove == character.MovesHelper.BasicMoves.bm_landingHeavy)
                        {
                            abf.particleEffect.prefab = GameplayController.GAMEPLAY_CONFIG.physicsOptions.landHeavyParticles.prefab;
                            
                            if (GameplayController.GAMEPLAY_CONFIG.physicsOptions.landHeavyParticles.durationOverwrite > 0f)
                                abf.particleEffect.durationOverwrite = GameplayController.GAMEPLAY_CONFIG.physicsOptions.landHeavyParticles.durationOverwrite;
                        }
                        else if (basicMove == character.MovesHelper.BasicMoves.bm_landingSoft)
                        {
                            abf.particleEffect.prefab = GameplayController.GAMEPLAY_CONFIG.physicsOptions.landSoftParticles.prefab;
                            
                            if (GameplayController.GAMEPLAY_CONFIG.physicsOptions.landSoftParticles.durationOverwrite > 0f)
                                abf.particleEffect.durationOverwrite = GameplayController.GAMEPLAY_CONFIG.physicsOptions.landSoftParticles.durationOverwrite;
                        }
                    }
                    
                    newFx = PlayParticleEffect(character, abf.particleEffect);
                    
                    abf.casted = true;
                }
            }
        }
    }
	
	public static void SetCasted(AnimationParticleEffect[] particleEffects, bool casted)
	{
		for (int i=particleEffects.Length-1; i>=0; i--)
			particleEffects[i].casted = casted;
	}
	
	
	public static void SetEmissionBurstsMinMax(ParticleSystem fx, short min, short max)
	{
		// EmissionModule is a handle onto the particle system, so SetBursts through this local
		// applies to the system itself.
		ParticleSystem.EmissionModule emission = fx.emission;
	
		// With no bursts defined the system is left untouched.
		if(emission.burstCount > 0)
		{
			// Burst is a struct, so the edited copies in this array only take effect once
			// SetBursts writes them back.
			var bursts = new ParticleSystem.Burst[emission.burstCount];

			emission.GetBursts(bursts);

			for(int j = 0, len = bursts.Length; j < len; j++)
			{
				bursts[j].minCount = min;
				bursts[j].maxCount = max;
			}

			emission.SetBursts(bursts);
		}
	}
}
