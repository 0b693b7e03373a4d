/*
 * Runs a splash panel that stays alive across scene loads. Coroutines fade it in or out through
 * the panel's alpha, or hide it by sliding its clip region. A loading bar eases toward a target:
 * ShowProgressBar resets the bar, IncrementProgressBar raises the target in fixed steps, and
 * Update moves the shown value toward the target each frame, fastest just after a step and slowing
 * as it closes in.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = System.Random;

[RequireComponent(typeof(UIPanel))]
public class FirstSplashScreen : MonoBehaviour
{
	private UIPanel _panel;

	public UIPanel Panel
	{
		get { return _panel; }
	}

	public GameObject loadingScreenProgressBar;
	public GameObject logoObject;
	public UISlider progressbar;
	public PacoPunchIntro punchIntro;

	private const float progressBarStep = .075f;



	private float _progressBarValue;
	private float _progressBarTargetValue;

	const float MinProgressBarSpeed = .25f;
	const float MaxProgressBarSpeed = 1f;

	// Progress bar slows is speed when the progress bar is close to the target value.

	float  _minprogressbarSpeed = MaxProgressBarSpeed;
	float _maxprogressbarSpeed = MaxProgressBarSpeed;

	float lastProgressAMountrequested = 1.0f;
	float lepsSeed = 1.0f;

	/// <summary>
	/// punchIntro must be assigned before Awake runs, since its GameObject is also kept across
	/// scene loads.
	/// </summary>
	void Awake()
	{
		_panel = GetComponent<UIPanel>();
		DontDestroyOnLoad(this);
		DontDestroyOnLoad(punchIntro.gameObject);
	}

	/// <summary>
	/// With a positive duration and a clipping panel, this slides the clip offset left from 0 to
	/// the full clip width over that time. It then hides the object and resets the offset so the
	/// next show is not shifted. Otherwise it hides the object at once.
	/// </summary>
	public IEnumerator HideSplashScreen(float seconds)
	{
		if (seconds > 0)
		{
			if (_panel)
			{
				if (_panel.hasClipping)
				{
					float accumulatedTime = 0;
					while (accumulatedTime < seconds)
					{
						accumulatedTime += Time.deltaTime;

						Vector2 offset = _panel.clipOffset;
						offset.x = -Mathf.Lerp(0, _panel.baseClipRegion.z, accumulatedTime/seconds);
						_panel.clipOffset = offset;

						yield return null;
					}
					gameObject.SetActive(false);
					_panel.clipOffset = Vector2.zero;
				}
			}
		}
		gameObject.SetActive(false);
	}
		
	public IEnumerator FadeInSplashScreen(float seconds)
	{
		if (!_panel || seconds <= 0.0f)
		{
			yield break;
		}
		// Alpha is zeroed before activation so the panel is not shown opaque for a frame.
		_panel.alpha = 0.0f;
		gameObject.SetActive(true);
		float accumulatedTime = 0;
		while (accumulatedTime < seconds)
		{
			accumulatedTime += Time.deltaTime;
			_panel.alpha = Mathf.Lerp(0, 1.0f, accumulatedTime / seconds);
			yield return null;
		}
		_panel.alpha = 1.0f;
		yield return null;
	}

	public IEnumerator FadeOutSplashScreen(float seconds)
	{
		if (!_panel || seconds <= 0.0f)
		{
			yield break;
		}
		gameObject.SetActive(true);
		float accumulatedTime = 0;
		while (accumulatedTime < seconds)
		{
			accumulatedTime += Time.deltaTime;
			_panel.alpha = Mathf.Lerp(1.0f, 0.0f, accumulatedTime / seconds) ;
			yield return null;
		}
		_panel.alpha = 0.0f;
		gameObject.SetActive(false);
		yield return null;
		_panel.alpha = 1.0f;
	}

	public void ShowProgressBar(bool toggle)
	{
		logoObject.SetActive(!toggle);
		loadingScreenProgressBar.SetActive(toggle);
		progressbar.value = 0f;
		// Everything restarts from zero with the speed range 0.25 to 1. Until this first runs,
		// both speed bounds are 1.
		_progressBarValue = _progressBarTargetValue = 0f;
		_minprogressbarSpeed = MinProgressBarSpeed;
		_maxprogressbarSpeed = MaxProgressBarSpeed;
	}

	public void IncrementProgressBar(bool force = false)
	{
		// Non-forced steps stop before the target reaches 1. From 0, twelve steps give 0.9 and a
		// thirteenth gives about 0.975. A fourteenth, which would reach about 1.05, is refused.
		if (_progressBarTargetValue + progressBarStep >= 1f && !force)
		{
			// Abort - same target value or target value greater than full.
			// Better safe than sorry.
			return;
		}

		if (force)
		{
			// A forced step pins both speed bounds at 3, so the bar rushes to the target however
			// far away it is, and the target may pass 1.
			lepsSeed = _minprogressbarSpeed;
			_minprogressbarSpeed = _maxprogressbarSpeed = 3f;
		}
		else
		{
			lepsSeed = MinProgressBarSpeed;
			_minprogressbarSpeed = MinProgressBarSpeed;
			_maxprogressbarSpeed = MaxProgressBarSpeed;
		}

		_progressBarTargetValue += progressBarStep;
		lastProgressAMountrequested = _progressBarTargetValue - _progressBarValue;
	}

	void Update()
	{
		if (loadingScreenProgressBar.activeInHierarchy)
		{
			// The value only moves up, and only while the bar is active in the hierarchy. Example
			// after one step from 0 to 0.075: the distance ratio starts at 1, giving maxSpeed 1.
			// It falls toward 0 as the value nears the target, so maxSpeed drops toward 0.25.
			if (_progressBarValue < _progressBarTargetValue)
			{
				// Get the slowest speed between _minProgressBarSpeed and _maxProgressBarSpeed depending how close the real value is with the target value
				float maxSpeed = _minprogressbarSpeed + (_maxprogressbarSpeed - _minprogressbarSpeed)*((_progressBarTargetValue - _progressBarValue)/lastProgressAMountrequested);
				// Smoothly get the new speed
				lepsSeed = Mathf.Lerp(lepsSeed, maxSpeed, Time.deltaTime * MaxProgressBarSpeed);
				_progressBarValue = Mathf.Lerp(_progressBarValue, _progressBarTargetValue, Time.deltaTime * lepsSeed);
				progressbar.value = _progressBarValue;
			}
		}
	}
}
