/*
 * A ScriptableObject asset of development switches and tuning values, laid out in the inspector
 * with headers and spacing. The game reads it through GameplayController.DEBUG, as
 * TestUILabelLocalization does. Besides the serialized fields, it has a few computed members: two
 * fixed flags, EncryptSave, which mirrors encryptLocalProgress, and a guard for changes to local
 * progress that depends on one of the fixed flags.
 */
using System;
using UnityEngine;

[Serializable]
public class DebugInfo : ScriptableObject
{
	/// <summary>
	/// Unlike most switches here, it carries no RequiredBool attribute.
	/// </summary>
	public bool enabled;

	[RequiredBool(false)]
	public bool showFPS;

	[RequiredBool(false)]
	public bool debugUnlockAllItems;

	/// <summary>
	/// Header and Space only shape the inspector layout and have no effect at runtime.
	/// </summary>
	[Header("Skip Menus")]
	[Space(10f)]
	[RequiredBool(false)]
	public bool skipMenus;

	[RequiredBool(false)]
	public bool editorPauseMenu;

	public bool useNornerelPacoPunch;

	[RequiredBool(false)]
	public bool debugHitPlayer1;

	[Header("Character movement")]
	[Space(10f)]
	[RequiredBool(false)]
	public bool drawRayCasts;

	[RequiredBool(false)]
	public bool characterMovement;

	[RequiredBool(false)]
	public bool displayCharacterCollider;

	public float characterMovement_FixedMoveDistance;

	[RequiredBool(false)]
	public bool disablePlayersCollision;

	[Header("Replays")]
	[RequiredBool(false)]
	public bool ignoreReplayPositionsDesync;

	[RequiredBool(true)]
	public bool saveReplays;

	[RequiredBool(false)]
	public bool saveSpecialReplay;

	public int skipToFrame;

	public bool breakAfterSkip;

	[Header("Hits debug")]
	[Space(10f)]
	[RequiredBool(false)]
	public bool showHitInfo;

	[RequiredBool(false)]
	public bool showHitBoxes;

	[RequiredBool(false)]
	public bool enableHitTest;

	[RequiredBool(false)]
	public bool enableInvincibleColoring;

	[RequiredBool(false)]
	public bool showComboCount;

	[RequiredBool(false)]
	public bool debugMeteorCancel;

	/// <summary>
	/// Field initializers set values only for a new or reset asset, and a saved asset keeps its own
	/// serialized values.
	/// </summary>
	public float debugHitIntervalSeconds = 5f;

	/// <summary>
	/// By default this sits 20 units up the y axis.
	/// </summary>
	public Vector3 debugHitPosition = new Vector3(0f, 20f, 0f);

	/// <summary>
	/// Range turns this field into an inspector slider from 0 to 360.
	/// </summary>
	[Range(0f, 360f)]
	public float debugHitAngle = 270f;

	[Header("Logs")]
	[Space(10f)]
	[RequiredBool(false)]
	public bool enableDebugLogs;

	[Header("Input")]
	[RequiredBool(false)]
	public bool displayInput;

	[Header("AI")]
	[Space(10f)]
	[RequiredBool(false)]
	public bool debugAI300Damage;

	public bool debugAIDebugOnlyArcade;

	[RequiredBool(false)]
	public bool AIStressTest;

	public int AiStressTestLengthMinutes = 45;

	[Header("Sounds")]
	[Space(10f)]
	[RequiredBool(false)]
	public bool logSounds;

	[Header("UI")]
	[Space(10f)]
	[RequiredBool(true)]
	public bool skipIntros;

	[RequiredBool(false)]
	public bool hideGameplayMessages;

	[RequiredBool(true)]
	public bool disableAnnouncer;

	[RequiredBool(false)]
	public bool logInputFramesCount;

	[RequiredBool(false)]
	public bool showInput;

	[RequiredBool(false)]
	public bool showPlaceholderUIs;

	[RequiredBool(false)]
	public bool toggleLanguageFromKeyboard;

	[RequiredBool(false)]
	public bool testLocalizationShowUILocalizeErrors;

	[RequiredBool(false)]
	public bool showPartyModes;

	[RequiredBool(false)]
	public bool showSinglePlayerModes;

	[RequiredBool(false)]
	public bool alwaysShowEULA;

	public bool drawdummyPoint;

	public bool disableDemoIdleTimer;

	[RequiredBool(false)]
	public bool debugAssetBundles;

	[RequiredBool(false)]
	public bool preloadCharactersInMainMenu;

	[Header("Misc")]
	[Space(10f)]
	public bool skipWithGameplayFrameWhenPaused = true;

