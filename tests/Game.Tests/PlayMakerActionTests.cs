/*
 * Runs tutorial PlayMaker actions inside a real FSM against a hand-built HUD task tip. The
 * constructor wires the tip into a UIManager the way the UI scene does. Each test adds states to a
 * fresh FSM, one EngineLoop.Step starts it in its first state, and firing an event moves it on.
 * Every object made goes into _made so Dispose can destroy it.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TutorialFsmActionTests : IDisposable
{
	private readonly StoreWorld _world = new StoreWorld();
	private readonly List<GameObject> _made = new List<GameObject>();
	private readonly InGameTaskTip _tip;

	/// <summary>
	/// The tip root starts inactive while its child labels stay active, so the tests can see
	/// ShowTask turn the tip on and HideTask turn it off.
	/// </summary>
	public TutorialFsmActionTests()
	{
		EntryPoint.GLOBAL_CONFIG.uiOptions.fontsPerPlatform = ScriptableObject.CreateInstance<FontsPerPlatformHolder>();
		EntryPoint.GLOBAL_CONFIG.uiOptions.fontsPerPlatform.fonts = new NGUIFontPerPlatform[0];

		// The UI scene's HUD task tip, as the tutorial finds it through UIManager.
		_tip = Make("TaskTip", false).AddComponent<InGameTaskTip>();
		_tip.messageLabelWithFontsChanger = Make("Message", true).AddComponent<FontChangerByControlsSingleLabel>();
		_tip.messageLabelWithFontsChanger.label = _tip.messageLabelWithFontsChanger.gameObject.AddComponent<UILabel>();
		_tip.labelButtonsOnly = Make("ButtonsOnly", true).AddComponent<FontChangerByControlsSingleLabel>();
		_tip.labelDynamicFont = Make("Dynamic", true).AddComponent<UILabel>();
		GameObject bar = Make("Bar", true);
		_tip.progressBar = Make("Fill", true).AddComponent<ProgressBarHorseshoe>();
		_tip.progressBar.transform.SetParent(bar.transform, false);
		_tip.progressBar.progressFill = _tip.progressBar.gameObject.AddComponent<UITexture>();
		_tip.progressBackground = Make("Background", true);
		_tip.completedMarker = Make("Completed", true);
		_tip.progressBarTextCurrent = Make("Current", true).AddComponent<UILabel>();
		_tip.progressBarTextTotal = Make("Total", true).AddComponent<UILabel>();

		// Any earlier UIManager is destroyed. The new one is wired while its object is still
		// inactive; Unity runs Awake only on activation, so Awake sees the finished references.
		// The Step that follows lets it start.
		StoreWorld.DestroyAll(typeof(UIManager));
		GameObject ui = Make("UI", false);
		UIManager manager = ui.AddComponent<UIManager>();
		manager.pauseMenuManager = Make("PauseMenu", false).AddComponent<PauseMenuManager>();
		manager.uiGameplayManager = Make("Gameplay", false).AddComponent<UIGameplayManager>();
		manager.uiGameplayManager.taskTip = _tip;
		ui.SetActive(true);
		EngineLoop.Step();
	}

	public void Dispose()
	{
		foreach (GameObject go in _made)
		{
			Object.DestroyImmediate(go);
		}
		_world.Dispose();
	}

	private GameObject Make(string name, bool active)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		_made.Add(go);
		return go;
	}

	private PlayMakerFSM Fsm()
	{
		return Make("Tutorial", true).AddComponent<PlayMakerFSM>();
	}

	/// <summary>
	/// Fills every ShowTask field so none is null. The buttons-only text is empty, and both flags
	/// are left false.
	/// </summary>
	private static ShowTask Task(string message, string keyboardMessage, int current, int total)
	{
		return new ShowTask
		{
			message = new FsmString { Value = message },
			keyboadMessage = new FsmString { Value = keyboardMessage },
			buttonsOnlyString = new FsmString { Value = "" },
			currentProgress = new FsmInt { Value = current },
			totalProgress = new FsmInt { Value = total },
			completed = new FsmBool(),
			formatForButtonInput = new FsmBool(),
		};
	}

	/// <summary>
	/// Progress 3 of 4 shows as "3" and "/4", with a fill of 3 / 4 = 0.75. Firing NEXT enters the
	/// HideTask state, which deactivates the tip.
	/// </summary>
	[Fact]
	public void ATaskStepShowsItsTipWithProgressUntilTheNextStepHidesIt()
	{
		PlayMakerFSM fsm = Fsm();
		FsmEvent next = new FsmEvent("NEXT");
		fsm.Fsm.AddState("Move", Task("TUT_MOVE", null, 3, 4)).AddTransition(next, "Jump");
		fsm.Fsm.AddState("Jump", new HideTask());

		EngineLoop.Step();

		Assert.Equal("Move", fsm.Fsm.ActiveState.Name);
		Assert.True(_tip.gameObject.activeSelf);
		Assert.Equal("TUT_MOVE", _tip.messageLabelWithFontsChanger.label.text);
		Assert.Equal("3", _tip.progressBarTextCurrent.text);
		Assert.Equal("/4", _tip.progressBarTextTotal.text);
		Assert.Equal(0.75f, _tip.progressBar.progressFill.fillAmount, 4);
		Assert.False(_tip.completedMarker.activeSelf);
		Assert.False(_tip.labelButtonsOnly.gameObject.activeSelf);

		fsm.Fsm.Event(next);

		Assert.Equal("Jump", fsm.Fsm.ActiveState.Name);
		Assert.False(_tip.gameObject.activeSelf);
	}

	[Fact]
	public void AKeyboardPlayerGetsTheKeyboardTextAndATaskWithoutTotalHasNoBar()
	{
		// The main player is marked as not using a joystick, which makes ShowTask show
		// keyboadMessage instead of message.
		MenuSelections.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex).UsingJoystick = false;
		PlayMakerFSM fsm = Fsm();
		fsm.Fsm.AddState("Attack", Task("TUT_ATTACK", "TUT_ATTACK_KEYS", 0, 0));

		EngineLoop.Step();

		Assert.Equal("TUT_ATTACK_KEYS", _tip.messageLabelWithFontsChanger.label.text);
		// A total of 0 hides the bar's parent object, not just the fill.
		Assert.False(_tip.progressBar.transform.parent.gameObject.activeSelf);
		Assert.False(_tip.progressBackground.activeSelf);
	}

	/// <summary>
	/// The unknown ID does not stop the FSM: its state finishes, and FINISHED moves it to Half
	/// within the same step. A progress of 12 leaves the basic tutorial achievement open. A
	/// progress of 20 completes it, and the world's progress records the completion.
	/// </summary>
	[Fact]
	public void TutorialStepsRecordAchievementProgressAndAnUnknownOneIsPassedOver()
	{
		MasteryTitlesList.Init();
		AchievementsList.Init();
		PlatformPlayerData player = MenuSelections.Instance.MainPlayerSetup.platformData;
		AchievementBase tutorial = AchievementsList.GetAchievement("ACH_COMPLETE_BASIC_TUTORIAL");
		PlayMakerFSM fsm = Fsm();
		FsmEvent next = new FsmEvent("NEXT");
		fsm.Fsm.AddState("Unknown", Progress("ACH_NO_SUCH_THING", 3)).AddTransition(FsmEvent.Finished, "Half");
		fsm.Fsm.AddState("Half", Progress("ACH_COMPLETE_BASIC_TUTORIAL", 12)).AddTransition(next, "All");
		fsm.Fsm.AddState("All", Progress("ACH_COMPLETE_BASIC_TUTORIAL", 20));

		EngineLoop.Step();

		Assert.Equal("Half", fsm.Fsm.ActiveState.Name);
		Assert.Equal(12, tutorial.GetCurrentProgressCount(player));
		Assert.False(tutorial.IsCompleted(player));

		fsm.Fsm.Event(next);

		Assert.True(tutorial.IsCompleted(player));
		Assert.True(_world.Progress.Achievements["ACH_COMPLETE_BASIC_TUTORIAL"].completed);
	}

	private static FSMSetAchievementProgress Progress(string id, int progress)
	{
		return new FSMSetAchievementProgress
		{
			achievementID = new FsmString { Value = id },
			currentProgress = new FsmInt { Value = progress },
		};
	}
}
