/*
 * Renders one player's HUD slot: a damage percent tinted along two gradients, a rage meter that
 * eases toward its target each frame, life icons with a blink when lives return after reaching
 * zero, score markers, party-mode progress and name labels. SetPlayer must run before the rest,
 * because the rage, dead/alive and name updates read the stored player. Setters store targets such
 * as currentRageInProgressPercent, and Update animates the visible slider toward them and polls
 * the player-name setting. UIGameplayManager calls these methods on the slot whose array position
 * matches the player index.
 */
using System.Collections;
using UnityEngine;

public class UIGameplayPlayerInfo : MonoBehaviour
{
    public GameObject PoisonOnSign { get; set; }

    public UILabel labelPlayerDamagePercent;
    public UIWidget labelPercentSymbol;
    public Transform[] lifeIcons;
    public UITexture[] scoreIcons;
    public UIWidget playerColorStroke;
    public Gradient damageTextOverlayTop;
    public Gradient damageTextOverlayBottom;
    public UISlider sliderRage;
    public UISprite sliderRageInProgress;
    public UITexture characterThumb;
    public UISlider gameScoreProgress;
    public GameObject rageFullSign;
    public GameObject iconRageFull;
    public GameObject iconComboBreaker;
    public GameObject inRageSign;
    public UIInputMappingEntry shareStockInputTip;
    public ParticleSystem particlesRageNotEnough;

    public NetworkPlayerIDLabel labelPlayerName;
    public NetworkPlayerIDLabel labelPlayerNameLong;

    // Score
    public UILabel scoreLabel;

    // Coin Collector
    public UILabel coinCollectorScoreLabel;
    public GameplayInputUI gameplayInputUI;

    public UILabel labelTimer;
    public UITexture textureTimer;

    public UIVoiceChatBubble bubbleVoiceChat;

    public UILabel KillCountLabel;

    public UIMoveOnCooldown moveOnCooldown;

    /// <summary>
    /// A rage fraction of 0 maps to x and 1 maps to y of this range on the slider.
    /// </summary>
    public Vector2 sliderRageMinMax = new Vector2(0.1f, 0.9f);

    /// <summary>
    /// Damage at or above this value uses the far end of the colour gradients.
    /// </summary>
    private const int maxDamageSliderPercent = 150;

    private float currentDamageInProgressPercent;
    /// <summary>
    /// Target rage fraction set by SetRagePercent; currentRagePercent is the displayed value easing
    /// toward it. Starting it at 0.001 makes the first Update with a zero target still write the
    /// slider.
    /// </summary>
    private float currentRageInProgressPercent;
    private const float RAGE_METER_SPEED = 5f;
    private float currentRagePercent = 0.001f;

    private Player player;
    private bool _displayPlayerName;

    private bool characterDead;
    /// <summary>
    /// Blink coroutine hosted on GameplayController's instance, so it keeps running while this
    /// object is inactive and must be stopped through that same instance.
    /// </summary>
    private Coroutine reviveCoroutine;

    /// <summary>
    /// Time the rage-denied particles last played; the initial -1 lets the first call play.
    /// </summary>
    private float notEnoughRageParticlesSpawnedAt = -1f;

    private float voiceChatTimer = 0f;

    /// <summary>
    /// Set the number of lives shown
    /// </summary>
    public void SetLifeCount(int lives)
    {
        // A running revive blink is stopped first so it cannot override the icons set below.
        if (reviveCoroutine != null)
        {
            GameplayController.Instance.StopCoroutine(reviveCoroutine);
            inRageSign.gameObject.SetActive(false);
            reviveCoroutine = null;
        }

        // Icons below the count are shown; for example, 2 lives with 3 icons shows the first two.
        for (int i = 0; i < lifeIcons.Length; i++)
        {
            lifeIcons[i].gameObject.SetActive(i < lives);
        }

        // Reaching zero switches to the dead look, and the next positive count after that restores
        // it and plays the revive blink. Repeated zero or positive counts change only the icons.
        if (lives == 0)
        {
            ToggleDeadAliveUI(false);
            characterDead = true;
        }
        else if (characterDead)
        {
            ToggleDeadAliveUI(true);
            characterDead = false;
            reviveCoroutine = GameplayController.Instance.StartCoroutine(ReviveCR());
        }
    }

    /// <summary>
    /// Blinks the first life icon in 0.3 second steps, about 2.1 seconds in all, showing the rage
    /// sign for the first four steps, and ends with the icon visible.
    /// </summary>
    private IEnumerator ReviveCR()
    {
        inRageSign.gameObject.SetActive(true);
        lifeIcons[0].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        lifeIcons[0].gameObject.SetActive(false);
        yield return new WaitForSeconds(0.3f);
        lifeIcons[0].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        lifeIcons[0].gameObject.SetActive(false);
        yield return new WaitForSeconds(0.3f);
        inRageSign.gameObject.SetActive(false);
        lifeIcons[0].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        lifeIcons[0].gameObject.SetActive(false);
        yield return new WaitForSeconds(0.3f);
        lifeIcons[0].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        reviveCoroutine = null;
    }

