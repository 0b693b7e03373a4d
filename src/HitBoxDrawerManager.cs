/*
 * Controls a dedicated camera that renders hit box and hurt box drawers. Boxes are shown when the
 * debug flag is set, or in unpaused practice mode with the matching practice setting on.
 * DoInitialize activates the level's hit box camera once and limits its culling mask to the box
 * layers; when neither display is wanted, it deactivates the camera instead. Drawers are
 * instantiated from prefabs and parented under this manager.
 */
using UnityEngine;

class HitBoxDrawerManager : ManagerBase<HitBoxDrawerManager>
{
	[Space(10)]
	public HitBoxDrawerHelper drawerPrefab;
	public HitBoxDrawerHelper hurtboxDrawerPrefab;

	public LayerMask hitBoxesLayerMask;

	[Space(10)]
	public Color hitBoxColor;
	public Color attackBoxColor;

	public int maxHurtBoxes = 20;

	public bool ShowHitBoxes
	{
		get
		{
			return GameSettings.CurrentSettings != null && (GameplayController.DEBUG.showHitBoxes || (GameplayController.Instance && !GameplayController.Instance.Paused && GameSettings.CurrentSettings.PracticeSettings.displayHitBoxes && Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice));
		}
	}
	
	public bool ShowHurtBoxes
	{
		get
		{
			return GameSettings.CurrentSettings != null && (GameplayController.DEBUG.showHitBoxes || (GameplayController.Instance && !GameplayController.Instance.Paused && GameSettings.CurrentSettings.PracticeSettings.displayHurtBoxes && Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice));
		}
	}

	public bool Initialized
	{
		get;
		private set;
	}

	protected override void Initialize()
	{
		Initialized = false;
	}

	public void DoInitialize()
	{
		// Can be called repeatedly. Initialized prevents repeating the camera setup, and CleanUp
		// clears it when display is turned off, so a later call sets the camera up again.
		if (ShowHitBoxes || ShowHurtBoxes)
		{
			if(Initialized)
				return;

			if (LevelSetup.Instance && LevelSetup.Instance.hitBoxCamera)
			{
				LevelSetup.Instance.hitBoxCamera.gameObject.SetActive(true);

				var cam = LevelSetup.Instance.hitBoxCamera.GetComponent<Camera>();
				if (cam)
				{
					cam.cullingMask = hitBoxesLayerMask;
				}

				// Stays false when the camera is missing, so the next call retries and logs the
				// error again.
				Initialized = true;
			}
			else
			{
				Debug.LogError("No Camera Assigned to see hitboxes!");
			}
		}
		else
		{
			CleanUp();
		}
	}

	public HitBoxDrawerHelper InstantiateHitBoxDrawer(bool hurtbox = false)
	{
		HitBoxDrawerHelper g;

		if (hurtbox)
		{
			g = Instantiate(hurtboxDrawerPrefab);
		}
		else
		{
			g = Instantiate(drawerPrefab);
		}

		if (g)
		{
			var t = g.transform;
			// Zero local offset and unit scale place the new drawer at the manager's origin.
			t.parent = transform;
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
		}

		return g;
	}

	private void CleanUp()
	{
		if (LevelSetup.Instance && LevelSetup.Instance.hitBoxCamera)
		{
			LevelSetup.Instance.hitBoxCamera.gameObject.SetActive(false);
		}

		Initialized = false;
	}
}
