/*
 * Runs a staged sequence. After three seconds it hides the UI camera, removes every non-hawk
 * character from the camera targets with debug damage forced to 80, and subscribes to the hawk's
 * damage changes. Once the hawk's accumulated damage passes a threshold it unsubscribes and waits
 * signFallDelay. It then clears all camera targets, eases the camera toward a fixed pose, plays
 * the sign animation and shakes the camera. The fade, the animation and HitOtherPlayersDelayedCR
 * start in the same frame from WaitForSignFall.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class TrailerController : MonoBehaviour
{
    public PlayerIndex hawkIndex;
    public int damageChangeToWaitFor;
    public float cameraFadeTime = .5f;
    public float cameraShakeDelay = .3f;
    public float applyDamageDelay = .3f;
    public float signFallDelay;
    public Vector2 cameraShakeForce;
    public Animation signFallAnim;
    public Transform cameraFixPositionTrans;
    public int hawkAttackMoveIndex = 3;
    private float damageAccumulation;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(3f);
        UIManager.Instance.UICamera.gameObject.SetActive(false);
        // The loop runs over a copy, so targets removed inside it don't change the collection
        // being iterated.
        List<CameraTarget> cameraTargets = new List<CameraTarget>(GameplayController.Instance.ProCameraController.CameraTargets);
        for (int i = 0; i < cameraTargets.Count; i++)
        {
            if (cameraTargets[i].BrawlerCharacter.Controller.Player.index != hawkIndex)
            {
                GameplayController.Instance.ProCameraController.RemoveCameraTarget(cameraTargets[i].TargetTransform, 0);
                cameraTargets[i].BrawlerCharacter.Controller.DebugDamage = 80;
                cameraTargets[i].BrawlerCharacter.Controller.UseDebugDamage = true;
            }
            else
            {
                cameraTargets[i].BrawlerCharacter.Controller.OnDamageChanged += OnHawkDamageChanged;
                // Reset on subscription, so only damage received from this point on counts.
                damageAccumulation = 0;
            }
        }
    }

    private void OnHawkDamageChanged(DamageReceiver dr, int damage)
    {
        damageAccumulation += damage;
        // The comparison is strict: with a threshold of 50, a total of exactly 50 does not
        // trigger, but 51 does.
        if (damageAccumulation > damageChangeToWaitFor)
        {
            StartCoroutine(WaitForSignFall());
            // Unsubscribing here stops later damage from starting the sequence again.
            dr.OnDamageChanged -= OnHawkDamageChanged;
        }
    }

    private IEnumerator WaitForSignFall()
    {
        yield return new WaitForSeconds(signFallDelay);
        List<CameraTarget> cameraTargets = new List<CameraTarget>(GameplayController.Instance.ProCameraController.CameraTargets);
        for (int i = 0; i < cameraTargets.Count; i++)
        {
            GameplayController.Instance.ProCameraController.RemoveCameraTarget(cameraTargets[i].TargetTransform, 0);
        }
        StartCoroutine(CameraFade());
        signFallAnim.Play();
        StartCoroutine(HitOtherPlayersDelayedCR());

        // The shake follows cameraShakeDelay seconds after the fade and the animation begin.
        yield return new WaitForSeconds(cameraShakeDelay);
        GameplayController.Instance.ShakeCamera(cameraShakeForce, true);
    }

    private IEnumerator CameraFade()
    {
        float timer = 0;
        while (timer < cameraFadeTime)
        {
            // Each frame lerps from the camera's current pose rather than its starting one, with t
            // = timer / cameraFadeTime rising toward 1; rotation is applied to the camera's
            // parent.
            GameplayController.Instance.ProCameraController.XForm.localPosition = Vector3.Lerp(GameplayController.Instance.ProCameraController.XForm.localPosition, cameraFixPositionTrans.localPosition, (timer / cameraFadeTime));
            GameplayController.Instance.ProCameraController.XForm.parent.localRotation = Quaternion.Lerp(GameplayController.Instance.ProCameraController.XForm.parent.localRotation, cameraFixPositionTrans.localRotation, (timer / cameraFadeTime));
            timer += Time.deltaTime;
            yield return null;
        }
    }


    private IEnumerator HitOtherPlayersDelayedCR()
    {
        yield return new WaitForSeconds(applyDamageDelay);
        // FirstOrDefault gives the first controller whose player uses hawkIndex, or null if there
        // is none.
        BrawlerCharacterController hawkController = GameplayController.Instance.CharacterControllers.Where<BrawlerCharacterController>(x => x.Player.index == hawkIndex).FirstOrDefault();
        foreach (BrawlerCharacterController controller in GameplayController.Instance.CharacterControllers)
        {
            // Only the Player2 controller is matched; for it, the first hit of the hawk's move at
            // hawkAttackMoveIndex has its OwnerMove set to that move.
            if (controller.Player.index == PlayerIndex.Player2)
            {
                MoveInfo moveInfo = hawkController.Character.MovesHelper.Moves[hawkAttackMoveIndex];
                Hit hit = moveInfo.hits[0];
                hit.OwnerMove = moveInfo;
            }
        }
    }
}
