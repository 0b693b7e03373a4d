/*
 * Drives the in-match HUD from calls made by gameplay code: the start countdown, the match timer
 * with its low-time blink, the coin-collector wave bar, transient message and hint banners, a
 * connection warning icon and debug hit readouts. Per-player state such as damage, rage, lives and
 * score is forwarded to the UIGameplayPlayerInfo slot whose array position equals the player's
 * index, so callers rely on that array being ordered by player index. Awake caches the timer
 * tweens and hides every slot and hit readout. Slots become visible again through
 * ToggleGameplayPlayerInfo or the slot's own SetPlayer. Showing or hiding a slot re-lays out the
 * grid that holds the first slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIGameplayManager : MonoBehaviour
{
    #region UI component subreferences
    public UIWidget wifiBadConnectionIcon;
    public UIGrid gridPlayerInfos;
    public UIGameplayPlayerInfo[] uiGameplayPlayerInfos;
    public UIHitInfo[] uiHitInfos;
    public UILabel gameplayMessageLabel;
    public UILabel gameplayHintLabel;
    public UILabel gameplayTimerLabelMinutes;
    public UILabel gameplayTimeLabelSeconds;
    public UILabel gameplayTimeLabelDot;
    public UILabel gameplayTimeLabelMsg;
    public GameObject gameplayTimeParent;
    public GameObject gameplayMessagParent;
    public GameObject gameplayHintParent;

    public GameObject coinCollectorTimerParent;
    public UISlider coinCollectorSlider;
    public Transform[] coinCollectorThumbs;

    public InGameTaskTip taskTip;

    public GameObject panelCountdown;
    public GameObject fxCountdown3;
    public GameObject fxCountdown2;
    public GameObject fxCountdown1;
    public GameObject fxCountdownFight;
    public GameObject fxCountdownGo;

    public GameObject fxGame;

    public UILabel labelGameSpeed;

    #endregion
    /// <summary>
    /// Color tweens on the minutes, seconds and dot labels, plus the scale tween on the timer
    /// parent, are fetched in Awake; each of those objects must carry its tween component before
    /// UpdateGameTimer calls PlayForward on them.
    /// </summary>
    private TweenColor tweenCounterColorMin;
    private TweenColor tweenCounterColorSec;
    private TweenColor tweenCounterColorDots;
    private TweenScale tweenCounterScale;

    /// <summary>
    /// Handles of the pending auto-hide coroutines, kept so that a newer message or hint can stop
    /// the older timer before it hides the new text.
    /// </summary>
    private Coroutine deactivateMsgCR;
    private Coroutine deactivateHintCR;

    /// <summary>
    /// True once the low-time tweens have started, so UpdateGameTimer starts them only once each
    /// time the time drops to 30 seconds or below.
    /// </summary>
    private bool timerBlinking;

    private void Awake()
    {
        tweenCounterColorMin = gameplayTimerLabelMinutes.GetComponent<TweenColor>();
        tweenCounterColorSec = gameplayTimeLabelSeconds.GetComponent<TweenColor>();
        tweenCounterColorDots = gameplayTimeLabelDot.GetComponent<TweenColor>();
        tweenCounterScale = gameplayTimeParent.GetComponent<TweenScale>();

        foreach (UIGameplayPlayerInfo playerInfo in uiGameplayPlayerInfos)
        {
            playerInfo.gameObject.SetActive(false);
        }

        ToggleHitInfoForPlayers(false);
        wifiBadConnectionIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counters 3, 2 and 1 show their numeral effect with the countdown sound, 0 shows the start
    /// effect with both the countdown and fight sounds, and any negative value hides the panel.
    /// Every effect is switched off first so at most one is visible. A value above 3 leaves the
    /// panel visible with no effect.
    /// </summary>
    public void ShowMatchCountdown(int counter)
    {
        if (counter >= 0)
        {
            panelCountdown.SetActive(true);
        }
        else
        {
            panelCountdown.SetActive(false);
        }

        fxCountdown3.SetActive(false);
        fxCountdown2.SetActive(false);
        fxCountdown1.SetActive(false);
        fxCountdownFight.SetActive(false);
        fxCountdownGo.SetActive(false);

        switch (counter)
        {
            case 3:
                fxCountdown3.SetActive(true);
                Singleton<AudioManager>.Instance.PlaySound(GameplayController.GAMEPLAY_CONFIG.uiOptions.soundCountdown);
                break;
            case 2:
                fxCountdown2.SetActive(true);
                Singleton<AudioManager>.Instance.PlaySound(GameplayController.GAMEPLAY_CONFIG.uiOptions.soundCountdown);
                break;
            case 1:
                fxCountdown1.SetActive(true);
                Singleton<AudioManager>.Instance.PlaySound(GameplayController.GAMEPLAY_CONFIG.uiOptions.soundCountdown);
                break;
            case 0:
                // Party and single-player matches show the Go effect; every other mode shows
                // Fight.
                if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party || Singleton<MenuSelections>.Instance.GameMode == GameMode.SinglePlayer)
                {
                    fxCountdownGo.SetActive(true);
                }
                else
                {
                    fxCountdownFight.SetActive(true);
                }

                Singleton<AudioManager>.Instance.PlaySound(GameplayController.GAMEPLAY_CONFIG.uiOptions.soundCountdown);
                Singleton<AudioManager>.Instance.PlaySound(GameplayController.GAMEPLAY_CONFIG.uiOptions.soundFight);
                break;
        }
    }

    public void HideLiveMarkers()
    {
        for (int i = 0; i < uiGameplayPlayerInfos.Length; i++)
        {
            uiGameplayPlayerInfos[i].HideLiveMarkers();
        }
    }

    /// <summary>
    /// The colour changes only when showing, red for reallyBad and yellow otherwise; hiding leaves
    /// the last colour in place.
    /// </summary>
    public void ShowBadWifi(bool reallyBad, bool show)
    {
        wifiBadConnectionIcon.gameObject.SetActive(show);
        if (show)
        {
            if (reallyBad)
            {
                wifiBadConnectionIcon.color = Color.red;
            }
            else
            {
                wifiBadConnectionIcon.color = Color.yellow;
            }
        }
    }

    /// <summary>
    /// Uses the slider as a ruler to place wave markers: each thumb in turn is attached, the slider
    /// value is set to the marker's time as a fraction of the match, and ForceUpdate moves that
    /// thumb there. Even-indexed thumbs mark a wave starting and odd ones its end. Example:
    /// interval 30, lifetime 10, game time 90 and two waves place thumbs at 0, 10/90, 30/90 and
    /// 40/90, then stop because i reached 4; thumbs from index 4 on are hidden.
    /// </summary>
    public void SetCoinCollectorIntervals(float waveIntervalSeconds, float waveLifetime, float _gameTime, int WaveNumberTotal)
    {
        float time = 0f;
        int i = 0;
        // Stops at the match end, when thumbs run out, or after two markers per wave; a game time
        // of zero places no markers and hides every thumb.
        while (time < _gameTime && i < coinCollectorThumbs.Length && i < WaveNumberTotal * 2)
        {
            coinCollectorSlider.thumb = coinCollectorThumbs[i];
            coinCollectorSlider.value = time / _gameTime;
            coinCollectorSlider.ForceUpdate();

            if (i % 2 == 0)
            {
                time += waveLifetime;
            }
            else
            {
                // The gap between one wave ending and the next starting is the interval minus the
                // wave's lifetime.
                time += (waveIntervalSeconds - waveLifetime);
            }
            ++i;
        }

        // Detaching the thumb and zeroing the value leaves the markers where they were, so later
        // UpdateCoinCollectorTimer calls move no marker.
        coinCollectorSlider.thumb = null;
        coinCollectorSlider.value = 0f;
        for (int j = i; j < coinCollectorThumbs.Length; j++)
        {
            coinCollectorThumbs[j].gameObject.SetActive(false);
        }
    }

    public void ToggleGameTimer(bool activate)
    {
        gameplayTimeParent.gameObject.SetActive(activate);
    }

    public void ToggleCoinCollectorProgressBar(bool activate)
    {
        coinCollectorTimerParent.gameObject.SetActive(activate);
    }

    public void SetGameTimerScale(float scale)
    {
        gameplayTimeParent.transform.localScale = Vector2.one * scale;
    }

    /// <summary>
    /// Rewinds the timer scale tween and disables it so the timer stays at its starting scale.
    /// </summary>
    public void DeactivateCounterScaleTween()
    {
        tweenCounterScale.ResetToBeginning();
        tweenCounterScale.enabled = false;
    }

    /// <summary>
    /// Splits the seconds into zero-padded minutes and seconds; for example, 95 gives "01" and
    /// "35". At 30 or below, the blink tweens start once, and rising above 30 re-arms them for the
    /// next drop.
    /// </summary>
    public void UpdateGameTimer(int seconds)
    {
        if (seconds <= 30)
        {
            if (!timerBlinking)
            {
                tweenCounterColorDots.PlayForward();
                tweenCounterColorMin.PlayForward();
                tweenCounterColorSec.PlayForward();
                tweenCounterScale.PlayForward();
                timerBlinking = true;
            }
        }
        else
        {
            timerBlinking = false;
        }

        int minutes = Mathf.FloorToInt(seconds / 60.0f);
        int secondsLeft = Mathf.FloorToInt(seconds - minutes * 60.0f);

        gameplayTimerLabelMinutes.text = (minutes < 10 ? "0" + minutes : minutes.ToString());
        gameplayTimeLabelSeconds.text = secondsLeft < 10 ? "0" + secondsLeft : secondsLeft.ToString();
    }

    public void UpdateCoinCollectorTimer(float percent)
    {
        coinCollectorSlider.value = percent;
    }

    /// <summary>
    /// A timeout of -1 (the default) keeps the message until HideGameplayMessage or a later call;
    /// any other value starts a new auto-hide timer. A pending timer is stopped first so it cannot
    /// hide the new message early. Nothing happens while the debug flag hides gameplay messages.
    /// </summary>
    public void ShowGameplayMessage(string msg, float autoHideAfter = -1f)
    {
        if (!GameplayController.DEBUG.hideGameplayMessages)
        {
            gameplayMessageLabel.text = msg;
            gameplayMessagParent.gameObject.SetActive(true);
            if (deactivateMsgCR != null)
            {
                StopCoroutine(deactivateMsgCR);
            }
            if (autoHideAfter != -1f)
            {
                deactivateMsgCR = StartCoroutine(AutoHideGameplayMessageCR(autoHideAfter));
            }
        }
    }

    public void ShowGameplayHint(string hint, float autoHideAfter = -1f)
    {
        // Same flow as ShowGameplayMessage, also skipped when no hint label is assigned.
        if (!GameplayController.DEBUG.hideGameplayMessages && gameplayHintLabel)
        {
            gameplayHintLabel.text = hint;
            gameplayHintParent.gameObject.SetActive(true);
            if (deactivateHintCR != null)
            {
                StopCoroutine(deactivateHintCR);
                deactivateHintCR = null;
            }
            if (autoHideAfter != -1f)
            {
                deactivateHintCR = StartCoroutine(AutoHideGameplayHintCR(autoHideAfter));
            }
        }
    }

    /// <summary>
    /// Counts down in fixed-update steps, then hides the message parent; a 1 second timeout with a
    /// 0.02 fixed step takes 50 steps.
    /// </summary>
    private IEnumerator AutoHideGameplayMessageCR(float timeout)
    {
        while (timeout > 0f)
        {
            yield return new WaitForFixedUpdate();
            timeout -= Time.fixedDeltaTime;
        }
        gameplayMessagParent.gameObject.SetActive(false);
    }

    private IEnumerator AutoHideGameplayHintCR(float timeout)
    {
        while (timeout > 0f)
        {
            yield return new WaitForFixedUpdate();
            timeout -= Time.fixedDeltaTime;
        }
        gameplayHintParent.gameObject.SetActive(false);
    }

    public void HideGameplayMessage()
    {
        gameplayMessagParent.gameObject.SetActive(false);
    }

    public void RegisterForUI(BrawlerCharacterController bcc)
    {
    }

    /// <summary>
    /// Hides the slot at the controller's player index and re-lays out the grid; a null or
    /// destroyed controller is ignored.
    /// </summary>
    public void UnRegisterForUI(BrawlerCharacterController bcc)
    {
        if (bcc)
        {
            uiGameplayPlayerInfos[(int)bcc.Player.index].gameObject.SetActive(false);

            RePositionPlayerInfoGrid(uiGameplayPlayerInfos[0].transform);
        }
    }

    public void ToggleGameplayPlayerInfo(PlayerIndex pIndex, bool show)
    {
        ToggleGameplayPlayerInfo((int)pIndex, show);
    }

    /// <summary>
    /// An index past the array end skips the toggle, but the grid is still repositioned, with the
    /// first slot used to find it.
    /// </summary>
    public void ToggleGameplayPlayerInfo(int playerIndex, bool show)
    {
        if (uiGameplayPlayerInfos.Length > playerIndex)
        {
            uiGameplayPlayerInfos[playerIndex].gameObject.SetActive(show);
        }
        RePositionPlayerInfoGrid(uiGameplayPlayerInfos[0].transform);
    }

    /// <summary>
    /// The grid is looked up on the parent of the given transform; if that parent has no UIGrid,
    /// nothing happens.
    /// </summary>
    public void RePositionPlayerInfoGrid(Transform somePlayerInfo)
    {
        var grid = somePlayerInfo.parent.GetComponent<UIGrid>();
        if (grid)
        {
            grid.Reposition();
        }
    }

    public void ToggleHitInfoForPlayers(bool value)
    {
        foreach (UIHitInfo info in uiHitInfos)
        {
            info.Toggle(value);
        }
    }

    /// <summary>
    /// Both per-player hit readout methods ignore indices beyond the array end.
    /// </summary>
    public void ToggleHitInfoForPlayer(int index, bool value)
    {
        if (uiHitInfos.Length > index)
        {
            uiHitInfos[index].Toggle(value);
        }
    }

    public void SetPlayerHitInfo(int playerIndex, float baseKnockback, float trueKnockback, float angle, float stuntime, int freezeFrames, float damage)
    {
        if (uiHitInfos.Length > playerIndex)
        {
            uiHitInfos[playerIndex].ShowHitInfo(baseKnockback, trueKnockback, angle, stuntime, freezeFrames, damage);
        }
    }

    public void ToggleRage(Player p, bool activate)
    {
        uiGameplayPlayerInfos[(int)p.index].ToggleRage(activate);
    }

    public void ToggleShareStockUI(Player p, bool activate)
    {
        int playerIndex = (int)p.index;
        var playerInfo = uiGameplayPlayerInfos[playerIndex];
        playerInfo.shareStockInputTip.transform.parent.gameObject.SetActive(activate);

        var playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
        // The input hint is re-mapped only for a playing, human-controlled slot that is not the
        // main player's.
        if (playerSetup.IsPlaying && playerSetup.ControlledBy == CharacterControllerType.Player && playerIndex != BaseMenuView.mainPlayerIndex)
        {
            // I'm not the player the info belongs to, set the UI to be of the right controller type
            playerInfo.shareStockInputTip.UpdateButtonInput(playerSetup.RewiredControllerType);
        }
    }

    /// <summary>
    /// Rage arrives on a 0 to 100 scale and is passed on as a fraction; for example, 50 becomes
    /// 0.5.
    /// </summary>
    public void SetRage(Player p, float rage)
    {
        uiGameplayPlayerInfos[(int)p.index].SetRagePercent(rage / 100f);
    }

    public void SetLifeCount(Player p, int lifeCount)
    {
        uiGameplayPlayerInfos[(int)p.index].SetLifeCount(lifeCount);
    }

    public void SetDamage(Player p, int damage)
    {
        uiGameplayPlayerInfos[(int)p.index].SetDamagePercent(damage);
    }

    /// <summary>
    /// Always touches exactly the first four slots, so the array needs at least four entries.
    /// </summary>
    public void SetMaxScores(int maxScore)
    {
        for (int i = 0; i < 4; i++)
        {
            uiGameplayPlayerInfos[i].SetMaxScore(maxScore);
        }
    }

    public void SetScore(Player p, int score)
    {
        uiGameplayPlayerInfos[(int)p.index].SetScoreMarker(score);
    }

    public void SetKillCount(Player p, int score)
    {
        uiGameplayPlayerInfos[(int)p.index].SetScoreCounter(score);
    }

    public void SetPartyModeScoreScoreProgress(Player p, float scorePercent, PartyGameMode mode)
    {
        uiGameplayPlayerInfos[(int)p.index].SetPartyModeScoreScoreProgress(scorePercent, mode);
    }

    /// <summary>
    /// Only flags the grid, which lays itself out on its own next update instead of at once as
    /// RePositionPlayerInfoGrid does.
    /// </summary>
    public void RepositionUIs()
    {
        gridPlayerInfos.repositionNow = true;
    }

    #region Events
    /// <summary>
    /// Hides the slot of a controller that lost its character; the Unity null check skips a
    /// destroyed slot.
    /// </summary>
    private void controller_OnUnpossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        Player player = bcc.Player;
        UIGameplayPlayerInfo uiInfo = uiGameplayPlayerInfos[(int)player.index];
        if (uiInfo)
        {
            uiInfo.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only character controllers are handled, and the damage shown is read from the controller
    /// rather than from lifePoints. Any other receiver logs an error with itself as context.
    /// </summary>
    private void character_OnHealthChanged(DamageReceiver damageReceiver, int lifePoints)
    {
        BrawlerCharacterController bcc = damageReceiver as BrawlerCharacterController;
        if (bcc)
        {
            Player p = bcc.Player;
            uiGameplayPlayerInfos[(int)p.index].SetDamagePercent(p.controller.Damage);
        }
        else
        {
            Debug.LogError(damageReceiver + " is not a character!", damageReceiver);
        }
    }
    #endregion
}