    /// <summary>
    /// Shows or hides the damage and rage widgets together and swaps the portrait between the
    /// hero's HUD and dead textures for the selected colour. Reviving also hides the share-stock
    /// tip.
    /// </summary>
    private void ToggleDeadAliveUI(bool playerAlive)
    {
        labelPlayerDamagePercent.gameObject.SetActive(playerAlive);
        labelPercentSymbol.gameObject.SetActive(playerAlive);
        sliderRage.gameObject.SetActive(playerAlive);
        sliderRageInProgress.gameObject.SetActive(playerAlive);
        rageFullSign.gameObject.SetActive(playerAlive);
        inRageSign.gameObject.SetActive(playerAlive);
        iconRageFull.SetActive(playerAlive);
        iconComboBreaker.SetActive(playerAlive);
        if (playerAlive)
        {
            characterThumb.mainTexture = player.PlayerSetup.Hero.GetColorVariation(player.PlayerSetup.ColorIndex).HUDTexture;
            shareStockInputTip.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            characterThumb.mainTexture = player.PlayerSetup.Hero.GetColorVariation(player.PlayerSetup.ColorIndex).deadTexture;
        }
    }

    /// <summary>
    /// Shows the slot frames below maxScore and clears every filled icon; for example, maxScore 3
    /// leaves three empty frames.
    /// </summary>
    public void SetMaxScore(int maxScore)
    {
        for (int i = 0; i < scoreIcons.Length; i++)
        {
            scoreIcons[i].transform.parent.gameObject.SetActive(i < maxScore);
            scoreIcons[i].gameObject.SetActive(false);
        }
    }

