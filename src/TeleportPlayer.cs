/*
 * Moves a character to a target object's position as soon as its character object is active in the
 * hierarchy, checking on enter and then on every input update until it succeeds.
 */
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class TeleportPlayer : InputFrameFSMAction
{
    [RequiredField]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject player;

    [RequiredField]
    public FsmGameObject teleportTarget;

    private BrawlerCharacterController bcc;

    public override void InputOnEnter()
    {
        
        bcc = (BrawlerCharacterController)player.Value;
        
        // If the character is inactive the action keeps running, and InputOnUpdate retries with
        // the cached bcc.
        if(bcc.Character.gameObject.activeInHierarchy)
        {
            bcc.Character.Movement.SetPosition(teleportTarget.Value.transform.position);
            Finish();
        }
    }

    public override void InputOnUpdate()
    {
        if(bcc.Character.gameObject.activeInHierarchy)
        {
            bcc.Character.Movement.SetPosition(teleportTarget.Value.transform.position);
            Finish();
        }
    }
}
