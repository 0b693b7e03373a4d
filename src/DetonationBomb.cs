/*
 * Runs a timed bomb owned by one character. Initialize arms it and shows only the owner's colour
 * slot of the effects, and each DoInputUpdate call then counts the lifetime down by the gameplay
 * input delta. Shortly before zero the range indicator appears. At zero, every enabled character
 * whose hitboxes touch the bomb's hurt box takes damage and knockback scaled by its distance from
 * the bomb centre. About one second later the bomb removes itself from the game mode and returns
 * to the object pool; Initialize must run first, since it builds the hurt box list the collision
 * test reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DetonationBomb : MonoBehaviour
{
    public Hit hit;
    public HurtBox hurtbox;
    public int maxDamage;
    public int minDamage;
    public float minKnockBackMagnitude;
    public float maxKnockBackMagnitude;
    /// <summary>
    /// Built from hurtbox in Initialize; its Position is only set there, to the bomb's position at
    /// arming time.
    /// </summary>
    HurtBoxInstance _hurtBoxInstance;
    public GameObject explosionFX;
    public GameObject[] activeFX;
    public GameObject[] explosionRangeFX;
    public float rangeFXShowTimeBeforeExplosion;
    float _lifeTime;
    bool _deactivated;
    DetonationZoneGameMode _gameMode;
    BrawlerCharacter _character;
    float _customHitAngleThreshold;

    /// <summary>
    /// Latch so the range indicator is switched on once per arming, not on every frame below the
    /// threshold.
    /// </summary>
    bool _rangeFXShowed;

    List<HurtBoxInstance> _hurtBoxList;

    public void Initialize(DetonationZoneGameMode gameMode, float lifeTime, BrawlerCharacter character,float customHitAngleThreshold)
    {
        _customHitAngleThreshold = customHitAngleThreshold;
        _lifeTime = lifeTime;
        _character = character;

        // The effect arrays are indexed by player index and need at least four entries; only the
        // owner's slot parent is turned on and the others are hidden.
        for (int i = 0; i < 4; i++)
        {
            bool active = (int)_character.Player.index == i;
            activeFX[i].transform.parent.gameObject.SetActive(active);
            explosionRangeFX[i].transform.parent.gameObject.SetActive(active);
        }

        activeFX[(int)_character.Player.index].SetActive(true);
        explosionRangeFX[(int)_character.Player.index].SetActive(false);
        explosionFX.SetActive(false);

        _gameMode = gameMode;
        _hurtBoxInstance = new HurtBoxInstance(hurtbox);
        gameObject.SetActive(true);
        // Single-element list because the collision test takes a list of hurt boxes.
        _hurtBoxList = new List<HurtBoxInstance>() { _hurtBoxInstance };
        _deactivated = false;
        _hurtBoxInstance.Position = transform.position;
        _rangeFXShowed = false;
    }

    public void DoInputUpdate()
    {
        // Set after the explosion, so later calls do nothing while the delayed deactivation runs.
        if (_deactivated)
        {
            return;
        }

        _lifeTime -= GameplayController.InputDeltaTime;
        if(_lifeTime < rangeFXShowTimeBeforeExplosion && !_rangeFXShowed)
        {
            _rangeFXShowed = true;
            explosionRangeFX[(int)_character.Player.index].SetActive(true);
        }
        if (_lifeTime < 0)
        {
            explosionFX.SetActive(true);
            activeFX[(int)_character.Player.index].SetActive(false);

            // The owner is included; characters are skipped only when disabled or in the meteor
            // state.
            for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
            {
                BrawlerCharacter character = GameplayController.Instance.CharacterControllers[i].Character;

                if (!character.enabled || character.BehaviourState.InMeteor)
                {
                    continue;
                }

                MoveCollisionInfo collisionInfo = HitBoxesScript.TestCollision(character.HitBoxesScript.hitBoxes, _hurtBoxList, HitConfirmType.Hit);
                if (collisionInfo != null)
                {
                    hit.baseDamage = minDamage;
                    hit.maxDamage = maxDamage;

                    Vector3 pointOfImpact = collisionInfo.position;
                    float distance = Vector3.Distance(transform.position, pointOfImpact);

                    // Linear falloff from the centre: with radius 2 and distance 0.5,
                    // damagePercent is 0.75, so with minDamage 10 and maxDamage 30 the hit deals
                    // 10 + 20 × 0.75 = 25, and at a distance equal to the radius it deals
                    // minDamage.
                    float damagePercent = 1 - distance / hurtbox.radius;

                    if (damagePercent > 1)
                    {
                        damagePercent = 1;
                    }

                    // baseDamage and maxDamage get the same scaled value, and knockback is scaled
                    // by the same factor.
                    hit.baseDamage = hit.maxDamage = minDamage + (maxDamage - minDamage) * damagePercent;
                    float knockBackMagnitude = minKnockBackMagnitude + (maxKnockBackMagnitude - minKnockBackMagnitude) * damagePercent;


                    // Impacts farther out than the threshold are pushed straight away from the
                    // bomb, with x flipped when the character's direction sign is negative; closer
                    // impacts use the fixed directions from GetPredefiniedHitDirection.
                    if (_customHitAngleThreshold < distance)
                    {
                        hit.knockbackForce.direction = (pointOfImpact - transform.position).normalized;
                        if (character.DirectionSign < 0)
                        {
                            hit.knockbackForce.direction = new Vector2(hit.knockbackForce.direction.x * -1, hit.knockbackForce.direction.y);
                        }
                    }
                    else
                    {
                        hit.knockbackForce.direction = GetPredefiniedHitDirection(distance, pointOfImpact.x, pointOfImpact.y, transform.position.x, transform.position.y);
                    }


                    // A zero direction falls back to straight up, so the knockback always has a
                    // direction.
                    if (hit.knockbackForce.direction == Vector2.zero)
                    {
                        hit.knockbackForce.direction = new Vector2(0, 1);
                    }

                    hit.knockbackForce.magnitude = knockBackMagnitude;
                    hit.knockbackForce.maxMagnitude = knockBackMagnitude;




                    character.Controller.GetHit(hit, collisionInfo, _character, null);
                    // After GetHit, the hit is recorded against the bomb's owner as a
                    // non-character hit and the opponent field is cleared.
                    character.Controller._lastOpponentHitBy = null;
                    character.Controller.lastNonCharacterHitOwner = _character;
                }
            }
            activeFX[(int)_character.Player.index].SetActive(false);
            explosionFX.SetActive(true);
            _gameMode.PlayExplodeSoundEffect(transform);
            // Deactivation is delayed so the explosion effect can play before the object is
            // pooled.
            GameplayController.Instance.StartGameplayCoroutine(DealyedDeativate());
            _deactivated = true;
        }
    }

    /// <summary>
    /// Within half the threshold the push is almost vertical, leaning 0.15 toward the character's
    /// side; otherwise it is a 0.5, 0.5 diagonal pointing from the bomb toward the character. With
    /// threshold 2, an impact at distance 0.8 left of the bomb gives (-0.15, 1), and one at 1.5
    /// below and right gives (0.5, -0.5).
    /// </summary>
    Vector2 GetPredefiniedHitDirection(float distance, float charX, float charY, float bombX, float bombY)
    {
        float x = 0;
        float y = 0;

        if(distance < (_customHitAngleThreshold * 0.5f))
        {
            if(charX < bombX)
            {
                return new Vector2(-0.15f, 1);
            }
            else if(charX > bombX)
            {
                return new Vector2(0.15f, 1);
            }
            else
            {
                return new Vector2(0, 1);
            }
        }

        x = 0.5f * (charX < bombX ? -1 : 1);
        y = 0.5f * (charY < bombY ? -1 : 1);

        return new Vector2(x, y);
    }

    /// <summary>
    /// Steps one gameplay frame at a time until about one second of input delta has built up. It
    /// then unregisters the bomb and pools its object, but only if that object still exists.
    /// </summary>
    IEnumerator DealyedDeativate()
    {
        float flyTimer = 0;
        while (flyTimer < 1)
        {
            flyTimer += GameplayController.InputDeltaTime;
            yield return new WaitForGameplayFrames(1);
        }
        _gameMode.RemoveBomb(this);
        if (this.gameObject)
        {
            ObjectPool.ReturnObject(gameObject);
        }
    }
}
