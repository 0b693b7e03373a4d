/*
 * Plays a three-kill match in which one poison aura follows one character at a time. Initialize
 * builds the aura from the bundle's assets, StartGame places it and sends it seeking, and EndGame
 * tears it down. The aura's target hits with the bundle's poison effect and sound and shows a
 * green damage label with a poison sign. The target passes the aura to any character it strikes
 * with a non-projectile hit, and the aura seeks again when an opponent knocks the target out.
 */
using UnityEngine;
using System.Collections;
using static ObjectPool;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using AssetBundles;

public class PlagueGameMode : KillXToWinGameMode
{
    private PoisonAura poisonAura;
    private HitTypeOptions poisonPassHitOption;
    private GameObject poisonOnUIElement;
    private SoundEffect poisonHitSoundEffect;

    protected override int KillsToWin { get { return 3; } }

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        AssetBundleLoadAssetOperation loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/poisonaura", "PoisonGameModeHolder", typeof(PlagueGameModeHolder), false, 2, true);
        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);
        PlagueGameModeHolder partyHolder = loadOperation.GetAsset<PlagueGameModeHolder>();

        // Asset slots are positional: 0 is the aura prefab, 1 its material and 2 the UI sign.
        // Sound slot 1 is the poison hit sound, and slots 2 and 3 are the aura's fly and explode
        // sounds.
        var poisionPrefab = ((GameObject)partyHolder.assets[0]).GetComponent<PoisonAura>();
        this.poisonPassHitOption = partyHolder.specialHitEffect;
        this.poisonOnUIElement = ((GameObject)partyHolder.assets[2]);
        this.poisonHitSoundEffect = partyHolder.customSoundEffects1;

        if (poisionPrefab != null)
        {
            poisonAura = GameObject.Instantiate(poisionPrefab.gameObject).GetComponent<PoisonAura>();
            GameplayController.Instance.AddInputUpdateObject(poisonAura);
            poisonAura.Initialize();
            poisonAura.PoisonMaterial = (Material)partyHolder.assets[1];
            poisonAura.FlySound = partyHolder.customSoundEffects2;
            poisonAura.ExplodeSound = partyHolder.customSoundEffects3;
        }
        else
        {
            EntryPoint.Instance.DoAfterLoading(() => EntryPoint.Instance.LoadMainMenu(true, "Error loading poision aura", false), 0f);
        }

        // Creates one hidden poison sign under the first child of each of the four player info
        // panels; Character_OnHealthChanged finds them by player index.
        for (var i = 0; i < 4; i++)
        {
            var t = GameObject.Instantiate(poisonOnUIElement, BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[i].transform.GetChild(0));
            BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[i].PoisonOnSign = t;
            t.gameObject.SetActive(false);
        }
    }

    public override void StartGame()
    {
        base.StartGame();

        // The aura starts at the level's meteor spawn point facing straight down, and the camera
        // follows it until EndGame removes it.
        poisonAura.SetPosition(Singleton<MenuSelections>.Instance.CurrentLevel.meteorSpawnPosition);
        poisonAura.SetRotation(Quaternion.LookRotation(Vector3.down));

        ProCamera2D.Instance.AddCameraTarget(null, poisonAura.XForm, 1f, 1f, 0);

        poisonAura.SeekAndDestroy();
    }

    protected override void EndGame()
    {
        ProCamera2D.Instance.RemoveCameraTarget(poisonAura.XForm, 0);
        GameplayController.Instance.RemoveInputUpdateObject(poisonAura);

        poisonAura.gameObject.SetActive(false);

        base.EndGame();
    }

    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);

        // Every added controller reports its hits here, which is how the aura changes target.
        bcc.OnHit += OnCharacterGetHit;
    }

    private void OnCharacterGetHit(BrawlerCharacter victim, BrawlerCharacter bc)
    {
        // bc is the attacker. Only a direct, non-projectile hit by the current target moves the
        // aura onto the victim, so poison spreads by contact.
        if (this.poisonAura.Target == bc && !victim.Controller.LastHitData.lastHitWasProjectile)
        {
            this.poisonAura.SetTarget(victim);
        }
    }

    public override HitTypeInstance GetHitEffect(Hit hit, float trueKnockback, BrawlerCharacter bc)
    {
        // Hits from anyone but the target use the normal effect. The target's hits use the poison
        // effect, graded Weak at or below the light-hurt limit, Heavy at or above the launcher
        // limit and Medium in between.
        if (bc != this.poisonAura.Target)
        {
            return base.GetHitEffect(hit, trueKnockback, bc);
        }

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

        HitTypeInstance hitTypeInstance = new HitTypeInstance(poisonPassHitOption, hitStrenth);

        return hitTypeInstance;
    }

    public override SoundEffect GetHitSound(BrawlerCharacter hitCaster, HitTypeInstance hitType, Hit hit)
    {
        // Matches GetHitEffect: only the current target's hits get the poison sound.
        if (hitCaster == this.poisonAura.Target)
        {
            return poisonHitSoundEffect;
        }

        return base.GetHitSound(hitCaster, hitType, hit);
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        // Only a target knocked out with an opponent credited sends the aura seeking again; a
        // self-inflicted fall leaves the target unchanged. The base handler then scores the fall
        // as usual.
        BrawlerCharacterController bcc = (BrawlerCharacterController)d;

        // if he killed us
        if (bcc && bcc.Character &&
            bcc._lastOpponentHitBy != null && bcc.Character == this.poisonAura.Target)
        {
            this.poisonAura.SeekAndDestroy();
        }

        base.Character_OnCharacterFallout(d);
    }

    protected override void Character_OnHealthChanged(DamageReceiver damageReceiver, int lifePoints)
    {
        if (BaseMenuController<InGameMenuController>.Instance && BaseMenuController<InGameMenuController>.Instance.uiGameplay)
        {
            var bcc = damageReceiver as BrawlerCharacterController;

            // The target's label shows raw damage in green and cyan with its poison sign; every
            // other character gets the base display.
            if (this.poisonAura.Target == bcc.Character)
            {
                UIGameplayPlayerInfo infoUI = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)bcc.Player.index];

                infoUI.labelPlayerDamagePercent.text = bcc.Damage.ToString();
                infoUI.SetDamageColor(Color.green, Color.cyan);
                infoUI.PoisonOnSign.SetActive(true);
            }
            else
            {
                base.Character_OnHealthChanged(damageReceiver, lifePoints);
            }
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();

        AssetBundleManager.UnloadAssetBundle("gamemodes/poisonaura", true);
    }

    public override string GetPlayerScoreName()
    {
        return "KILLS";
    }

    public override string GetPlayerScore(PlayerStatistics statistics)
    {
        return statistics.playerStats.killCount.ToString();
    }

    public override void AddCachePrefabs(List<ObjectPool.PrefabAndCount> cache)
    {
        base.AddCachePrefabs(cache);

        // Requests four pooled copies of the poison hit particle. Nothing is added until
        // Initialize has set a hit option that has a particle prefab.
        if (this.poisonPassHitOption != null && this.poisonPassHitOption.particleInfo != null && this.poisonPassHitOption.particleInfo.prefab)
        {
            cache.Add(new PrefabAndCount() { prefab = this.poisonPassHitOption.particleInfo.prefab.gameObject, count = 4 });
        }
    }
}
