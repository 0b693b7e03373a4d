/*
 * Shatters the ice fist built by the Warlus_IceFist component on the same object, on hit, at move
 * start or at move end as each move's parameters choose, and otherwise starts its shrinking.
 * AfterMoveUpdate starts shrinking once the move passes the first hit's active start. ExplodeIce
 * hides the ice and spawns pooled shards and a sound scaled by how grown the ice was.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;

/// <summary>
/// Unity adds Warlus_IceFist alongside this component, so the GetComponent lookup in Initialize
/// finds it.
/// </summary>
[RequireComponent(typeof(Warlus_IceFist))]
public class Warlus_IceFist_Explode : CustomMoveLogic
{
    public IceFistExplosionFxActivator iceExplosionEffect;
    public SoundEffect iceExplosionSound;
    [Range(0f, 0.7f)]
    public float explodeThreshold;
    
    private Warlus_IceFist _iceFistComponent;

    private bool _explodeOnHit;
    private bool _explodeOnMoveStart;
    private bool _explodeOnMoveEnd;
    public bool debugBreak;

    public override void Initialize(BrawlerCharacter bcc)
    {
        base.Initialize(bcc);
        _iceFistComponent = GetComponent<Warlus_IceFist>();
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        _explodeOnHit = currentMove.Move.GetCustomParameterAsBool(0);
        _explodeOnMoveStart = currentMove.Move.GetCustomParameterAsBool(1);
        _explodeOnMoveEnd = currentMove.Move.GetCustomParameterAsBool(2);

        _iceFistComponent._mustDecreaseIce = false;

        if (_explodeOnMoveStart)
        {
            ExplodeIce(!_character.IsFacingRight, true);
        }
    }

    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);
        // The flag check makes the switch happen once; frames up to and including
        // activeFramesBegin keep the ice from shrinking.
        if (!_iceFistComponent._mustDecreaseIce && currentMove.Move.hits != null 
            && currentMove.Move.hits.Length > 0 
            && currentMove.currentFrame > currentMove.Move.hits[0].activeFramesBegin)
        {
            _iceFistComponent._mustDecreaseIce = true;
        }
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        base.OnMoveEnd(oldMove, nextMove);

        if (_explodeOnMoveEnd)
        {
            ExplodeIce(!_character.IsFacingRight, true);
        }
        else
        {
            _iceFistComponent._mustDecreaseIce = true;
        }
    }

    public override void OnMoveHitConfirm(CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo)
    {
        base.OnMoveHitConfirm(currentMove, hit, opponent, collisionInfo);
        if(_explodeOnHit)
        {
            // Explosions on hit keep the directional shards, unlike the start and end explosions.
            ExplodeIce(!_character.IsFacingRight);
        }
    }

    public void ExplodeIce(bool isMirrored, bool hideDirectionalParticles = false)
    {
        if (!_iceFistComponent || !_iceFistComponent.iceFistRenderer)
            return;

        var thresholdPercent = _iceFistComponent.icePercent;
        // Ice below the threshold is not exploded and stays as it is here.
        if (thresholdPercent >= explodeThreshold)
        {
            _iceFistComponent.icePercent = 0;
            _iceFistComponent.iceFistRenderer.gameObject.SetActive(false);

            if (iceExplosionEffect)
            {
                var shards = ObjectPool.GetObject<IceFistExplosionFxActivator>(iceExplosionEffect);
                shards.iceMeshRenderer = _iceFistComponent.iceFistRenderer;
                // Rescales the percent over the range above the threshold: a threshold of 0.4 and
                // ice at 0.7 give the shards a percent of 0.5.
                shards.percent = Mathf.InverseLerp(explodeThreshold, 1f, thresholdPercent);
                shards.SetShardsDirectedActive(true);
                shards.UpdateParticles();
                shards.Spawn(_character.HitBoxesScript.GetBodyPartPosition(BodyPart.rightHand), isMirrored, 0f);
                if (hideDirectionalParticles)
                {
                    // Directed shards are on while the particles are set up and spawned, then
                    // turned off when asked.
                    shards.SetShardsDirectedActive(false);
                }
            }

            if (iceExplosionSound != null)
            {
                var vol = iceExplosionSound.volume;
                // Volume is scaled for this one play and put back, so repeated explosions do not
                // compound the reduction.
                iceExplosionSound.volume *= thresholdPercent;
                Singleton<AudioManager>.Instance.PlayCharacterSound(_iceFistComponent.iceFistRenderer.transform, iceExplosionSound, (AudioMixerGroup)null);
                iceExplosionSound.volume = vol;
            }
        }
    }
}
