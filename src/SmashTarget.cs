/*
 * Pooled target for the smash-target mode. It arms after a delay, then each input frame tests its
 * single hit box against every fighter's active hurt boxes and reports the first hit to the game
 * mode. A hit hides the target and shows the smashed effect. After about one second of gameplay
 * time, the target deactivates and returns to the object pool.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SmashTarget : FallingObject
{
    public HurtBox hurtBox;
    public HitBox hitBox;

    HitBox[] hitBoxArray;

    List<HurtBoxInstance> hurtBoxList;
    HurtBoxInstance hurtBoxInstance;

    public int positionID;

    public GameObject smashedEffect;
    public GameObject smashTarget;

    const float activateTimeout = 1.5f;
    float activateTimer;
    bool activating = false;

    SmashTargetGameMode gameMode;

    public void Initialize(SmashTargetGameMode stGM, int posID)
    {
        Initialize();

        // A target with a position ID of 0 or more waits 1.5 s before it can be hit. A negative ID
        // gets 0, which ends arming on the first update, but such a target must also have landed
        // (InAir false) before it can be hit.
        activateTimer = (posID >= 0) ? activateTimeout : 0;
        activating = true;
        gameMode = stGM;

        positionID = posID;

        hurtBoxInstance = new HurtBoxInstance(hurtBox);

        hitBoxArray = new HitBox[] { hitBox };
        hurtBoxList = new List<HurtBoxInstance> { hurtBoxInstance };

        smashTarget.SetActive(true);
        smashedEffect.SetActive(false);

        gameObject.SetActive(true);
    }
    public override void DoInputUpdate()
    {
        if (GameModeHandler.Instance.GameplayEnded)
        {
            return;
        }

        if (activating)
        {
            activateTimer -= GameplayController.InputDeltaTime;
            if (activateTimer <= 0)
            {
                activating = false;
            }
        }

        // Only the first fighter that collides in list order scores. The return stops more than
        // one hit being reported in the same frame. A smashed target scores no more while it waits
        // to go back to the pool.
        if (!activating && smashTarget.activeSelf && (positionID >=0 || !InAir))
        {
            for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
            {
                BrawlerCharacter chara = GameplayController.Instance.CharacterControllers[i].Character;

                if (chara.enabled)
                {
                    MoveCollisionInfo info = HitBoxesScript.TestCollision(hitBoxArray, chara.HitBoxesScript.activeHurtBoxes, HitConfirmType.Hit);

                    if (info != null)
                    {
                        FlyToPlayer(chara);
                        return;
                    }
                }
            }
        }
    }

    void FlyToPlayer(BrawlerCharacter bc)
    {
        // The game mode is told about the hit before the visuals change, and the position ID is
        // passed through unchanged.
        gameMode.TargetHit(this, bc, positionID);

        MovingPlatformOn = null;

        smashTarget.SetActive(false);
        smashedEffect.SetActive(true);

        GameplayController.Instance.StartGameplayCoroutine(DealyedDeativate(bc));
    }

    IEnumerator DealyedDeativate(BrawlerCharacter bc)
    {
        float flyTimer = 0;

        // Gameplay time is counted one gameplay frame at a time; with an input step of 0.02 the
        // wait takes 50 frames.
        while (flyTimer < 1.0f)
        {
            flyTimer += GameplayController.InputDeltaTime;
            yield return new WaitForGameplayFrames(1);
        }

        gameObject.SetActive(false);
        ObjectPool.ReturnObject(gameObject);
    }
}
