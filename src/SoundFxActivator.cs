/*
 * Wraps a pooled AudioSource so it can play a SoundEffect at a position or follow a transform.
 * Unless the effect loops, it stops itself and returns to ObjectPool once the clip ends. The
 * source's output, volume and pitch are saved in Awake and restored at the start of the next Play
 * through _needsReset, so each reuse starts from the prefab's settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class SoundFxActivator : MonoBehaviour
{
	#region Variables
    //========================================================================================================
    //	PUBLIC - VARIABLES
    //========================================================================================================
    private const float SMALL_VALUE = 0.0001f;
    
    private Transform _xForm;
	private AudioSource _audioSource;
	/// <summary>
	/// Set after every Play; the next Play restores the saved source settings first.
	/// </summary>
	private bool _needsReset;

	private Transform _target;
    private AudioMixerGroup _savedOutput;
    private float _savedVolume;
    private float _savedPitch;
    #endregion
    
    #region Private & Protected Methods
    //========================================================================================================
    //	GENERIC
    //========================================================================================================
    // Use this for initialization
    void Awake()
	{
		_xForm = transform;
		_audioSource = GetComponent<AudioSource>();
		_savedOutput = _audioSource.outputAudioMixerGroup;
        _savedVolume = _audioSource.volume;
        _savedPitch = _audioSource.pitch;
        _needsReset = false;
    }
	
	// Update is called once per frame
	void Update()
	{
		// _target is set only for effects with stick, so only those follow their transform.
		if (_target)
		{
			_xForm.position = GetTargetPosition(_target);
		}
	}


	private void Reset()
	{
		_target = null;
		_audioSource.loop = false;
		_audioSource.outputAudioMixerGroup = _savedOutput;
        _audioSource.volume = _savedVolume;
        _audioSource.pitch = _savedPitch;
        _needsReset = false;
	}


	Vector3 GetTargetPosition(Transform target)
	{
		// A missing or destroyed target gives the world origin.
		return target ? target.position : Vector3.zero;
	}
	#endregion
	
	
    #region Public Methods
    //========================================================================================================
    //	GENERIC
    //========================================================================================================
	public void Play(Transform target, SoundEffect soundEffect, AudioMixerGroup overrideOutput = null)
	{
		if (_needsReset)
		{
			Reset();
		}

		if (soundEffect.stick)
		{
			_target = target;
		}
		
		Play(GetTargetPosition(target), soundEffect, overrideOutput);
	}
    
    
	public void Play(Vector3 position, SoundEffect soundEffect, AudioMixerGroup overrideOutput = null)
	{
		if (_needsReset)
		{
			Reset();
		}

		_xForm.position = position;
		_audioSource.PlayClip(soundEffect.SoundClip, overrideOutput, soundEffect.volume, soundEffect.minPitch,
            soundEffect.maxPitch);

		if (soundEffect.loop)
		{
			_audioSource.loop = true;
		}
		else
		{
			// Waits the clip length divided by the pitch magnitude; a 1.5 s clip at pitch 1.5 is
			// deactivated after 1.0001 s. The wait uses real time, so it also runs while the game
			// is paused.
			StartCoroutine(DeactivateDelayed(_audioSource.clip.length / Mathf.Abs(_audioSource.pitch) + SMALL_VALUE));    
		}
		
		_needsReset = true;
	}


	IEnumerator DeactivateDelayed(float time)
	{
		yield return new WaitForSecondsRealtime(time);
		Deactivate();
	}


	/// <summary>
	/// Looping sounds have no timer and play until this is called. The activeSelf check keeps a
	/// second call from returning the object to the pool twice.
	/// </summary>
	public void Deactivate()
	{
		if (_audioSource.isPlaying)
		{
			_audioSource.Stop();
		}

		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			ObjectPool.ReturnObject(gameObject);
		}
	}
	//----------
	#endregion
}
