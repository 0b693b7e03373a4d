/*
 * Keeps an indicator for one character at the edge of the gameplay camera's view and shows a
 * close-up of that character. Show runs Init once, which parents the object under the gameplay UI
 * and gives followCamera its own render texture, then stores the target and calls UpdateDot.
 * UpdateDot does nothing until a target is set. Each call clamps the target into the view, maps
 * that point into UI space, turns the arrow toward the target and moves followCamera to film the
 * character into characterTexture.
 */
using System;
using UnityEngine;

public class RadarDot : MonoBehaviour {
    // Helper
    public GameObject radarUI;
    public UITexture spriteIcon;
    public UITexture characterTexture;
    public UITexture arrowIcon;
    public Transform arrowRotator;
    public Transform backGroundTexture;
    public Transform backGroundTextureChild;
    private RenderTexture _renderTexture;
    private Com.LuisPedroFonseca.ProCamera2D.ProCamera2D gameCamera;
    private Camera uiCamera;
    private Com.LuisPedroFonseca.ProCamera2D.CameraTarget target;
    private Transform xForm;
    public Camera followCamera;

    /// <summary>
    /// Margin in world units kept from each edge of the view. For a view 20 wide centered on x 0, x
    /// is clamped to -9.5 through 9.5.
    /// </summary>
    private const float offsetToShotRadar = 0.5f;

    // Properties
    private bool initialized;

    /// <summary>
    /// Init gives followCamera a 1 degree field of view and a 100 by 100 ARGB32 texture with a
    /// 24-bit depth buffer. UpdateDot later shows that texture in characterTexture.
    /// </summary>
    private void Init() {
        XForm = transform;
        XForm.parent = UIManager.Instance.uiGameplayManager.transform;
        XForm.localScale = Vector3.one;
        if (gameCamera == null) {
            gameCamera = GameplayController.Instance.ProCameraController;
        }
        if (uiCamera == null) {
            uiCamera = UIManager.Instance.UICamera;
        }
        initialized = true;

        // Camera custom setup
        followCamera.fieldOfView = 1f;
        followCamera.farClipPlane = 1000f;
        followCamera.renderingPath = RenderingPath.DeferredShading;
        _renderTexture = new RenderTexture(100, 100, 24, RenderTextureFormat.ARGB32);
        _renderTexture.Create();
        followCamera.targetTexture = _renderTexture;
    }

    public Transform XForm {
        get {
            if (xForm == null) {
                xForm = transform;
            }
            return xForm;
        }
        set { xForm = value; }
    }

