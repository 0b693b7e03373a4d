/*
 * Shows one player's result card on the win screen. InitResults fills the name, CPU-level label,
 * placement suffix, stats and rewards, and places the card at its lowest point. FlyIn works out a
 * target height and duration from placement, so a better placement rises higher and takes longer.
 * A coroutine then animates the card there. SetFinalUIPosition stops that animation and snaps the
 * card to the target, and any Show* call does the same, so a skip jumps straight to the end. The
 * first snap on the first-place card raises OnSlideinFinished.
 */
using UnityEngine;

public class UIMatchResult : MonoBehaviour {
    public bool ControlledByLocalPlayer { get; set; }

    [Header("Character")][Space(20)]
    public NetworkPlayerIDLabel labelCharacterName;
    public UILabel labelCPULevel;
    public UITexture textureProfileAvatarIcon;

    public UILabel labelPlacementNumber;
    public UILabel labelPlacementNumberTh;
    public UITexture playerAvatar;
    public GameObject characterNameParent;
    public GameObject placementParent;
    public GameObject scoreParent;
    public GameObject tierRankedParent;
    [Header("Vertical Position")]
    public Transform verticalMovement;
    public Transform posMin;
    public Transform posLastPlace;
    public Transform pos1stPlace;
    [Header("Rank Change")][Space(20)]
    public UIPlayerRankProfileAnimated uiPlayerRankProfileChange;
    public UIPlayerRankProfile uiPlayerRankProfileScore;
    [Header("Rewards")][Space(20)]
    public UIRewards uiRewards;
    [Header("Score")][Space(20)]
    public UILabel statsScoreName;
    public UILabel statsScoreNumber;
    public UILabel statsKillsNumber;
    public UILabel statsFallsNumber;
    [Header("Party Score")][Space(20)]
    public UILabel statsPartyScoreName;
    public UILabel statsPartyScoreNumber;
    //Audio
    public AudioClip flyInSound;
    public AudioClip buttonClickSound;

    /// <summary>
    /// placementNr is set by SetPlacementNumber and totalPlayerNr by InitResults. FlyIn reads both,
    /// so InitResults must run first.
    /// </summary>
    int placementNr;
    int totalPlayerNr;
    /// <summary>
    /// Makes OnSlideinFinished fire only once per InitResults call.
    /// </summary>
    bool introAnimDone = false;
    public bool StartPressed { get; private set; }
    Rewired.Player rewiredPlayer;
    Coroutine slideInCR;
    PlayerIndex playerIndex;

    [Header("Animation")][Space(20)]
    public float initialPosTime = 1;
    public float raiseSpeed = 2;
    float finalUIPositionY;
    /// <summary>
    /// Slide durations in seconds for first and last place. FlyIn interpolates between them.
    /// </summary>
    float timeToReach1stPlace = 1;
    float timeToReachLastPlace = 0.4f;
    float timeToReachFinalPosition = 1;

    public event System.Action OnSlideinFinished;

    public void InitResults(PlayerSetup pSetup, string playerName, string _characterName, string cpuLevel, int placement, int totalPlayers, PlayerStatistics statistics,
        PlayerIndex pIndex) {
        // Resetting this lets a reused card raise OnSlideinFinished again.
        introAnimDone = false;
        SetPlacementNumber(placement);
        SetAvatar(pIndex);

        totalPlayerNr = totalPlayers;
        verticalMovement.localPosition = posMin.localPosition;

        // An empty or null player name falls back to the character name.
        labelCharacterName.SetPlayerName(string.IsNullOrEmpty(playerName) ? _characterName : playerName, pSetup.VerifiedOnlineAccount);

        // A null cpuLevel marks a non-CPU player, and arcade sessions hide the label as well.
        if (cpuLevel != null && !ArcadeModeManager.PlayingArcadeModeInThisSession) {
            labelCPULevel.gameObject.SetActive(true);
            labelCPULevel.text = cpuLevel;
        } else {
            labelCPULevel.gameObject.SetActive(false);
        }

        // Party mode swaps the score, kills and falls rows for a single party-score row, whose
        // label and value come from the current game mode.
        if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party) {
            statsScoreNumber.transform.parent.gameObject.SetActive(false);
            statsFallsNumber.transform.parent.gameObject.SetActive(false);
            statsKillsNumber.transform.parent.gameObject.SetActive(false);
            statsPartyScoreName.transform.parent.gameObject.SetActive(true);
            statsPartyScoreName.text = Localization.Get(GameModeHandler.Instance.CurrentGameMode.GetPlayerScoreName());
            statsPartyScoreNumber.text = GameModeHandler.Instance.CurrentGameMode.GetPlayerScore(statistics);

        } else {
            statsPartyScoreName.transform.parent.gameObject.SetActive(false);
            statsScoreName.text = Localization.Get(GameModeHandler.Instance.CurrentGameMode.GetPlayerScoreName());
            statsScoreNumber.text = GameModeHandler.Instance.CurrentGameMode.GetPlayerScore(statistics);
            statsKillsNumber.text = statistics.playerStats.killCount.ToString();
            statsFallsNumber.text = statistics.playerStats.fallCount.ToString();
        }

