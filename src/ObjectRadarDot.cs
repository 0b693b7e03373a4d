/*
 * Places a UI marker at the edge of the screen, pointing toward a target that lies outside the
 * gameplay camera's view, and hides it while the target is in view or inactive. Show stores the
 * target and its size, runs Init once to reparent the marker under the gameplay UI and cache both
 * cameras, then calls UpdateDot, which must keep being called to follow the target.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class ObjectRadarDot : MonoBehaviour
{
	public GameObject radarUI;

	public UITexture arrowIcon;

    public Transform arrowRotator;

	private ProCamera2D gameCamera;
	private Camera uiCamera;
	private Transform target;
	private float targetHeight;
	private float targetWidth;
	private Transform xForm;
	/// <summary>
	/// World-unit inset from the camera edges, so the marker sits just inside the view rather than
	/// on its border.
	/// </summary>
	private const float offsetToShotRadar = 0.25f;
	private bool initialized;

	private void Init ()
	{
		XForm = transform;
		XForm.parent = UIManager.Instance.uiGameplayManager.transform;
		XForm.localScale = Vector3.one;
		if (gameCamera == null)
			gameCamera = GameplayController.Instance.ProCameraController;
		if (uiCamera == null)
			uiCamera = UIManager.Instance.UICamera;
		initialized = true;
	}

	public Transform XForm {
		get {
			if (xForm == null)
				xForm = transform;
			return xForm;
		}
		set {
			xForm = value;
		}
	}

	/// <summary>
	/// Does nothing until Show has set a target. The target is treated as a box whose position is
	/// its bottom centre, targetHeight tall and targetWidth wide.
	/// </summary>
	public void UpdateDot() {
        if (target != null && XForm)
        {
            if (target.gameObject.activeSelf)
            {
                if (IsVisible())
                {
                    if (!gameObject.activeSelf)
                        Activate();

                    Vector2 newPos = new Vector2();
                    newPos.x = Mathf.Clamp(target.position.x, gameCamera.XForm.position.x - gameCamera.CurrentCameraSize.x / 2f + offsetToShotRadar, gameCamera.XForm.position.x + gameCamera.CurrentCameraSize.x / 2f - offsetToShotRadar);

                    // If the target's top is below the view, pin to the bottom inset; if its
                    // bottom is above the view, pin to the top inset; otherwise aim at its
                    // vertical middle.
                    if (target.position.y + targetHeight <= gameCamera.XForm.position.y - gameCamera.CurrentCameraSize.y / 2f)
                        newPos.y = gameCamera.XForm.position.y - gameCamera.CurrentCameraSize.y / 2f + offsetToShotRadar;
                    else if (target.position.y >= gameCamera.XForm.position.y + gameCamera.CurrentCameraSize.y / 2f)
                        newPos.y = gameCamera.XForm.position.y + gameCamera.CurrentCameraSize.y / 2f - offsetToShotRadar;
                    else
                        newPos.y = target.position.y + targetHeight / 2f;

                    newPos.y = Mathf.Clamp(newPos.y, gameCamera.XForm.position.y - gameCamera.CurrentCameraSize.y / 2f + offsetToShotRadar, gameCamera.XForm.position.y + gameCamera.CurrentCameraSize.y / 2f - offsetToShotRadar);

                    XForm.position = new Vector3(newPos.x, newPos.y, 0f);

                    // World to screen through the game camera, then screen to world through the UI
                    // camera, so the dot lands where that point appears on screen.
                    var newdot = gameCamera.GameCamera.WorldToScreenPoint(XForm.position);
                    newdot = uiCamera.ScreenToWorldPoint(new Vector3(newdot.x, newdot.y, 0));
                    XForm.position = new Vector3(newdot.x, newdot.y, 0f);

                    if (arrowRotator != null)
                    {
                        var diff = (target.position + new Vector3(0f, targetHeight / 2f, 0)) - new Vector3(newPos.x, newPos.y, 0);
                        // Vector3.Angle only gives 0 to 180, so targets below the dot are mapped
                        // to 360 minus it; a diff of (0, -1) gives 90 and becomes 270.
                        var angleToTarget = Vector3.Angle(diff, Vector3.right);
                        if (diff.y < 0)
                            angleToTarget = 360f - angleToTarget;
                        // Rotating by the difference from the current z leaves the arrow's z angle
                        // equal to angleToTarget.
                        arrowRotator.Rotate(0f, 0f, (angleToTarget - arrowRotator.rotation.eulerAngles.z));
                    }
                }
                else
                {
                    Hide();
                }
            }
            else
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// Returns true when the target box lies wholly outside the camera rectangle on any side, which
    /// is when UpdateDot shows the marker.
    /// </summary>
    private bool IsVisible()
    {
        bool isOut = false;

        if (gameCamera.XForm.position.y + gameCamera.CurrentCameraSize.y / 2f < target.position.y)
        {
            isOut = true;
        }
        else if (gameCamera.XForm.position.y - gameCamera.CurrentCameraSize.y / 2f > target.position.y + targetHeight)
        {
            isOut = true;
        }
        else if (gameCamera.XForm.position.x + gameCamera.CurrentCameraSize.x / 2f < target.position.x - targetWidth / 2f)
        {
            isOut = true;
        }
        else if (gameCamera.XForm.position.x - gameCamera.CurrentCameraSize.x / 2f > target.position.x + targetWidth / 2f)
        {
            isOut = true;
        }

        return isOut;
    }

    /// <summary>
    /// Init runs on the first call only; later calls just swap the target and its size.
    /// </summary>
    public virtual void Show(Transform xForm, float targetHeight, float targetWidth) {
		if (!initialized)
			Init();
		target = xForm;
		this.targetHeight = targetHeight;
		this.targetWidth = targetWidth;
		Activate();
		UpdateDot();
	}

	public virtual void Activate ()
	{
		if (radarUI)
			radarUI.SetActive(true);
	}

	public virtual void Hide ()
	{
		if (radarUI)
			radarUI.SetActive(false);
	}
}
