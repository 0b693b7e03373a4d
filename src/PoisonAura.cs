/*
 * Poison effect that clings to one fighter and damages it over time, and that can be launched to
 * fly to the nearest fighter and attach to it on contact. On input frames, DoUpdate runs a
 * two-state machine: it applies the pose computed on the last input frame, then computes the next
 * one. Between input frames it smooths the position. SetTarget moves the aura and the UI markers,
 * then starts a coroutine that fades the old fighter out, rebinds the particle shapes, swaps the
 * extra material and fades back in. Initialize must run first, since it caches XForm and the
 * light's starting intensity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoisonAura : InputUpdateObject
{
    public GameObject characterEffectParent;
    public GameObject flyParent;
    public float speed = 10;
    public float turnSpeed = 5;
    public float explodeRange = 2;
    public ParticleSystem explodeParticleSystem;

    public AudioSource ProjectileAudioSource;

    public ParticleSystem[] particleSystems;

    public Light poisonLight;

    /// <summary>
    /// Time accumulated towards the next damage tick while the aura sits on a fighter.
    /// </summary>
    float counter;

    float lightOriginalIntensity;

    Coroutine playDelayedCoroutine;
    Coroutine delayedExplodeCoroutine;

    AuraState state = AuraState.OnCharacter;

    Vector3 desiredPosition;
    Vector3 currentPosition;
    Quaternion desiredRotation;
    Quaternion currentRotation;

    public BrawlerCharacter Target { get; set; }

    public Material PoisonMaterial { get; set; }

    public SoundEffect FlySound { get; set; }
    public SoundEffect ExplodeSound { get; set; }

    public Transform XForm { get; protected set; }

    enum AuraState
    {
        OnCharacter,
        SeekAndDestroy
    }

    public void SetTarget(BrawlerCharacter bc)
    {
        SetRotation(Quaternion.identity);
        SetPosition(bc.Movement.CurrentPosition);

        flyParent.SetActive(false);
        characterEffectParent.SetActive(true);

        state = AuraState.OnCharacter;

        counter = 0;

        if (bc.CharacterMaterialFX.characterReadyFxMeshes.Length > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }

            if (playDelayedCoroutine != null)
            {
                StopCoroutine(playDelayedCoroutine);
                playDelayedCoroutine = null;
            }

            // Target still holds the previous fighter here, since it is replaced only at the end,
            // so the coroutine receives both old and new fighters. Any earlier fade is stopped
            // first, so two fades never write the material and light at once.
            playDelayedCoroutine = StartCoroutine(StartEmittingDelayed(Target, bc));
            if (Target != null)
            {
                UIGameplayPlayerInfo playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)Target.Player.index];
                playerInfo.SetDamagePercent(Target.Controller.Damage);
                playerInfo.PoisonOnSign.SetActive(false);
            }
            if (bc != null)
            {
                UIGameplayPlayerInfo playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)bc.Player.index];
                playerInfo.labelPlayerDamagePercent.text = bc.Controller.Damage.ToString();
                playerInfo.SetDamageColor(Color.green, Color.cyan);
                playerInfo.PoisonOnSign.SetActive(true);
            }
        }
        else
        {
            // Without FX meshes, the particles and material stay where they are, but Target is
            // still switched below.
            Debug.LogError("characterReadyFxMeshes not set for: " + bc.ToString(), bc.gameObject);
        }

        Target = bc;
    }

    IEnumerator StartEmittingDelayed(BrawlerCharacter oldTarget, BrawlerCharacter newTarget)
    {
        float timer = 0;
        float fadeTime = 0.5f;
        float lightIntensity = poisonLight.intensity;
        float electricityIntesity = PoisonMaterial.GetFloat("_ElectricityStrenght");

        // A fade-out runs only when moving from a different fighter. On a first attach, or a
        // re-attach to the same fighter, intensity drops to zero at once instead.
        if (oldTarget != null && oldTarget != newTarget)
        {
            while (timer <= fadeTime)
            {
                // The Lerp fraction is elapsed time over 0.5 s; at 0.25 s both values are halfway
                // to zero.
                PoisonMaterial.SetFloat("_ElectricityStrenght", Mathf.Lerp(electricityIntesity, 0f, timer / fadeTime));
                poisonLight.intensity = Mathf.Lerp(lightIntensity, 0f, timer / fadeTime);
                timer += Time.deltaTime;

                yield return null;
            }

            // The aura may have left newTarget during the fade-out; then only the old fighter is cleared.
            if (Target != newTarget)
            {
                oldTarget.CharacterMaterialFX.RemoveMaterialFromAllCharacterMeshes(PoisonMaterial);
                playDelayedCoroutine = null;
                yield break;
            }
        }
        else
        {
            PoisonMaterial.SetFloat("_ElectricityStrenght", 0f);
            poisonLight.intensity = 0f;
        }

        // Only the first FX mesh is used; SetTarget checked that the array is non-empty before
        // starting this coroutine.
        SkinnedMeshRenderer smr = newTarget.CharacterMaterialFX.characterReadyFxMeshes[0];

        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i].shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
            {
                // ShapeModule is a struct handle whose setters write through to the particle
                // system, so assigning through this local copy does change it.
                ParticleSystem.ShapeModule shapeModule = particleSystems[i].shape;
                shapeModule.skinnedMeshRenderer = smr;
            }
            particleSystems[i].Play(false);
        }

        // The material moves only after the fade-out, so the old fighter keeps it until its glow
        // has faded.
        if (oldTarget != null && oldTarget != newTarget)
        {
            oldTarget.CharacterMaterialFX.RemoveMaterialFromAllCharacterMeshes(PoisonMaterial);
        }

        newTarget.CharacterMaterialFX.AddExtraMaterialOnAllCharacterMeshes(PoisonMaterial);

        timer = 0;
        lightIntensity = poisonLight.intensity;
        // Fade-in starts from the current values, which are near zero after either branch above,
        // and rises to 0.5 electricity and to the light intensity cached in Initialize.
        electricityIntesity = PoisonMaterial.GetFloat("_ElectricityStrenght");

        while (timer <= fadeTime)
        {
            PoisonMaterial.SetFloat("_ElectricityStrenght", Mathf.Lerp(electricityIntesity, 0.5f, timer / fadeTime));
            poisonLight.intensity = Mathf.Lerp(lightIntensity, lightOriginalIntensity, timer / fadeTime);
            timer += Time.deltaTime;
            yield return null;
        }

        // Cleared so that SetTarget does not try to stop a coroutine that has already finished.
        playDelayedCoroutine = null;
    }

    public void RemoveFromTarget()
    {
        // Unity's object truth test, so a destroyed fighter counts as no target.
        if (Target)
        {
            UIGameplayPlayerInfo playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)Target.Player.index];
            playerInfo.SetDamagePercent(Target.Controller.Damage);
            playerInfo.PoisonOnSign.SetActive(false);

            Target.CharacterMaterialFX.RemoveMaterialFromAllCharacterMeshes(PoisonMaterial);

            // Skinned-mesh shapes drop the old fighter's mesh, so the particles stop referencing
            // it.
            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (particleSystems[i].shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                {
                    ParticleSystem.ShapeModule shapeModule = particleSystems[i].shape;
                    shapeModule.skinnedMeshRenderer = null;
                }
            }

            Target = null;
        }
    }

    internal void SeekAndDestroy()
    {
        // The fly sound loops until Explode turns looping off.
        ProjectileAudioSource.loop = true;
        Singleton<AudioManager>.Instance.PlaySound(FlySound, ProjectileAudioSource);
        RemoveFromTarget();

        flyParent.SetActive(true);
        characterEffectParent.SetActive(false);

        state = AuraState.SeekAndDestroy;

        BrawlerCharacter newTarget = GetFlightTarget();
        if (newTarget)
        {
            // At launch the aura points straight at the nearest fighter's root, and Fly then turns
            // gradually from this heading. Without an eligible fighter, the current heading is
            // kept.
            SetRotation(Quaternion.LookRotation(newTarget.HitBoxesScript.GetBodyPartPosition(BodyPart.root) - currentPosition));
        }
    }

    void Fly()
    {
        BrawlerCharacter target = GetFlightTarget();
        // Without an eligible fighter, the aura heads for the level's meteor spawn position and
        // cannot explode.
        Vector3 targetPos = Singleton<MenuSelections>.Instance.CurrentLevel.meteorSpawnPosition;

        if (target != null)
        {
            targetPos = target.HitBoxesScript.GetBodyPartPosition(BodyPart.root);
            float sqrDist = (targetPos - currentPosition).sqrMagnitude;

            // Compared as squared values: with explodeRange 2 the limit is 4, so a root 1.5 away
            // (2.25) triggers Explode.
            if (sqrDist < explodeRange * explodeRange)
            {
                Explode(target);
                return;
            }
        }

        // Each input frame, the heading turns a fraction InputDeltaTime * turnSpeed of the way
        // towards the target; with a step of 0.02 and turnSpeed 5 that fraction is 0.1. Movement
        // follows the current heading, not the new one, at speed units per second.
        desiredRotation = Quaternion.Lerp(currentRotation, Quaternion.LookRotation(targetPos - currentPosition), GameplayController.InputDeltaTime * turnSpeed);
        desiredPosition = currentPosition + currentRotation * Vector3.forward * speed * GameplayController.InputDeltaTime;
    }

    void Explode(BrawlerCharacter newTarget)
    {
        ProjectileAudioSource.loop = false;
        Singleton<AudioManager>.Instance.PlaySound(ExplodeSound, ProjectileAudioSource);

        explodeParticleSystem.gameObject.SetActive(true);
        explodeParticleSystem.Play(true);

        // Attaching sets the state back to OnCharacter, so Fly stops from the next input frame.
        SetTarget(newTarget);

        // Restarting the timer means an explosion within a second of another keeps the effect
        // visible for a full second after the latest one.
        if (delayedExplodeCoroutine != null)
        {
            StopCoroutine(delayedExplodeCoroutine);
            delayedExplodeCoroutine = null;
        }

        delayedExplodeCoroutine = StartCoroutine(DelayedExplodeCR());
    }

    IEnumerator DelayedExplodeCR()
    {
        yield return new WaitForSeconds(1.0f);
        explodeParticleSystem.gameObject.SetActive(false);
        delayedExplodeCoroutine = null;
    }

    BrawlerCharacter GetFlightTarget()
    {
        float closest = float.MaxValue;
        BrawlerCharacter target = null;

        for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
        {
            BrawlerCharacterController check = GameplayController.Instance.CharacterControllers[i];
            // Missing, disabled or in-meteor fighters are skipped. The first eligible fighter is
            // taken whatever its distance, and later ones replace it only with a strictly smaller
            // squared distance; null is returned if none qualify.
            if (check.Character && check.Character.enabled && !check.Character.BehaviourState.InMeteor)
            {
                float sqrDist = (currentPosition - check.Character.HitBoxesScript.GetBodyPartPosition(BodyPart.root)).sqrMagnitude;
                if (target == null || sqrDist < closest)
                {
                    target = check.Character;
                    closest = sqrDist;
                }
            }
        }
        return target;
    }

    public override void DoUpdate(float deltaTime, bool inputFrame)
    {
        if (inputFrame)
        {
            // Values computed on the previous input frame are applied before new ones are
            // computed, so the shown pose trails the logic by one input frame.
            XForm.position = currentPosition = desiredPosition;
            XForm.rotation = currentRotation = desiredRotation;

            switch (state)
            {
                case AuraState.OnCharacter:
                    if (Target)
                    {
                        SetPosition(Target.Movement.CurrentPosition);
                        SetRotation(Quaternion.identity);

                        // Once damage reaches 300, no more is dealt and visibility is left as it
                        // was.
                        if (Target.Controller.Damage < 300)
                        {
                            if (!Target.BehaviourState.InMeteor)
                            {
                                counter += GameplayController.InputDeltaTime;

                                // With an input step of 0.02, the counter reaches 0.06 on the
                                // third frame, deals 1 damage and carries 0.01 over, which keeps a
                                // 0.05 s rhythm; at most one tick happens per frame.
                                if (counter > 0.05f)
                                {
                                    counter -= 0.05f;

                                    Target.Controller.ApplyDamage(1);
                                }
                                gameObject.SetActive(true);
                            }
                            else
                            {
                                // The aura is hidden while the fighter is in a meteor, and damage
                                // pauses too.
                                gameObject.SetActive(false);
                            }
                        }
                    }
                    break;

                case AuraState.SeekAndDestroy:
                    Fly();
                    break;
            }
        }
        else
        {
            // Between input frames only the position is smoothed, from current towards desired;
            // rotation keeps its last input-frame value.
            transform.position = GameplayController.Instance.SmoothPosition(currentPosition, desiredPosition);
        }
    }

    public override void Initialize()
    {
        XForm = transform;
        lightOriginalIntensity = poisonLight.intensity;
    }

    public void SetPosition(Vector3 position)
    {
        // Writing both the transform and desiredPosition stops the next input frame from snapping
        // the aura back to an older position.
        XForm.position = desiredPosition = position;
    }

    public void SetRotation(Quaternion rotation)
    {
        XForm.rotation = desiredRotation = rotation;
    }
}
