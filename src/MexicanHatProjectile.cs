/*
 * Hat projectile. When frog_mexican throws it, it travels normally, slows to a stop, then homes
 * back to the thrower's custom1 body part and ends when it reaches it. Spawn converts the time
 * settings into frame counts. UpdatePosition picks one of three phases from _currentFrame, and
 * GetHitForceSign reverses knockback during the return. Its lifetime update is empty, so the life
 * timer never ends it.
 */
using UnityEngine;

public class MexicanHatProjectile : MexicanBaseProjectile
{
    int slowDownStartFrame;
    int slowDownEndFrame;
    int slowLengthFrame;
    
    Vector3 movementDirBeforeDirectionChange;
    float speedMagnitudeBeforeDirectionChange;
    float speed;

    public float slowDownStartAtTime = 1f;
    public float slowDownLength = 0.5f;

    public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
    {
        base.Spawn(projectile, owner, currentMove, position);

        // Seconds become frames. With InputDeltaTime at 1/60, the defaults give start 60, length
        // 30 and end 90.
        slowDownStartFrame = Mathf.RoundToInt(slowDownStartAtTime / GameplayController.InputDeltaTime);
        slowLengthFrame = Mathf.RoundToInt(slowDownLength / GameplayController.InputDeltaTime);

        slowDownEndFrame = slowDownStartFrame + slowLengthFrame;
    }

    protected override void UpdateProjectileLife()
    {
    }

    protected override void SpawnHitEnviromentFX(MoveCollisionInfo collisionInfo, float soundPitch)
    {
        SetThrowDirection(collisionInfo);
        base.SpawnHitEnviromentFX(collisionInfo, soundPitch);
    }

    protected override void UpdatePosition()
    {
        if(_currentFrame < slowDownStartFrame || !spawnedFromMex)
        {
            base.UpdatePosition();
        }
        else if (_currentFrame >= slowDownStartFrame && _currentFrame <= slowDownEndFrame)
        {
            // Direction and speed are captured once, on the first slow frame, and reused for the
            // slowdown and the return.
            if (_currentFrame == slowDownStartFrame)
            {
                movementDirBeforeDirectionChange = _movementForce.normalized;
                speedMagnitudeBeforeDirectionChange = _movementForce.magnitude;
            }

            // Speed falls linearly from the stored value to zero across the slow phase. With
            // defaults, frame 75 gives half speed.
            speed = Mathf.Lerp(speedMagnitudeBeforeDirectionChange, 0, (_currentFrame - slowDownStartFrame) / (float)slowLengthFrame);
            _movementForce = movementDirBeforeDirectionChange * speed;
            _desiredPosition = _currentPosition + _movementForce * GameplayController.InputDeltaTime;
        }
        else
        {
            // Speed is lerped from its current value toward the original speed with a growing t,
            // so the return speeds back up.
            speed = Mathf.Lerp(speed, speedMagnitudeBeforeDirectionChange, (_currentFrame - slowDownEndFrame) / (float)slowLengthFrame);


            Vector3 dir = _owner.HitBoxesScript.GetBodyPartPosition(BodyPart.custom1) - this.CurrentPosition;
            _movementForce = speed * dir.normalized;
            _desiredPosition = _currentPosition + _movementForce * GameplayController.InputDeltaTime;

            // Ends once within about 0.32 units of the body part (squared distance 0.1).
            if(dir.sqrMagnitude < 0.1f)
            {
                DeactivateProjectile(true);
            }
        }
    }

    public override float GetHitForceSign(BrawlerCharacter victim)
    {
        float hitSign = base.GetHitForceSign(victim);
        // After the slow phase the hat is flying back toward the thrower, so the knockback sign
        // flips.
        if(spawnedFromMex && _currentFrame > slowDownEndFrame)
        {
            hitSign *= -1;
        }
        return hitSign;
    }
}
