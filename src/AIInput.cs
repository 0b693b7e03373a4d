/*
 * Feeds AI-generated inputs into the player input pipeline in place of a device. Initialize maps
 * every InputButton to its input reference. Setup must run next, because it attaches the
 * PathfindingAgent and creates the FuzzyAI that DoInputUpdate calls without a null check. On each
 * input update, current inputs are shifted into last inputs and FuzzyAI supplies a new frame. That
 * frame is masked when input is disabled or movement is locked, and it is stored in a replay when
 * one is recording.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class AIInput : BaseInput
{
    public Dictionary<InputButton, RewiredInputReference> buttonToRewiredInputReference;

    FuzzyAI fuzzyAI;
    PathfindingAgent pathfindingAgent;

    AIController aiController;

    public PathfindingAgent PathFindingAgent
    {
        get { return pathfindingAgent; }
    }
    public FuzzyAI FuzzyAI
    {
        get { return fuzzyAI; }
    }

    public override void Initialize(Player p, NordevexInputCategory inputCategory)
    {
        base.Initialize(p, inputCategory);
        
        // The dictionary is rebuilt on every Initialize, so a repeated call replaces the earlier
        // map and Add cannot fail on a duplicate key.
        buttonToRewiredInputReference = new Dictionary<InputButton, RewiredInputReference>();

        foreach (InputButton button in System.Enum.GetValues(typeof(InputButton)))
        {
            buttonToRewiredInputReference.Add(button, GetInputReferenceByButton(button));
        }

    }

    public void Setup(AIController aiController, AIInfo aiInfo)
    {
        this.aiController = aiController;

        // An existing PathfindingAgent on the object is reused, and one is added only when none
        // exists, so repeated Setup calls don't stack components.
        pathfindingAgent = gameObject.GetComponent<PathfindingAgent>();

        if (pathfindingAgent == null)
        {
            pathfindingAgent = gameObject.AddComponent<PathfindingAgent>();
        }

        pathfindingAgent.Initialize(this);
        // Take-off time is the clip length divided by its playback speed; a 0.6 s clip played at
        // speed 1.5 gives 0.4 s.
        pathfindingAgent.SetTakeOffLength(aiController.Character.MovesHelper.BasicMoves.bm_takeOff.clip1.length / aiController.Character.MovesHelper.BasicMoves.bm_takeOff.clip1Speed);

        fuzzyAI = new FuzzyAI();
        fuzzyAI.Initialize(aiController, aiInfo);
    }

    public void ChangeBehaviour(AIBehavior newBehaviour)
    {
        fuzzyAI.ChangeBehaviour(newBehaviour);
    }

    public override bool GetButtonUp_Real(RewiredInputReference inputReference)
    {
        // AI input never reports a button release through this path.
        return false;
    }

    public override void DoUpdate()
    {

    }

    public override void DoInputUpdate(MatchReplay replay)
    {
        if (player.controller && player.controller.Character)
        {
            for (int i = 0; i < _currentInputs.Length; i++)
            {
                // The previous frame's inputs are copied before being overwritten, so they stay
                // available next to the new ones.
                _lastInputs[i] = _currentInputs[i];
            }

            //We don't need row data from the replay.
            if (replay == null || replay.IsRecording)
            {
                // While a replay is playing, the AI is not run and _currentInputs are not refilled
                // here, but they were still copied into _lastInputs above.
                fuzzyAI.DoInputUpdate();
                InputEvents[] inputResult = fuzzyAI.GetCurrentFrame();
                
                // Assumes the AI frame holds no more events than _currentInputs. Masked events are
                // reset rather than skipped, so a disabled or locked AI still writes neutral
                // inputs.
                for (int i = 0, max = inputResult.Length; i < max; i++)
                {
                    if (!Enabled || GameplayController.GAMEPLAY_CONFIG.lockMovements)
                    {
                        inputResult[i].Reset();
                    }
                    
                    _currentInputs[i] = inputResult[i];
                }

                // The array goes back to FuzzyAI's cache, so its contents are copied out first and
                // it must not be touched after this call.
                fuzzyAI.ReturnInputFrameToCache(inputResult);
            }
            
            if (replay != null && replay.IsRecording)
            {
                // Recorded after masking, so the replay stores the inputs the character actually
                // received, together with its position, under the player's index.
                replay.AddPlayerInputsAndPosition((int)player.index, _currentInputs, player.controller.Character.Movement.CurrentPosition);
            }
            

            UpdateInputUI();
        }
    }

    private BrawlerCharacter GetClosestTarget()
    {
        // Nearest is found by squared distance, which ranks the same as true distance without a
        // square root. On a tie the first controller found is kept, and null is returned when no
        // controller has a character.
        float closest = float.MaxValue;
        BrawlerCharacter target = null;
        foreach (BrawlerCharacterController bcc in GameplayController.Instance.CharacterControllers)
        {
            if (bcc != (Object)this && aiController.Character != null && bcc.Character != null && (aiController.Character.Movement.CurrentPosition - bcc.Character.Movement.CurrentPosition).sqrMagnitude < closest)
            {
                target = bcc.Character;
                closest = (aiController.Character.Movement.CurrentPosition - bcc.Character.Movement.CurrentPosition).sqrMagnitude;
            }
        }
        return target;
    }
}
