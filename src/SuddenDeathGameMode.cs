/*
 * Runs a timed match in which every character plays at 300 damage, set by RestartGame and by each
 * respawn, and gains 50 rage at restart. Any hit with knockback above 50 uses the bundle's special
 * effect and sound. A victim whose last hit was a projectile gets a short knockback of length 10
 * instead. Kill-count labels refresh on each fallout, and when time runs out each player's kill
 * count becomes its score before the game ends.
 */
using UnityEngine;
using System.Collections;
using static ObjectPool;
using System.Collections.Generic;
using System;

using Random = UnityEngine.Random;
using AssetBundles;



public class SuddenDeathGameMode : TimedGameMode
{
    private HitTypeOptions suddenDeathHitOption;
    private SoundEffect specialHitSound;
    /// <summary>
    /// Hits that got the special effect in GetHitEffect; GetHitSound removes each one when it
    /// returns the special sound.
    /// </summary>
    List<Hit> currentSpecialHits = new List<Hit>(1);

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        AssetBundleLoadAssetOperation loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/suddendeath", "SuddenDeathGameModeHolder", typeof(PartyGameModeHolder), false, 2, true);
        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);
        PartyGameModeHolder partyHolder = loadOperation.GetAsset<PartyGameModeHolder>();

        this.suddenDeathHitOption = partyHolder.specialHitEffect;
        this.specialHitSound = partyHolder.customSoundEffects1;
    }

    public override void RestartGame()
    {
        base.RestartGame();

        foreach (var b in GameplayController.Instance.CharacterControllers)
        {
            b.Damage = 300;
            b.AddRage(50);
        } 
    }

    protected override void RespawnAndResetCharacter(BrawlerCharacterController bcc)
    {
        base.RespawnAndResetCharacter(bcc);

        if (bcc && bcc.Character)
        {
            bcc.Damage = 300;
            // After a knockout credited to an opponent, 100 rage is removed and 50 added; a
            // self-inflicted fall leaves rage as it is.
            if (bcc._lastOpponentHitBy)
            {
                bcc.RemoveRage(100, false);
                bcc.AddRage(50);
            }
        }
    }

    public override Vector2 ModulateKnockBack(Vector2 knockback, Hit hit, BrawlerCharacter hitCaster, BrawlerCharacter victim)
    {
        // Checks the victim's last hit data. Projectile hits keep their direction at length 10 and
        // skip the base modulation.
        if (victim.Controller.LastHitData.lastHitWasProjectile)
        {
            return knockback.normalized * 10f;
        }

        return base.ModulateKnockBack(knockback, hit, hitCaster, victim);
    }

    public override HitTypeInstance GetHitEffect(Hit hit, float trueKnockback, BrawlerCharacter hitCaster)
    {
        // The test is strictly greater, so a knockback of exactly 50 takes the normal effect.
        // Special hits are graded Weak at or below the light-hurt limit, Heavy at or above the
        // launcher limit and Medium in between.
        if (trueKnockback > 50)
        {
            this.currentSpecialHits.Add(hit);

            HitStrengh hitStrenth;
            if (trueKnockback <= GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
            {
                hitStrenth = HitStrengh.Weak;
            }
            else if (trueKnockback >= GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
            {
                hitStrenth = HitStrengh.Heavy;
            }
            else
            {
                hitStrenth = HitStrengh.Medium;
            }

            HitTypeInstance hitTypeInstance = new HitTypeInstance(this.suddenDeathHitOption, hitStrenth);

            return hitTypeInstance;
        }

        return base.GetHitEffect(hit, trueKnockback, hitCaster);
    }

    public override SoundEffect GetHitSound(BrawlerCharacter hitCaster, HitTypeInstance hitType, Hit hit)
    {
        if (this.currentSpecialHits.Contains(hit))
        {
            this.currentSpecialHits.Remove(hit);
            return this.specialHitSound;
        }

        return base.GetHitSound(hitCaster, hitType, hit);
    }

    public override void Cleanup()
    {
        AssetBundleManager.UnloadAssetBundle("gamemodes/suddendeath", true);
        base.Cleanup();
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        var bcc = d as BrawlerCharacterController;

        if (!GameModeHandler.Instance.GameplayEnded)
        {
            for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
            {
                BrawlerCharacterController controller = GameplayController.Instance.CharacterControllers[i];

                // Labels are updated for every controller before the base handles the fall.
                BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetKillCount(controller.Player, controller.statistics.playerStats.killCount);
            }
        }


        base.Character_OnCharacterFallout(d);
    }


    public override string GetPlayerScoreName()
    {
        return "KILLS";
    }

    public override string GetPlayerScore(PlayerStatistics statistics)
    {
        // Shows gameScore under the KILLS label; GameTimeOver sets it to the kill count.
        return statistics.playerStats.gameScore.ToString();
    }

    public override void AddCachePrefabs(List<ObjectPool.PrefabAndCount> cache)
    {
        base.AddCachePrefabs(cache);

        // Pools four copies of the special hit particle, but only once Initialize has set an
        // option with a prefab.
        if (this.suddenDeathHitOption != null && this.suddenDeathHitOption.particleInfo != null && this.suddenDeathHitOption.particleInfo.prefab)
        {
            cache.Add(new PrefabAndCount() { prefab = this.suddenDeathHitOption.particleInfo.prefab.gameObject, count = 4 });
        }
    }

    protected override void GameTimeOver()
    {
        this._timeIsUp = true;

        foreach (BrawlerCharacterController b in this._players)
        {
            // There is no tie-break: equal kill counts stay equal.
            b.SetScore(b.statistics.playerStats.killCount);
        }

        this.EndGame();
    }
}