    public void UpdateDot() {
        if (target != null && target.BrawlerCharacter && XForm) {
            if (target.BrawlerCharacter.enabled && target.TargetTransform.gameObject.activeInHierarchy) {
                Vector2 relativePosition = new Vector2();

                relativePosition.x = Mathf.Clamp(target.TargetTransform.position.x, (gameCamera.XForm.position.x - (gameCamera.CurrentCameraSize.x / 2f)) + offsetToShotRadar, (gameCamera.XForm.position.x + (gameCamera.CurrentCameraSize.x / 2f)) - offsetToShotRadar);
                // The target counts as below the view when its top (y plus TargetHeight) is at or
                // under the bottom edge, and as above when its feet are at or over the top edge.
                // Example: camera at y 0, view 10 high, a target 2 tall at y -8; its top at -6 is
                // under -5, so y becomes -4.5.
                if ((target.TargetTransform.position.y + target.TargetHeight) <= gameCamera.XForm.position.y - (gameCamera.CurrentCameraSize.y / 2f)) {
                    relativePosition.y = (gameCamera.XForm.position.y - (gameCamera.CurrentCameraSize.y / 2f)) + offsetToShotRadar;
                } else if (target.TargetTransform.position.y >= gameCamera.XForm.position.y + (gameCamera.CurrentCameraSize.y / 2f)) {
                    relativePosition.y = (gameCamera.XForm.position.y + (gameCamera.CurrentCameraSize.y / 2f)) - offsetToShotRadar;
                } else {
                    relativePosition.y = target.TargetTransform.position.y + target.TargetHeight / 2f;
                }
                // Final clamping of the values
                relativePosition.y = Mathf.Clamp(relativePosition.y, (gameCamera.XForm.position.y - (gameCamera.CurrentCameraSize.y / 2f)) + offsetToShotRadar, (gameCamera.XForm.position.y + (gameCamera.CurrentCameraSize.y / 2f)) - offsetToShotRadar);
                XForm.position = new Vector3(relativePosition.x, relativePosition.y, 0);
                // The clamped world point is projected to screen pixels with the game camera and
                // then back through the UI camera, so the dot covers the same screen spot.
                Vector3 worldToScreenPoint = gameCamera.GameCamera.WorldToScreenPoint(XForm.position);
                worldToScreenPoint = uiCamera.ScreenToWorldPoint(new Vector3((float)worldToScreenPoint.x, (float)worldToScreenPoint.y, 0f));
                XForm.position = new Vector3(worldToScreenPoint.x, worldToScreenPoint.y, 0);

                if (arrowRotator != null) {
                    Vector3 directionVector = target.TargetTransform.position + new Vector3(0, target.TargetHeight / 2f, 0) - new Vector3(relativePosition.x, relativePosition.y, 0);
                    float angleFromXAxis = Vector3.Angle(directionVector, Vector3.right);
                    // Vector3.Angle only returns 0 to 180, so downward directions are mirrored
                    // into a 0 to 360 counterclockwise angle. Straight down gives 90, which
                    // becomes 270.
                    if (directionVector.y < 0) {
                        angleFromXAxis = 360f - angleFromXAxis;
                    }
                    // Rotating by the difference from the current z angle sets the angle
                    // absolutely instead of adding to it.
                    arrowRotator.Rotate(0.0f, 0.0f, angleFromXAxis - arrowRotator.rotation.eulerAngles.z);
                }

                if (followCamera) {
                    Transform camTransform = followCamera.transform;
                    Vector3 newCamPosition = target.TargetTransform.position;
                    newCamPosition.y += (target.TargetHeight / 2f);
                    newCamPosition.z -= 150;
                    camTransform.position = newCamPosition;
                    characterTexture.mainTexture = _renderTexture;
                    backGroundTexture.transform.position = new Vector3(newCamPosition.x, newCamPosition.y, target.TargetTransform.position.z + 5);

                    Vector3 velocity = target.BrawlerCharacter.Movement.VelocityLastFrame;
                    float angleFromYAxis = Vector3.Angle(velocity, Vector3.right);
                    if (velocity.y < 0) {
                        angleFromYAxis = 360f - angleFromYAxis;
                    }
                    backGroundTexture.transform.Rotate(0.0f, 0.0f, angleFromYAxis - backGroundTexture.transform.rotation.eulerAngles.z);
                    // This y rotation is not set but added on every call, in proportion to
                    // vertical velocity. It therefore builds up until Show resets it.
                    backGroundTextureChild.transform.Rotate(0.0f, velocity.y * -1, 0.0f);
                }
            } else {
                Hide();
            }
        }
    }

    /// <summary>
    /// The follow camera renders only the background layer and the layer whose name is the player's
    /// index. Both background rotations restart at identity.
    /// </summary>
    public virtual void Show(Com.LuisPedroFonseca.ProCamera2D.CameraTarget cameraTarget) {
        if (!this.initialized) {
            this.Init();
        }
        this.target = cameraTarget;
        SetUpColors();
        // Show
        followCamera.cullingMask = LayerMask.GetMask("RadarDotBackGround", this.target.BrawlerCharacter.Player.index.ToString());
        backGroundTexture.gameObject.layer = (LayerMask.NameToLayer("RadarDotBackGround"));
        backGroundTextureChild.gameObject.layer = (LayerMask.NameToLayer("RadarDotBackGround"));
        backGroundTexture.transform.rotation = Quaternion.identity;
        backGroundTextureChild.transform.rotation = Quaternion.identity;
        if (radarUI) radarUI.SetActive(true);
        this.UpdateDot();

    }

    private void SetUpColors() {
        Color color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)target.BrawlerCharacter.Player.index);
        this.spriteIcon.color = color;
        if(arrowIcon != null) this.arrowIcon.color = color;
    }

    /// <summary>
    /// Only radarUI is deactivated and the target stays set, so a later UpdateDot still moves the
    /// dot.
    /// </summary>
    public virtual void Hide() {
        if (radarUI) radarUI.SetActive(false);
    }

    void OnDestroy() {
        if (_renderTexture) _renderTexture.Release();
        UnityEngine.Object.Destroy(_renderTexture);
    }
}
