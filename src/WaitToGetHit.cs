/*
 * Counts qualifying hits on the victim. On every damage change it inspects the last hit's move and
 * requires its in-air flag to match inAir. For ground moves the sprinting condition must match
 * too. It then checks whether every listed input button appears in one of the move's input
 * sequences. Each matching sequence raises the counter and can update the task tip, and the action
 * finishes once hitCount is reached.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("InputFrame")]
public class WaitToGetHit : InputFrameFSMAction
{
    [RequiredField]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject victim;

    [RequiredField]
    [ArrayEditor(VariableType.Enum, "", 0, 0, 65536)]
    [ObjectType(typeof(InputButton))]
    public FsmArray moveInputs;

    [RequiredField]
    public FsmBool inAir;

    [HideTypeFilter]
    [ObjectType(typeof(ThreeStateBool))]
    public FsmEnum sprinting;

    [RequiredField]
    public FsmInt hitCount;

    [RequiredField]
    public FsmBool updateTask;

    int hitCounter;
    BrawlerCharacterController bcc;

    public override void InputOnEnter()
    {
        bcc = (BrawlerCharacterController)victim.Value;
        bcc.OnDamageChanged += Bcc_OnDamageChanged;
        hitCounter = 0;
    }

	public override void InputOnExit()
	{
        bcc.OnDamageChanged -= Bcc_OnDamageChanged;
    }

    void Bcc_OnDamageChanged(DamageReceiver arg1, int arg2)
	{
        // Damage changes without a recorded hit or an owning move are ignored.
        if(bcc.LastHit != null && bcc.LastHit.OwnerMove != null && bcc.LastHit.OwnerMove.executionConditions.inAir == inAir.Value)
		{
            // Sprinting is compared only for ground moves; air moves pass whatever the sprinting
            // setting is.
            if(bcc.LastHit.OwnerMove.executionConditions.inAir || bcc.LastHit.OwnerMove.executionConditions.sprinting == (ThreeStateBool)sprinting.Value)
			{
                // Every input sequence of the move is tested separately, so a move with two
                // matching sequences counts one hit twice.
                for(int i = 0; i < bcc.LastHit.OwnerMove.inputs.Length; i++)
				{
                    bool matchedAllInputs = true;
                    // An empty moveInputs leaves matchedAllInputs true, so any sequence matches.
                    for (int j = 0; j < moveInputs.Values.Length; j++)
					{
                        InputButton move = (InputButton)moveInputs.Values[j];
                        bool move_matched = false;
                        foreach(InputButton sequenceInput in bcc.LastHit.OwnerMove.inputs[i].buttonExecution)
						{
                            if(move == sequenceInput)
							{
                                move_matched = true;
                            }
                        }
                        if(!move_matched)
						{
                            matchedAllInputs = false;
                        }
                    }
                    if(matchedAllInputs)
					{
                        hitCounter++;
                        if(updateTask.Value)
						{
                            UIManager.Instance.uiGameplayManager.taskTip.SetProgress(hitCounter, hitCount.Value);
                        }
                        if(hitCounter >= hitCount.Value)
						{
                            bcc.OnDamageChanged -= Bcc_OnDamageChanged;
                            Finish();
                        }
                        
                    }                    
                }
			}
		}
    }
    
}
