/*
 * Runs a timed match scored by target hits. TargetHit adds one to the hitting character's score
 * and updates its progress bar, which AddController shows at zero for each player. Initialize
 * loads three pinata prefabs from the mode's bundle. When time runs out, team scores decide the
 * result, and deaths break a round where nobody scored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using AssetBundles;

using Random = UnityEngine.Random;


public class SmashTargetGameMode : TimedGameMode
{
    private GameObject heroPinata;
    private GameObject tauntsPinata;
    private GameObject visualsPinata;

    private List<PinataEnvDamageReceiver> _pinatas;

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        AssetBundleLoadAssetOperation loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/smashtargetgamemode", "SmashTargetGameModeHolder", typeof(PartyGameModeHolder), false, 2, true);
        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);
        PartyGameModeHolder eq = loadOperation.GetAsset<PartyGameModeHolder>();

        this.heroPinata = (GameObject)eq.assets[0];
        this.tauntsPinata = (GameObject)eq.assets[1];
        this.visualsPinata = (GameObject)eq.assets[2];
    }

    public void TargetHit(SmashTarget target, BrawlerCharacter bc, int positionID)
    {
        bc.Controller.statistics.playerStats.gameScore += 1;
        UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(bc.Player, bc.Controller.statistics.playerStats.gameScore, PartyGameMode.SmashTarget);
    }

    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);

        UIManager.Instance.uiGameplayManager.uiGameplayPlayerInfos[(int)bcc.Player.index].gameScoreProgress.gameObject.SetActive(true);
        UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(bcc.Player, 0, PartyGameMode.SmashTarget);
    }

    /// <summary>
    /// Empty override, so the base per-frame input update does nothing in this mode.
    /// </summary>
    public override void DoInputUpdate()
    {

    }

    private void SpawnCoin(CoinCollectorGameMode.SpawnPointInfo spawnPointInfo, Vector3 velocity, bool fallout = false)
    {

    }

    protected override void GameTimeOver()
    {
        this._timeIsUp = true;

        this.CalculateTeamScores();

        // Max throws on an empty sequence, so at least one player must be registered when time
        // runs out.
        var ranks = this._players.Select(_ => _.statistics.playerStats.teamScore).Max();
        var winners = this._players.Where(x => x.statistics.playerStats.teamScore == ranks).Select(_ => _.Player.PlayerSetup.TeamIndex).Distinct();

        if (ranks == 0)
        {
            // equal score, let's sort by falls
            for (int i = 0; i < this._players.Count; i++)
            {
                // Each score becomes minus the death count: 2 deaths give -2 and no deaths give 0,
                // so fewer deaths rank higher. Team scores are then recalculated from these
                // values.
                this._players[i].SetScore(-this._players[i].statistics.playerStats.deadCount);
            }

            this.CalculateTeamScores();
        }

        Singleton<AudioManager>.Instance.PlaySound(GameModeHandler.Instance.victorySound, Singleton<AudioManager>.Instance.soundtrackAudioSource, 0, 1, 1, 1);

        GameplayController.UpdateGameSpeed(.1f);

        this.EndGame();
    }
}