	[RequiredBool(true)]
	public bool encryptLocalProgress = true;

	public string customEncryptionKey;

	[RequiredBool(true)]
	public bool smoothAnimations = true;

	[RangeAttribute(2f, 10f)]
	public int inAvgDelay = 20;

	public int outAvgDelay = 20;

	/// <summary>
	/// Range limits the inspector slider to 0 through 1, with 0.1 by default.
	/// </summary>
	[RangeAttribute(0f, 1f)]
	public float packetLoss = 0.1f;

	[Header("GamePlay")]
	[RequiredBool(false)]
	public bool animationBlend;

	[RequiredBool(false)]
	public bool rankedModeUnlocked;

	[RequiredBool(false)]
	public bool BossRewards;

	[RequiredBool(false)]
	public bool disableParticles;

	[RequiredBool(false)]
	public bool overwriteCurrentSystemTimeFromStoreCheatingWindow;

	[RequiredBool(false)]
	public bool bakeShaderVariants;

	[Header("Game Modes")]
	[RequiredBool(false)]
	public bool debugPartyGameMode;

	public PartyGameMode debugPartyGameModeSelected;

	public bool debugSinglePlayerGameMode;

	public SinglePlayerModeType debugSinglePlayerGameModeSelected;

	[RequiredBool(false)]
	public bool debugSkipMenuTutorials;

	[RequiredBool(false)]
	public bool debugSkipMenuTutorialBeginner;

	[RequiredBool(false)]
	public bool debugSkipMenuPinataBreaker;

	[Header("Multiplayer")]
	[RequiredBool(false)]
	public bool sendPositionsEveryFrame;

	[RequiredBool(false)]
	public bool allowLAN;

	[RequiredBool(false)]
	public bool debugAllMessages;

	[RequiredBool(false)]
	public bool debugPingMessages;

	[RequiredBool(false)]
	public bool debugFrameInputsMessages;

	[Space(10f)]
	[RequiredBool(false)]
	public bool simulateConnectionLag;

	[Header("Brawlout Server")]
	[RequiredBool(false)]
	public bool logRequests;

	[RequiredBool(false)]
	public bool extraDebug;

	[RequiredBool(false)]
	public bool overwriteMatchmakingRegion;

	public MatchmakingRegion matchmakingRegion;

	[Header("Analytics")]
	[Space(10f)]
	[RequiredBool(true)]
	public bool liveAnalytics;

	[Header("Nintendo Switch")]
	[Space(10f)]
	[RequiredBool(true)]
	public bool switchReplayFFDWithStickBugFixed;

	[RequiredBool(false)]
	public bool switchForceSwitchFont;

	[Header("Xbox One")]
	[RequiredBool(false)]
	public bool hideOnlineFeatures;

	[RequiredBool(false)]
	public bool hideOnlineMatchmakingModes;

	[Header("Localization")]
	[RequiredBool(false)]
	public bool useLanguageChinese;

	/// <summary>
	/// It defaults to SystemLanguage.English for a new asset.
	/// </summary>
	public SystemLanguage editorSystemLanguage = SystemLanguage.English;

	/// <summary>
	/// It always returns true and does not read switchReplayFFDWithStickBugFixed.
	/// </summary>
	public bool IsReplayFFDWithStickBugFixedOnSwitch
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Being static, it reads the shared GameplayController.DEBUG instance rather than any given
	/// asset. Passing label.gameObject as context lets the console entry select that object.
	/// </summary>
	public static void TestUILabelLocalization(UILabel label)
	{
		if (GameplayController.DEBUG.testLocalizationShowUILocalizeErrors && label.GetComponent<UILocalize>() != null)
		{
			Debug.LogError("LOCALIZATION: UILabel has scene Auto Localization script, but you're changing it by code: " + label.gameObject.name + "   -   " + label.text, label.gameObject);
		}
	}

	/// <summary>
	/// A read-only view of encryptLocalProgress.
	/// </summary>
	public bool EncryptSave
	{
		get
		{
			return this.encryptLocalProgress;
		}
	}

	/// <summary>
	/// UseLocalPlayerProgress is fixed at false, so every call throws and the true return is never
	/// reached.
	/// </summary>
	public bool CanChangeLocalPlayerProgress()
	{
		if (UseLocalPlayerProgress)
		{
			return true;
		}
		throw new Exception("Not allowed to change local player progress!");
	}

	/// <summary>
	/// A constant false that CanChangeLocalPlayerProgress depends on.
	/// </summary>
	public bool UseLocalPlayerProgress
	{
		get
		{
			return false;
		}
	}
}
