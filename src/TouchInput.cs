/*
 * Turns screen touches into on-screen button presses and swipe gestures. Once Initialize has run,
 * each Rewired input-source update clears the previous button and swipe state. Every touch inside
 * the UI camera's viewport is then raycast against the button colliders and tracked per finger as
 * a swipe candidate. Finally, each button's state is pushed into a Rewired custom controller and
 * its texture is tinted. A swipe raises an event whose handler sets a flag, and GetSwipe reads
 * that flag until the next update clears it.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchInput : MonoBehaviour
{
	public enum Direction
	{
		Left,
		Right,
		Up,
		Down
	}

	public enum ButtonType
	{
		Left,
		Right,
		Jump,
		Attack,
		Pause,
		Special
	}

	/// <summary>
	/// Tracks one finger from its starting position. The second constructor keeps the start
	/// position and finger id, resets both direction flags to true and replaces the stationary
	/// time.
	/// </summary>
	public struct SwipeCandidate
	{
		public Vector2 startPosition;

		public bool possiblyVertical;

		public bool possibleHorizontal;

		public int fingerId;

		public float timeInStationary;

		public SwipeCandidate(Vector2 startPos, int id)
		{
			this.startPosition = startPos;
			this.fingerId = id;
			this.possibleHorizontal = true;
			this.possiblyVertical = true;
			this.timeInStationary = 0f;
		}

		public SwipeCandidate(TouchInput.SwipeCandidate candidate, float stationaryT)
		{
			this.startPosition = candidate.startPosition;
			this.fingerId = candidate.fingerId;
			this.possibleHorizontal = true;
			this.possiblyVertical = true;
			this.timeInStationary = stationaryT;
		}
	}

	[Serializable]
	public struct TouchCollider
	{
		public TouchInput.ButtonType buttonType;

		public Collider collider;

		[HideInInspector]
		public UITexture buttonTexture;
	}

	/// <summary>
	/// The distance limits are in inches and become pixels in CalibrateSwipe. The stationary limit
	/// is in seconds, accumulated from fixedDeltaTime.
	/// </summary>
	private const float MAX_DEVIATION = 0.5f;

	private const float MIN_SWIPE_LENGTH_X = 0.75f;

	private const float MIN_SWIPE_LENGTH_Y = 0.55f;

	private const float MAX_TIME_IN_STATIONARY = 0.5f;

	private bool initialized;

	public TouchInput.TouchCollider[] touchColliders;

	public Collider switchCharacterCollider;

	public Camera uiCamera;

	public Color buttonIdleColor;

	public Color buttonPressedColor;

	private RaycastHit hit;

	private Rewired.CustomController touchController;

	private bool[] buttonStates;

	private bool[] swipeState;

	private List<TouchInput.SwipeCandidate> activeSwipeCandidates;

	/// <summary>
	/// Pressing one of these buttons drops that finger's swipe candidate, so a tap on Attack, Jump
	/// or Special does not count as a swipe.
	/// </summary>
	private List<TouchInput.ButtonType> swipeCancelButtons;

	private float calibratedMaxDeviation;

	private float calibratedMinXLength;

	private float calibratedMinYLength;

	private bool switchingColliderPressed;

	private bool switchingColliderPressedLastFrame;

	public TouchInput()
	{
		this.buttonIdleColor = new Color(0.23529412f, 0.23529412f, 0.23529412f);
		this.buttonPressedColor = new Color(0.5019608f, 0.5019608f, 0.5019608f);
		List<TouchInput.ButtonType> list = new List<TouchInput.ButtonType>();
		list.Add(TouchInput.ButtonType.Attack);
		list.Add(TouchInput.ButtonType.Jump);
		list.Add(TouchInput.ButtonType.Special);
		this.swipeCancelButtons = list;
	}

	public event Action swipeUpComplete;

	public event Action swipeLeftComplete;

	public event Action swipeRightComplete;

	public event Action swipeDownComplete;

	/// <summary>
	/// Indexed by the Direction value. The result holds only for the current input update, because
	/// the ReInput handler clears the flags each time.
	/// </summary>
	public bool GetSwipe(TouchInput.Direction dir)
	{
		return this.swipeState[(int)dir];
	}

	public void Initialize(Rewired.CustomController touchController)
	{
		// Runs once. buttonStates is sized to the six ButtonType values and swipeState to the four
		// Direction values. The internal swipe handlers are subscribed here, and OnDestroy removes
		// the ReInput subscription.
		if (!this.initialized)
		{
			base.gameObject.SetActive(true);
			ReInput.InputSourceUpdateEvent += this.ReInput_InputSourceUpdateEvent;
			this.touchController = touchController;
			this.buttonStates = new bool[Enum.GetValues(typeof(TouchInput.ButtonType)).Length];
			this.swipeState = new bool[4];
			this.activeSwipeCandidates = new List<TouchInput.SwipeCandidate>();
			this.PopulateButtonTextures();
			this.CalibrateSwipe();
			this.swipeUpComplete += this.TouchInput_swipeUpComplete;
			this.swipeDownComplete += this.TouchInput_swipeDownComplete;
			this.swipeLeftComplete += this.TouchInput_swipeLeftComplete;
			this.swipeRightComplete += this.TouchInput_swipeRightComplete;
			this.initialized = true;
		}
	}

	private void PopulateButtonTextures()
	{
		for (int i = 0; i < this.touchColliders.Length; i++)
		{
			this.touchColliders[i].buttonTexture = this.touchColliders[i].collider.GetComponentInFirstLevelChildren<UITexture>();
		}
	}

	/// <summary>
	/// The indices match the Direction enum: Left 0, Right 1, Up 2, Down 3.
	/// </summary>
	private void TouchInput_swipeRightComplete()
	{
		this.swipeState[1] = true;
	}

	private void TouchInput_swipeLeftComplete()
	{
		this.swipeState[0] = true;
	}

	private void TouchInput_swipeDownComplete()
	{
		this.swipeState[3] = true;
	}

	private void TouchInput_swipeUpComplete()
	{
		this.swipeState[2] = true;
	}

	/// <summary>
	/// Also discards any active candidates. At 480 dpi the thresholds come to a maximum deviation
	/// of 240 pixels, a minimum horizontal length of 360 and a minimum vertical length of 264.
	/// </summary>
	public void CalibrateSwipe()
	{
		this.activeSwipeCandidates = new List<TouchInput.SwipeCandidate>();
		this.calibratedMaxDeviation = 0.5f * PlayerInput.ScreenDPI;
		this.calibratedMinXLength = 0.75f * PlayerInput.ScreenDPI;
		this.calibratedMinYLength = 0.55f * PlayerInput.ScreenDPI;
	}

	private void ReInput_InputSourceUpdateEvent()
	{
		// The flags are cleared before touches are processed, so each one lasts a single update.
		// When the object is inactive, every button is still pushed as released.
		int touchCount = Input.touchCount;
		for (int i = 0; i < this.buttonStates.Length; i++)
		{
			this.buttonStates[i] = false;
		}
		for (int j = 0; j < this.swipeState.Length; j++)
		{
			this.swipeState[j] = false;
		}
		if (base.gameObject.activeInHierarchy)
		{
			this.switchingColliderPressed = false;
			for (int k = 0; k < touchCount; k++)
			{
				Touch touch = Input.GetTouch(k);
				Vector3 vector = this.uiCamera.ScreenToViewportPoint(touch.position);
				// Touches with a NaN viewport coordinate or outside 0 to 1 are ignored.
				if (!float.IsNaN(vector.x) && !float.IsNaN(vector.y))
				{
					if (vector.x >= 0f && vector.x <= 1f && vector.y >= 0f && vector.y <= 1f)
					{
						// The button check runs first, so a swipe-cancel button can remove the
						// finger's candidate before CheckSwipe looks for it.
						this.CheckButtonPress(touch);
						this.CheckSwipe(touch);
					}
				}
			}
			this.switchingColliderPressedLastFrame = this.switchingColliderPressed;
		}
		for (int l = 0; l < this.touchColliders.Length; l++)
		{
			// Controller button ids are the ButtonType values, and the texture switches between
			// the pressed and idle colours.
			this.touchController.SetButtonValueById((int)this.touchColliders[l].buttonType, this.buttonStates[(int)this.touchColliders[l].buttonType]);
			this.touchColliders[l].buttonTexture.color = ((!this.buttonStates[(int)this.touchColliders[l].buttonType]) ? this.buttonIdleColor : this.buttonPressedColor);
		}
	}

	private void CheckSwipe(Touch t)
	{
		switch (t.phase)
		{
		// Began replaces any old candidate for the same finger. Moved starts a candidate when none
		// exists, for example after a cancel button removed it, so measuring restarts from the
		// current position.
		case TouchPhase.Began:
			this.RemoveIfInList(t.fingerId);
			this.activeSwipeCandidates.Add(new TouchInput.SwipeCandidate(t.position, t.fingerId));
			break;
		case TouchPhase.Moved:
			if (!this.ContainsTouch(t.fingerId))
			{
				this.activeSwipeCandidates.Add(new TouchInput.SwipeCandidate(t.position, t.fingerId));
			}
			else
			{
				this.CheckSwipeConditions(t);
			}
			break;
		case TouchPhase.Stationary:
			this.AddStationartTime(t.fingerId);
			break;
		// Ended runs the swipe test a final time before the finger's candidate is dropped.
		case TouchPhase.Ended:
			this.CheckSwipeConditions(t);
			this.RemoveIfInList(t.fingerId);
			break;
		case TouchPhase.Canceled:
			this.RemoveIfInList(t.fingerId);
			break;
		}
	}

	private void AddStationartTime(int id)
	{
		for (int i = 0; i < this.activeSwipeCandidates.Count; i++)
		{
			if (this.activeSwipeCandidates[i].fingerId == id)
			{
				// The candidates are structs held in a list, so the element is replaced rather
				// than changed in place. Each stationary update adds fixedDeltaTime, so with 0.02
				// the limit of 0.5 is passed on about the 26th update.
				this.activeSwipeCandidates[i] = new TouchInput.SwipeCandidate(this.activeSwipeCandidates[i], this.activeSwipeCandidates[i].timeInStationary + Time.fixedDeltaTime);
				break;
			}
		}
	}

	private void CheckSwipeConditions(Touch touch)
	{
		for (int i = 0; i < this.activeSwipeCandidates.Count; i++)
		{
			if (this.activeSwipeCandidates[i].fingerId == touch.fingerId)
			{
				// dx and dy are the start position minus the current position. The horizontal test
				// (|dx| above the X length and |dy| under the deviation) is tried first, then the
				// vertical test. Positive dx means left and positive dy means down. At 480 dpi, a
				// finger moving from (100,100) to (500,150) gives |dx|=400 and |dy|=50, which is a
				// right swipe.
				if (this.activeSwipeCandidates[i].timeInStationary <= 0.5f)
				{
					if (Mathf.Abs(this.activeSwipeCandidates[i].startPosition.x - touch.position.x) > this.calibratedMinXLength && Mathf.Abs(this.activeSwipeCandidates[i].startPosition.y - touch.position.y) < this.calibratedMaxDeviation)
					{
						if (this.activeSwipeCandidates[i].startPosition.x - touch.position.x > 0f)
						{
							this.swipeLeftComplete.InvokeSafe();
						}
						else
						{
							this.swipeRightComplete.InvokeSafe();
						}
					}
					else if (Mathf.Abs(this.activeSwipeCandidates[i].startPosition.y - touch.position.y) > this.calibratedMinYLength && Mathf.Abs(this.activeSwipeCandidates[i].startPosition.x - touch.position.x) < this.calibratedMaxDeviation)
					{
						if (this.activeSwipeCandidates[i].startPosition.y - touch.position.y > 0f)
						{
							this.swipeDownComplete.InvokeSafe();
						}
						else
						{
							this.swipeUpComplete.InvokeSafe();
						}
					}
				}
				// The candidate stays in the list after a match, so a later Moved or Ended update
				// that still meets the thresholds raises the event again.
				break;
			}
		}
	}

	/// <summary>
	/// Removes only the first match, and Began's removal keeps the list at one candidate per
	/// finger.
	/// </summary>
	private void RemoveIfInList(int fingerId)
	{
		for (int i = 0; i < this.activeSwipeCandidates.Count; i++)
		{
			if (this.activeSwipeCandidates[i].fingerId == fingerId)
			{
				this.activeSwipeCandidates.RemoveAt(i);
				break;
			}
		}
	}

	private bool ContainsTouch(int fingerId)
	{
		for (int i = 0; i < this.activeSwipeCandidates.Count; i++)
		{
			if (this.activeSwipeCandidates[i].fingerId == fingerId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Casts from the UI camera through the touch, using the camera's culling mask as the layer
	/// mask and the clip depth as the distance. Only the nearest hit counts, and every
	/// touchColliders entry that shares that collider is marked pressed.
	/// </summary>
	private void CheckButtonPress(Touch t)
	{
		Ray ray = this.uiCamera.ScreenPointToRay(t.position);
		int cullingMask = this.uiCamera.cullingMask;
		float maxDistance = this.uiCamera.farClipPlane - this.uiCamera.nearClipPlane;
		Debug.DrawRay(ray.origin, ray.direction);
		if (Physics.Raycast(ray, out this.hit, maxDistance, cullingMask))
		{
			for (int i = 0; i < this.touchColliders.Length; i++)
			{
				if (this.hit.collider == this.touchColliders[i].collider)
				{
					this.buttonStates[(int)this.touchColliders[i].buttonType] = true;
					if (this.swipeCancelButtons.Contains(this.touchColliders[i].buttonType))
					{
						this.RemoveIfInList(t.fingerId);
					}
				}
			}
		}
	}

	private void OnDestroy()
	{
		// ReInput's event is static, so the handler must be removed or the destroyed object would
		// keep receiving updates.
		ReInput.InputSourceUpdateEvent -= this.ReInput_InputSourceUpdateEvent;
	}
}