        characterNameParent.gameObject.SetActive(true);
        // AI players get no rewards initialized, because rewards are built from the player's
        // progress.
        if (pSetup.ControlledBy != CharacterControllerType.AI) {
            uiRewards.InitRewards(pSetup.PlayerProgress, pSetup.CharacterId, _characterName, statistics);
        }
        Singleton<AudioManager>.Instance.PlaySound(flyInSound, null);
        playerIndex = pIndex;
        this.gameObject.SetActive(true);
    }

    void SetAvatar(PlayerIndex pIndex) {
        PlayerSetup p = Singleton<MenuSelections>.Instance.GetPlayerSetup(pIndex);
        // Only remote players in a started online session with an avatar asset show the avatar.
        // Everyone else has it hidden.
        if(Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && p.ControlledBy == CharacterControllerType.Remote && p.Avatar) {
            playerAvatar.mainTexture = p.Avatar.avatarTexture;
            playerAvatar.gameObject.SetActive(true);
        } else {
            playerAvatar.gameObject.SetActive(false);
        }
    }

    public void ShowRewards() {
        characterNameParent.gameObject.SetActive(false);
        uiRewards.ShowRewards();
        // Blurs this player on the win screen while rewards cover the card. HideRewards removes
        // the blur.
        BaseMenuController<InGameMenuController>.Instance.winScreen.BlurPlayer(playerIndex, true);
    }

    public void HideRewards() {
        characterNameParent.gameObject.SetActive(true);
        uiRewards.gameObject.SetActive(false);
        BaseMenuController<InGameMenuController>.Instance.winScreen.BlurPlayer(playerIndex, false);
    }

    public void ShowRanking(bool localPlayer) {
        if (localPlayer) {
            this.uiPlayerRankProfileChange.gameObject.SetActive(true);
        } else {
            this.uiPlayerRankProfileScore.gameObject.SetActive(true);
        }
    }

    public void HideRanking() {
        this.uiPlayerRankProfileChange.gameObject.SetActive(false);
        this.uiPlayerRankProfileScore.gameObject.SetActive(false);
    }

    public void FlyIn() {
        this.verticalMovement.localPosition = this.posMin.localPosition;
        // t = 1 - (placement-1)/(players-1) maps first place to 1 and last to 0. With 4 players
        // and placement 2, t = 0.667, so the card lands two-thirds of the way up and takes
        // lerp(0.4, 1, 0.667) = 0.8 s. totalPlayerNr must be above 1.
        finalUIPositionY = Mathf.Lerp(posLastPlace.localPosition.y, pos1stPlace.localPosition.y, (1 - (float)(placementNr - 1) / (float)(totalPlayerNr - 1)));
        timeToReachFinalPosition = Mathf.Lerp(timeToReachLastPlace, timeToReach1stPlace, (1 - (float)(placementNr - 1) / (float)(totalPlayerNr - 1)));
        // The handle is kept so SetFinalUIPosition can stop the slide early.
        slideInCR = StartCoroutine(FlyInUICR());
    }

    /// <summary>
    /// With false, nothing happens. With true, the card snaps to its final height and the placement
    /// panel is shown.
    /// </summary>
    public void ShowPlacement(bool setFinalUIPosition = true) {
        if (setFinalUIPosition) {
            SetFinalUIPosition();
            this.placementParent.gameObject.SetActive(true);
        }
    }

    public void ShowRematchNewOpponentStatus(string result) {
        // Reuses the CPU-level label to show the rematch or new-opponent status.
        labelCPULevel.gameObject.SetActive(true);
        labelCPULevel.text = result;
    }

    public void HidePlacement() {
        this.placementParent.gameObject.SetActive(false);
    }

    System.Collections.IEnumerator FlyInUICR() {
        // Waits half a second, then eases from the current height to the target as the remaining
        // time counts down to zero.
        yield return new WaitForSeconds(0.5f);
        float initialYPosition = this.verticalMovement.localPosition.y;
        float timer = timeToReachFinalPosition;
        while (timer > 0) {
            float currentYPosition = Mathf.Lerp(initialYPosition, finalUIPositionY, 1 - timer / timeToReachFinalPosition);

            this.verticalMovement.localPosition = new Vector3(0, currentYPosition, 0);
            timer -= Time.deltaTime;
            yield return null;
        }
        // The loop can end short of the exact target, so the last step snaps to it and raises the
        // finish event.
        SetFinalUIPosition();
    }

    void SetFinalUIPosition() {
        // Stops the slide if it is still running, whether called from a skip or from the
        // coroutine's own last step.
        if (slideInCR != null) {
            StopCoroutine(slideInCR);
            slideInCR = null;
        }
        this.verticalMovement.localPosition = new Vector3(0, this.finalUIPositionY, 0);
        // Only the first-place card raises the finish event, and only on its first snap after
        // InitResults.
        if(!introAnimDone && placementNr == 1) {
            EventHandlerExtensions.InvokeSafe(OnSlideinFinished);

        }
        introAnimDone = true;
    }

    public void ShowScore() {
        SetFinalUIPosition();
        this.scoreParent.SetActive(true);
        Singleton<AudioManager>.Instance.PlaySound(buttonClickSound, null);
    }

    public void HideScore() {
        this.scoreParent.SetActive(false);
    }

    public void ButtonReadyPress() {
        SetFinalUIPosition();
        Singleton<AudioManager>.Instance.PlaySound(buttonClickSound, null);
    }

    void SetPlacementNumber(int number) {
        placementNr = number;
        this.labelPlacementNumber.text = number.ToString();
        // Only 1, 2 and 3 get their own suffixes. Every other number, including 11 and 21, gets
        // the X_TH suffix.
        switch (number) {
            case 1:
                labelPlacementNumberTh.text = Localization.Get("X_ST");
                break;
            case 2:
                labelPlacementNumberTh.text = Localization.Get("X_ND");
                break;
            case 3:
                labelPlacementNumberTh.text = Localization.Get("X_RD");
                break;
            default:
                labelPlacementNumberTh.text = Localization.Get("X_TH");
                break;
        }
    }
}