    public void SetScoreMarker(int score)
    {
        for (int i = 0; i < scoreIcons.Length; i++)
        {
            if (i < score)
            {
                scoreIcons[i].gameObject.SetActive(true);
            }
            else
            {
                scoreIcons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Zero or negative scores leave the label as it was, so the counter's parent stays hidden
    /// until the first positive score.
    /// </summary>
    public void SetScoreCounter(int score)
    {
        if (score > 0)
        {
            KillCountLabel.transform.parent.gameObject.SetActive(true);
            KillCountLabel.text = "x " + score;
        }
    }

    /// <summary>
    /// GoldenBelt takes a 0 to 1 fraction and shows the thumb only once it reaches 1. CoinCollect
    /// truncates the value to a whole count, so 12.7 shows 12.
    /// </summary>
    public void SetPartyModeScoreScoreProgress(float score, PartyGameMode mode)
    {
        if (mode == PartyGameMode.GoldenBelt)
        {
            gameScoreProgress.value = score;
            gameScoreProgress.thumb.gameObject.SetActive(score >= 1.0f);
        }
        else if (mode == PartyGameMode.CoinCollect)
        {
            coinCollectorScoreLabel.text = (int)score + string.Empty;
        }
        else
        {
            Debug.LogError("Party mode " + mode + "HUD_PLAYER not implemented!");
        }
    }

    internal void HideLiveMarkers()
    {
        for (int i = 0; i < lifeIcons.Length; i++)
        {
            lifeIcons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The label shows the raw value, while the colour uses the value clamped to 0..150 as a
    /// fraction: 90 samples both gradients at 0.6, and 200 samples them at 1. The method also
    /// refreshes the in-progress rage fill.
    /// </summary>
    public void SetDamagePercent(int damagePercent)
    {
        labelPlayerDamagePercent.text = damagePercent.ToString();

        float clampedPercentDamage = Mathf.Clamp(damagePercent, 0, maxDamageSliderPercent);
        currentDamageInProgressPercent = clampedPercentDamage / maxDamageSliderPercent;

        SetDamageColor(damageTextOverlayTop.Evaluate(currentDamageInProgressPercent), damageTextOverlayBottom.Evaluate(currentDamageInProgressPercent));

        sliderRageInProgress.fillAmount = currentRageInProgressPercent;
    }

    public void SetDamageColor(Color topColor, Color bottomColor)
    {
        labelPlayerDamagePercent.gradientTop = topColor;
        labelPercentSymbol.color = topColor;
        labelPlayerDamagePercent.gradientBottom = bottomColor;
    }

    /// <summary>
    /// Rage from 0 to 1
    /// </summary>
    public void SetRagePercent(float ragePercent)
    {
        // Ignored without a controller or once the player has no lives, so a dead player's meter
        // stays as it was. The full signs show only at exactly 1, and the combo breaker icon shows
        // from 0.5 up to just below 1 while the player is not in rage, for example at 0.75.
        if (player.controller && player.controller.Lives > 0)
        {
            currentRageInProgressPercent = ragePercent;
            sliderRageInProgress.fillAmount = currentRageInProgressPercent;

            rageFullSign.gameObject.SetActive(ragePercent == 1f);
            iconRageFull.SetActive(ragePercent == 1f);
            iconComboBreaker.SetActive(ragePercent >= 0.5f && ragePercent < 1f && !player.controller.InRage);
        }
    }

    public void ToggleRage(bool activate)
    {
        inRageSign.SetActive(activate);
    }

    public void SignalRageNotEnough()
    {
        // Plays the particles at most once every 0.2 seconds.
        if (Time.time - notEnoughRageParticlesSpawnedAt > 0.2f)
        {
            particlesRageNotEnough.Play();
            notEnoughRageParticlesSpawnedAt = Time.time;
        }
    }

    private void Update()
    {
        // Each frame eases by RAGE_METER_SPEED times deltaTime of the remaining gap, about 8% at
        // 60 fps, then maps the value into sliderRageMinMax: 0.5 gives 0.1 + 0.5 * 0.8 = 0.5.
        if (!Mathf.Approximately(currentRagePercent, currentRageInProgressPercent))
        {
            currentRagePercent = Mathf.Lerp(currentRagePercent, currentRageInProgressPercent, RAGE_METER_SPEED * Time.deltaTime);

            sliderRage.value = sliderRageMinMax.x + currentRagePercent * (sliderRageMinMax.y - sliderRageMinMax.x);
        }

        // Polls the name setting and redraws the labels only when it changes.
        if (GameSettings.CurrentSettings != null && GameSettings.CurrentSettings.GameplaySettings.playerName != _displayPlayerName)
        {
            _displayPlayerName = GameSettings.CurrentSettings.GameplaySettings.playerName;
            UpdatePlayerName();
        }

        if (player.PlayerSetup.ControlledBy != CharacterControllerType.AI)
        {
        }
    }

    /// <summary>
    /// Stores the player and shows the slot; the border uses the team colour in team matches and
    /// the player colour otherwise. The rage icons are set from the current target fraction.
    /// </summary>
    public void SetPlayer(Player p)
    {
        player = p;
        SetDamagePercent(p.controller.Damage);
        characterThumb.mainTexture = Singleton<MenuSelections>.Instance.GetCurrentSkinVariation((int)p.index).HUDTexture;
        if (Singleton<MenuSelections>.Instance.Teams)
        {
            var ps = Singleton<MenuSelections>.Instance.GetPlayerSetup(p.index);
            playerColorStroke.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(ps.TeamIndex);
        }
        else
        {
            playerColorStroke.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)p.index);
        }

        gameObject.SetActive(true);

        iconRageFull.SetActive(currentRageInProgressPercent == 1f);
        iconComboBreaker.SetActive(currentRageInProgressPercent >= 0.5f && currentRageInProgressPercent < 1f && !p.controller.InRage);
        _displayPlayerName = GameSettings.CurrentSettings.GameplaySettings.playerName;
        UpdatePlayerName();
    }

    /// <summary>
    /// Names are shown only when the setting is on, the player has a non-empty name, and either the
    /// multiplayer session has started or more than one human is playing. The long label replaces
    /// the short one when the full name is wider than 140, for example 160; otherwise both stay
    /// hidden.
    /// </summary>
    private void UpdatePlayerName()
    {
        bool networkNamePresent = false;
        bool useLongName = false;
        if (_displayPlayerName && labelPlayerName)
        {
            PlayerSetup ps = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)player.index);
            if (!string.IsNullOrEmpty(ps.PlayerName))
            {
                if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted || Singleton<MenuSelections>.Instance.GetHumanPlayerCount() > 1)
                {
                    labelPlayerName.SetPlayerName(ps.PlayerName, ps.VerifiedOnlineAccount);
                    labelPlayerNameLong.SetPlayerName(ps.PlayerName, ps.VerifiedOnlineAccount);
                    if (labelPlayerName.labelNameFull.width > 140)
                    {
                        useLongName = true;
                    }
                    networkNamePresent = true;
                }
            }
        }

        if (labelPlayerName)
        {
            if (networkNamePresent)
            {
                labelPlayerName.gameObject.SetActive(!useLongName);
                labelPlayerNameLong.gameObject.SetActive(useLongName);
            }
            else
            {
                labelPlayerName.gameObject.SetActive(false);
                labelPlayerNameLong.gameObject.SetActive(false);
            }
        }
    }
}
