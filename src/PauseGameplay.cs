using HutongGames.PlayMaker;

/// <summary>
/// Pause the game by setting Time.timeScale to 0f/1f
/// </summary>
[ActionCategory("NOT Input Frame")]
public class PauseGameplay : FsmStateAction
{
    [RequiredField]
    public FsmBool pause;

    public override void OnEnter()
    {
        // The gameplay state and Time.timeScale are both set, so pausing stops gameplay frames and
        // Unity time alike.
        GameplayController.Instance.SetGameplayState( pause.Value ? GameplayState.Paused : GameplayState.Playing);
        UnityEngine.Time.timeScale = pause.Value ? 0f : 1f;
        Finish();
    }
}
