/*
 * Drives a pooled meteor's effects. StartFlying shows only the flight effect. Break stops the
 * flight emission, plays the ground or air explosion, and schedules a return to the object pool
 * after returnToPoolAfterSeconds of game time.
 */
using System.Collections;
using UnityEngine;

public class SpawnMeteor : MonoBehaviour
{
    public Transform Xform { get; set; }

    public FxActivator meteorParent;
    public FxActivator explodeParent;
    public FxActivator explodeAirParent;

    public float returnToPoolAfterSeconds = 3.0f;

    void Awake()
    {
        Xform = transform;
    }

    public void StartFlying()
    {
        meteorParent.gameObject.SetActive(true);
        explodeParent.gameObject.SetActive(false);
        explodeAirParent.gameObject.SetActive(false);

        meteorParent.Activate();
    }

    public void Break(bool inAir)
    {
        meteorParent.StopEmission();

        if (inAir)
        {
            explodeAirParent.gameObject.SetActive(true);
            explodeAirParent.Activate();
        }
        else
        {
            explodeParent.gameObject.SetActive(true);
            explodeParent.Activate();
        }

        // With no GameplayController, no return is scheduled, so the object stays out of the pool.
        if (GameplayController.Instance)
        {
            GameplayController.Instance.StartGameplayCoroutine(WaitAndReturnToPool());
        }
    }

    IEnumerator WaitAndReturnToPool()
    {
        yield return new WaitForGameTime(returnToPoolAfterSeconds);
        // Both explosion effects are stopped, whichever one played.
        explodeAirParent.StopEmission();
        explodeParent.StopEmission();
        ObjectPool.ReturnObject(gameObject);
    }
}
