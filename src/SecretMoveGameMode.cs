/*
 * Plays a three-kill match in which each player has one secret ground move and one secret air
 * move, drawn at random per player index. A hit from either move that carries the super random
 * knockback flag gets knockback of length 200 and is recorded. While it is recorded, the hit gets
 * the bundle's heavy effect with a camera particle burst, a custom sound and 15 freeze frames, and
 * GetFreezeFrames clears the record. Secret moves are drawn on possession and redrawn for the
 * attacker credited with each knockout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using AssetBundles;


public class SecretMoveGameMode : KillXToWinGameMode
{
    /// <summary>
    /// The four candidates of each kind from which a secret move is drawn.
    /// </summary>
    private SecretMoveType[] GroundMoveTypes = new SecretMoveType[] { SecretMoveType.GroundDown, SecretMoveType.GroundForward, SecretMoveType.GroundUp, SecretMoveType.Sprint };
    private SecretMoveType[] AirMoveTypes = new SecretMoveType[] { SecretMoveType.AirBack, SecretMoveType.AirDown, SecretMoveType.AirForward, SecretMoveType.AirUp };
    /// <summary>
    /// Per-player selections indexed by player index; null until Initialize fills all eight slots
    /// with None.
    /// </summary>
    private SecretMoveType[] selectedSuperKnockbackRandomGroundMoves;
    private SecretMoveType[] selectedSuperKnockbackRandomAirMoves;
    private HitTypeOptions secretMoveHitOption;
    /// <summary>
    /// Hits given super knockback in ModulateKnockBack. GetHitEffect and GetHitSound treat a hit as
    /// special only while it is listed, and GetFreezeFrames removes it.
    /// </summary>
    List<Hit> currentSuperKnockbacks = new List<Hit>();
    private ParticleSystem secretMoveCameraEffect;
    private SoundEffect customHitSoundEffect;

    protected override int KillsToWin { get { return 3; } }

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        selectedSuperKnockbackRandomGroundMoves = new SecretMoveType[8];
        selectedSuperKnockbackRandomAirMoves = new SecretMoveType[8];

        for (int i = 0; i < 8; i++)
        {
            selectedSuperKnockbackRandomGroundMoves[i] = SecretMoveType.None;
            selectedSuperKnockbackRandomAirMoves[i] = SecretMoveType.None;
        }

        AssetBundleLoadAssetOperation loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/secretmove", "SecretMoveGameModeHolder", typeof(PartyGameModeHolder), false, 2, true);
        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);
        PartyGameModeHolder partyHolder = loadOperation.GetAsset<PartyGameModeHolder>();
        this.secretMoveHitOption = partyHolder.specialHitEffect;
        var cameraEffect = (GameObject)partyHolder.assets[0];
        this.customHitSoundEffect = partyHolder.customSoundEffects1;

        // The effect object is placed at the origin, and its particle system comes from its first
        // child.
        this.secretMoveCameraEffect = GameObject.Instantiate(cameraEffect, Vector3.zero, Quaternion.identity).transform.GetChild(0).GetComponent<ParticleSystem>();
    }

    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);

        this.ShuffleSecretMove(bcc);
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        // The base runs first and may end the game on this kill, in which case no reshuffle
        // happens. Otherwise the credited attacker gets new secret moves.
        base.Character_OnCharacterFallout(d);

        if (!GameModeHandler.Instance.GameplayEnded)
        {
            BrawlerCharacterController bcc = d as BrawlerCharacterController;

            if (bcc._lastOpponentHitBy != null)
            {
                ShuffleSecretMove(bcc._lastOpponentHitBy.Controller);
            }
        }
    }

    public override HitTypeInstance GetHitEffect(Hit hit, float trueKnockback, BrawlerCharacter hitCaster)
    {
        if (!GameModeHandler.Instance.GameplayEnded)
        {
            if (this.currentSuperKnockbacks.Contains(hit))
            {
                // Play(true) also starts the child particle systems.
                this.secretMoveCameraEffect.Play(true);

                HitStrengh hitStrenth = HitStrengh.Heavy;

                HitTypeInstance hitTypeInstance = new HitTypeInstance(this.secretMoveHitOption, hitStrenth);

                return hitTypeInstance;
            }
        }

        return base.GetHitEffect(hit, trueKnockback, hitCaster);
    }

    public override int GetFreezeFrames(Hit hit, Vector2 force, float chargePercent = 0)
    {
        if (this.currentSuperKnockbacks.Contains(hit))
        {
            // Removing the entry ends the hit's special treatment; a listed hit freezes for 15
            // frames.
            this.currentSuperKnockbacks.Remove(hit);

            return 15;
        }

        return base.GetFreezeFrames(hit, force, chargePercent);
    }

    public override Vector2 ModulateKnockBack(Vector2 knockback, Hit hit, BrawlerCharacter hitCaster, BrawlerCharacter victim)
    {
        var modulated = base.ModulateKnockBack(knockback, hit, hitCaster, victim);

        // A move qualifies if its type matches either the caster's ground or air selection, and
        // only when the hit itself carries the superRandomKnockback flag.
        if (this.selectedSuperKnockbackRandomGroundMoves[(int)hitCaster.Player.index] == hit.OwnerMove.secretMoveType ||
           this.selectedSuperKnockbackRandomAirMoves[(int)hitCaster.Player.index] == hit.OwnerMove.secretMoveType)
        {
            if (hit.superRandomKnockback)
            {
                this.currentSuperKnockbacks.Add(hit);
                // Keeps the base-modulated direction but sets the length to 200; a zero vector
                // stays zero.
                return modulated.normalized * 200;
            }
        }

        return modulated;
    }

    private void ShuffleSecretMove(BrawlerCharacterController bcc)
    {
        var idx = (int)bcc.Player.index;

        // Copies the candidates so that removing the current pick leaves the field untouched;
        // excluding it means a reshuffle always changes the move.
        List<SecretMoveType> random = new List<SecretMoveType>(GroundMoveTypes);
        if (this.selectedSuperKnockbackRandomGroundMoves[idx] != SecretMoveType.None && random.Count > 0)
        {
            random.Remove(this.selectedSuperKnockbackRandomGroundMoves[idx]);
        }
        // Integer Random.Range excludes the maximum. For example, a current GroundUp leaves three
        // candidates and Range(0, 3) picks index 0, 1 or 2; on the first shuffle all four are
        // possible.
        var selected = random[UnityEngine.Random.Range(0, random.Count)];
        this.selectedSuperKnockbackRandomGroundMoves[idx] = selected;

        List<SecretMoveType> randomAir = new List<SecretMoveType>(AirMoveTypes);
        if (this.selectedSuperKnockbackRandomAirMoves[idx] != SecretMoveType.None && randomAir.Count > 0)
        {
            randomAir.Remove(this.selectedSuperKnockbackRandomAirMoves[idx]);
        }
        var selectedAir = randomAir[UnityEngine.Random.Range(0, randomAir.Count)];
        this.selectedSuperKnockbackRandomAirMoves[idx] = selectedAir;

        Debug.Log("Shuffed super move for: " + bcc.gameObject.name + " selected: " + this.selectedSuperKnockbackRandomGroundMoves[idx] + " air: " + this.selectedSuperKnockbackRandomAirMoves[idx]);
    }

    public override SoundEffect GetHitSound(BrawlerCharacter hitCaster, HitTypeInstance hitType, Hit hit)
    {
        if (this.currentSuperKnockbacks.Contains(hit))
        {
            return this.customHitSoundEffect;
        }

        return base.GetHitSound(hitCaster, hitType, hit);
    }

    public override void Cleanup()
    {
        base.Cleanup();

        AssetBundleManager.UnloadAssetBundle("gamemodes/secretmove", true);
    }
}
