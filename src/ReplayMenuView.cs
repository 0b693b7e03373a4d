/*
 * Shows a replay overlay that displays the current game speed and fades out after
 * hideUIAfterSeconds without mouse movement or button input. The fade and the timer run in Update
 * on unscaled time, so they behave the same at any replay speed. Visibility itself follows the
 * GameObject's active flag.
 */
using UnityEngine;

/// <summary>
/// Manages the replay menu view.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class ReplayMenuView : BaseMenuView
{
	public UIReplaySlider slider;
	
	/// <summary>
	/// Delay in seconds before UI is hidden if not moved.
	/// </summary>
	public float hideUIAfterSeconds = 3f;
	public UILabel labelGameSpeed;

	private UIPanel _panel;
	private const float ALPHA_SPEED = 0.05f;
	private Vector3 _oldMousePosition;

	private float _uiVisibleTimer;
	private float _timeScale;
	private int _currentSeconds;

	private void Update()
	{
		if (IsVisible())
		{
			//game speed
			if (labelGameSpeed && _timeScale != Time.timeScale)
			{
				_timeScale = Time.timeScale;
				labelGameSpeed.text = Localization.Get("SPEED", true) + string.Format(": {0:0.00}x", _timeScale);
			}


			if (Input.mousePosition != _oldMousePosition)
			{
				_oldMousePosition = Input.mousePosition;
				_uiVisibleTimer = 0;
			}

			// The timer uses unscaled time, so paused or fast replays do not change when the
			// overlay fades.
			_uiVisibleTimer += Time.unscaledDeltaTime;
			if (_uiVisibleTimer < hideUIAfterSeconds)
			{
				if (_panel.alpha < 0.99f)
				{
					// Each frame moves alpha 5% of the remaining distance, such as 0 to 0.05 to
					// 0.0975, and snaps to 1 past 0.99 (and to 0 below 0.01) because the lerp
					// alone never reaches the end.
					_panel.alpha = Mathf.Lerp(_panel.alpha, 1, ALPHA_SPEED);
				}
				else if (_panel.alpha != 1)
				{
					_panel.alpha = 1;
				}
			}
			else if (_panel.alpha > 0.01f)
			{
				_panel.alpha = Mathf.Lerp(_panel.alpha, 0, ALPHA_SPEED);
			}
			else if (_panel.alpha != 0)
			{
				_panel.alpha = 0;
			}
		}
	}

	protected override void Initialize()
	{
		_panel = GetComponent<UIPanel>();
		_timeScale = -1;

		base.Initialize();
	}

	public override void Show(bool fromHistory)
	{
		_oldMousePosition = Input.mousePosition;

		gameObject.SetActive(true);
		base.Show(fromHistory);
		// With the timer at the threshold and alpha at 0, the panel stays hidden until the mouse
		// moves or a button is handled.
		_uiVisibleTimer = hideUIAfterSeconds; //show now
		_panel.alpha = 0; //tween in
		_currentSeconds = -1;
	}

	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public override void Hide(bool isInHistory)
	{
		base.Hide(isInHistory);
		gameObject.SetActive(false);
	}

	public override void HandleButton(int playerIndex, MenuInputButton btn)
	{
		base.HandleButton(playerIndex, btn);
		// Any handled button resets the timer, which keeps the overlay showing.
		_uiVisibleTimer = 0;
	}
}
