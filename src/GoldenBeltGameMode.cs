/*
 * Runs a timed keep-the-belt party mode. Initialize loads a flag object from an asset bundle and
 * instantiates it hidden at the level's meteor spawn position; if the holder cannot be loaded, it
 * returns to the main menu with an error. StartGame shows the flag and adds it as a camera target.
 * Hits on the current holder pass damage to the flag, and a holder who falls out loses it.
 * DoInputUpdate updates the flag, ends the game once the holder's score reaches 100, and points AI
 * players at the belt while nobody holds it.
 */
using System.Collections;
using AssetBundles;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class GoldenBeltGameMode : TimedGameMode
{
    private CaptureFlag captureFlag;

    public GoldenBeltGameMode()
    {

    }

    protected override float EndGameTimeout => 1.5f;

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
        var loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/captureflag", "CaptureTheFlagGameModeHolder", typeof(CaptureTheFlagGameModeHolder));

        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);
        
        CaptureTheFlagGameModeHolder captureTheFlagHolder = loadOperation.GetAsset<CaptureTheFlagGameModeHolder>();
     
        if(captureTheFlagHolder != null)
        {
            // Asset 0 must be the flag prefab and asset 1 the golden material.
            var flagPrefab = ((GameObject)captureTheFlagHolder.assets[0]).GetComponent<CaptureFlag>();
            captureFlag =  GameObject.Instantiate(flagPrefab.gameObject).GetComponent<CaptureFlag>();
            captureFlag.Initialize(captureTheFlagHolder.beltGear);
            captureFlag.StartPosition = Singleton<MenuSelections>.Instance.CurrentLevel.meteorSpawnPosition;
            captureFlag.XForm.gameObject.SetActive(false);
            captureFlag.beltPickUpSound = captureTheFlagHolder.customSoundEffects1;
            captureFlag.beltDropSound = captureTheFlagHolder.customSoundEffects2;
            captureFlag.GoldenMaterial = (Material) captureTheFlagHolder.assets[1];
        }
        else
        {        
            EntryPoint.Instance.DoAfterLoading(() => EntryPoint.Instance.LoadMainMenu(true, "Error loading captureFlag"), 0f);
        }
    }

    protected override void SetupCharacters()
    {
        base.SetupCharacters();
        UIManager.Instance.uiGameplayManager.HideLiveMarkers();
    }

    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);
        bcc.OnHit += OnCharacterGetHit;

        UIManager.Instance.uiGameplayManager.uiGameplayPlayerInfos[(int)bcc.Player.index].gameScoreProgress.gameObject.SetActive(true);
        UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(bcc.Player, 0, PartyGameMode.GoldenBelt);
    }

    private void OnCharacterGetHit(BrawlerCharacter victim, BrawlerCharacter damageDealer)
    {
        // Only hits on the current belt holder count; the flag takes the hit data recorded on the
        // victim's controller.
        if(victim == captureFlag.Target)
        {
            captureFlag.AddDamage(victim.Controller.LastHitData);
        }
    }

    private void SetFlagOwner(BrawlerCharacter damageDealer)
    {
        captureFlag.SetTarget(damageDealer);
    }

    public override void DoInputUpdate()
    {
        base.DoInputUpdate();  

        // The flag is updated only during play and while it is active in the scene.
        if (!GameModeHandler.Instance.GameplayEnded && captureFlag.gameObject.activeInHierarchy)
        {
            captureFlag.DoInputUpdate();
        }

        // The first holder to reach a score of 100 ends the game early; the check looks at whoever
        // holds the flag at that moment.
        if (captureFlag.Target && !GameModeHandler.Instance.GameplayEnded && captureFlag.Target.Controller.statistics.playerStats.gameScore >= 100)
        {
            EndGame();
        }

        UpdateAiCustomGotoTarget();
    }

    private void UpdateAiCustomGotoTarget()
    {
        for(int i=0; i<_players.Count; i++)
        {
            // AI players get the flag's position as a goal, which is valid only while the flag is
            // active and nobody holds it.
            _players[i].CustomTargetValid = captureFlag.gameObject.activeInHierarchy && captureFlag.Target == null;
            _players[i].CustomTargetPoint = captureFlag.XForm.position;
        }
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        if (GameModeHandler.Instance.GameplayEnded)
            return;

        var victim = (BrawlerCharacterController)d;

        // A falling holder drops the belt. The character is then respawned after a delay instead
        // of going through the base fallout handling.
        if(captureFlag.Target == victim.Character)
        {
            captureFlag.SetTarget(null);
        }

        RespawnCharacterDelayed(victim);
    }

    public override void StartGame()
    {
        base.StartGame();
        
        var cameraTargetFlag =  captureFlag.XForm;

        captureFlag.XForm.position = Singleton<MenuSelections>.Instance.CurrentLevel.meteorSpawnPosition;
        captureFlag.XForm.gameObject.SetActive(true);

        ProCamera2D.Instance.AddCameraTarget(null, cameraTargetFlag);
    }

    public override void Cleanup()
   {
        base.Cleanup();

        AssetBundleManager.UnloadAssetBundle("gamemodes/captureflag", true);
    }

    protected override void GameTimeOver()
     {
        if (GameModeHandler.Instance.GameplayEnded)
            return;

        Singleton<AudioManager>.Instance.PlaySound(GameModeHandler.Instance.victorySound, Singleton<AudioManager>.Instance.soundtrackAudioSource);
        // Gameplay slows to 0.1 speed and the camera stops tracking the flag before the game ends.
        GameplayController.UpdateGameSpeed(0.1f);
        ProCamera2D.Instance.RemoveCameraTarget(captureFlag.XForm);
        EndGame();
    }

    protected override void TickTimer(int seconds)
    {
        base.TickTimer(seconds);
        
        // The tick sounds on each timer tick once 5 or fewer seconds remain.
        if (_remainingSeconds <= 5) //play clock tick sound
            Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTick);
    }

    public override string GetPlayerScoreName()
    {
        return "SCORE_POSSESSION";
    }

    public override string GetPlayerScore(PlayerStatistics statistics)
    {
        return statistics.playerStats.gameScore.ToString();
    }
}
