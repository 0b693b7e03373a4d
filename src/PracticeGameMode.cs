/*
 * A classic-mode variant in which each controller gets one life, life markers are hidden after
 * character setup, and every fallout triggers a delayed respawn instead of the base fallout
 * handling.
 */
using UnityEngine;

public class PracticeGameMode : ClassicGameMode
{
    protected override void SetupCharacters()
    {
        base.SetupCharacters();

        UIManager.Instance.uiGameplayManager.HideLiveMarkers();
    }
    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);
        bcc.Lives = 1;
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        var bcc = d as BrawlerCharacterController;
        RespawnCharacterDelayed(bcc);
    }
   
}
