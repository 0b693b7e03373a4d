/*
 * Routes game audio through a Unity AudioMixer by writing volume settings from GameSettings to
 * exposed mixer parameters in decibels. Sounds play either on a given AudioSource or on sources
 * taken from ObjectPool. Initialize must run after MenuSelections exists: it listens for
 * main-player changes, and each change re-attaches the settings update handler and pushes all
 * volumes. PlaySound is the central path. Pooled sources are returned once their clip has ended,
 * and delayed plays are tracked per source in _playDelayed so that a later immediate play or
 * StopSoundtrack cancels them. Gameplay sounds use pooled SoundFxActivator objects placed at a
 * transform, and environment FX volume can be muted or faded by coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : Singleton<AudioManager>
{
    /// <summary>
    /// Padding added to wait times so a pooled source is returned only after its clip has fully
    /// ended.
    /// </summary>
    private const float SMALL_VALUE = 0.0001f;
    
    #region Variables
    //========================================================================================================
    //	PUBLIC - VARIABLES
    //========================================================================================================
    public AudioMixer audioMixer;
    /// <summary>
    /// Used in place of the override output for every sound effect flagged isVoiceFX.
    /// </summary>
    public AudioMixerGroup voiceMixerGroup;
    [Header("Audio Sources")] 
    public AudioSource soundtrackAudioSource;
    public AudioSource announcersAudioSource;
    [Header("Snapshots")] 
    public AudioMixerSnapshot defaultSnapshot;
    public AudioMixerSnapshot pausedSnapshot;

    //PRIVATE & PROTECTED
    //========================================================================================================
    Dictionary<AudioSource, Coroutine> _playDelayed;

    /// <summary>
    /// The settings object whose OnSettingUpdated event currently has our handler attached; kept so
    /// the handler can be detached when settings change or on destroy.
    /// </summary>
    GameSettings currentGameSettings = null;

    /// <summary>
    /// Set by PlaySoundtrack and cleared by StopSoundtrack; PlaySoundtrack compares against it to
    /// avoid restarting the same soundtrack.
    /// </summary>
    public Soundtrack CurrentSoundtrack { get; private set; }
    #endregion


    #region Private & Protected Methods

    /// <summary>
    /// Acts only when background music is disabled and a main player setup and current settings
    /// exist. Losing focus drops music and environment FX to -80 dB, the mixer floor. Regaining
    /// focus restores music from settings and env FX to 0 dB.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if(Singleton<MenuSelections>.Instance != null && Singleton<MenuSelections>.Instance.MainPlayerSetup != null && GameSettings.CurrentSettings != null)
        {
            if(GameSettings.CurrentSettings.AudioSettings.playMusicInBackground == false)
            { 
                if(focus)
                {
                    audioMixer.SetFloat("MusicVolume", ConvertToDBRange(GameSettings.CurrentSettings.AudioSettings.musicVolume));
                    // Env FX is restored to a fixed 0 dB rather than a stored level, so a muted or
                    // faded-out state does not survive a focus change.
                    audioMixer.SetFloat("EnvFXVolume", 0);
                } 
                else
                {
                    audioMixer.SetFloat("MusicVolume", -80);
                    audioMixer.SetFloat("EnvFXVolume", -80);
                }
            }
        }
    }


    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        // Only when this object is the singleton instance is the delayed-play map created.
        if (Instance == this)
        {
            _playDelayed = new Dictionary<AudioSource, Coroutine>();
        }
    }


    /// <summary>
    /// Applies the current player's settings at once if a main player exists, then follows later
    /// main-player changes.
    /// </summary>
    public void Initialize()
    {
        if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
        {
            MainPlayerChanged(Singleton<MenuSelections>.Instance.MainPlayerSetup);
        }
        
        Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += MainPlayerChanged;
    }


    private void MainPlayerChanged(PlayerSetup obj)
    {
        // Moves the subscription only when the current settings object differs from the tracked
        // one, so the handler is attached to at most one settings object at a time.
        if (GameSettings.CurrentSettings != currentGameSettings)
        {
            if (currentGameSettings != null)
            {
                currentGameSettings.AudioSettings.OnSettingUpdated -= CurrentSettings_OnSettingsUpdated;
            }

            GameSettings.CurrentSettings.AudioSettings.OnSettingUpdated += CurrentSettings_OnSettingsUpdated;
            currentGameSettings = GameSettings.CurrentSettings;
        }

        // Volumes are pushed on every player change, even when the settings object is unchanged.
        CurrentSettings_OnSettingsUpdated();
    }


    /// <summary>
    /// Detaches the handler so the settings object stops calling into this manager after it is
    /// destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        if (currentGameSettings != null)
        {
            currentGameSettings.AudioSettings.OnSettingUpdated -= CurrentSettings_OnSettingsUpdated;
        }
    }

    /// <summary>
    /// These parameter names must match parameters exposed on the mixer asset.
    /// </summary>
    private void CurrentSettings_OnSettingsUpdated()
    {
        audioMixer.SetFloat("MasterVolume", ConvertToDBRange(GameSettings.CurrentSettings.AudioSettings.masterVolume));
        audioMixer.SetFloat("MusicVolume", ConvertToDBRange(GameSettings.CurrentSettings.AudioSettings.musicVolume));
        audioMixer.SetFloat("SFXVolume", ConvertToDBRange(GameSettings.CurrentSettings.AudioSettings.sfxVolume));
        audioMixer.SetFloat("VoiceVolume", ConvertToDBRange(GameSettings.CurrentSettings.AudioSettings.voiceVolume));
    }


    /// <summary>
    /// Treats value as a 0–100 percentage and computes 20·log10(value/100), clamped to [-80, 20].
    /// For example, 100 gives 0 dB, 50 gives about -6.02 dB and 10 gives -20 dB. A value of 0 gives
    /// negative infinity, which the clamp turns into -80.
    /// </summary>
    float ConvertToDBRange(float value)
    {
        float vol = 20 * Mathf.Log10(value * 0.01f);
        return Mathf.Clamp(vol, -80, 20);
    }


    #region Sounds
    //========================================================================================
    //	PLAY SOUND
    //========================================================================================

    public void PlaySound(SoundEffect sound, AudioSource source = null, float delaySeconds = 0f)
    {
        // Forwards the effect's volume and pitch range; an effect without a clip plays nothing.
        if (sound.audioClip)
        {
            PlaySound(sound.audioClip, source, delaySeconds, sound.volume, sound.minPitch, sound.maxPitch);
        }
    }

    
    public void PlaySound(AudioClip clip, AudioSource source = null, float delaySeconds = 0f, float volume = 1f, float minPitch = 1f, float maxPitch = 1f)
    {
        if (!clip)
        {
            return;
        }

        // With no source given, a pooled menu FX source is taken and scheduled for return; if the
        // pool yields none, the sound is dropped.
        if (!source)
        {
            source = ObjectPool.GetObject(EntryPoint.GLOBAL_CONFIG.audioOptions.menuFXAudioSourcePrefab);
            if (!source)
            {
                return;
            }

            //cache a random pitch value
            float randomPitch = UnityEngine.Random.Range(minPitch, maxPitch);
            minPitch = randomPitch;
            maxPitch = randomPitch;
            //we don't want to return temp audio sources before their clip length is up
            StartCoroutine(ReturnAudioSource(source, delaySeconds + (clip.length / Mathf.Abs(randomPitch)) + SMALL_VALUE));
        }
        
        // A positive delay records the coroutine under this source.
        if (delaySeconds > 0f)
        {
            _playDelayed.Add(source, StartCoroutine(PlaySoundDelayed(clip, source, delaySeconds, volume, minPitch, maxPitch)));
        }
        else
        {
            // An immediate play cancels any pending delayed play on the same source, so the older
            // clip cannot start over this one later.
            if (_playDelayed.ContainsKey(source))
            {
                var delayed = _playDelayed[source];
                if (delayed != null)
                {
                    StopCoroutine(delayed);
                }

                _playDelayed.Remove(source);
            }
            
            source.PlayClip(clip, volume: volume, minPitch: minPitch, maxPitch: maxPitch);
            if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.logSounds)
            {
                Debug.Log("Sound on " + source + ": " + clip, clip);
            }
        }
    }

    /// <summary>
    /// Counts scaled time (Time.deltaTime), so a time scale of 0 postpones the return. The null
    /// check covers a source destroyed meanwhile.
    /// </summary>
    IEnumerator ReturnAudioSource(AudioSource audioSource, float delaySeconds)
    {
        var timer = 0f;
        while (timer < delaySeconds)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        if (audioSource)
        {
            audioSource.Stop();
            ObjectPool.ReturnObject(audioSource.gameObject);
        }
    }

    /// <summary>
    /// Waits in unscaled time, then calls PlaySound with zero delay and the same, now non-null,
    /// source. That call therefore takes no new pooled source and goes through the immediate
    /// branch, which clears this source's _playDelayed entry.
    /// </summary>
    IEnumerator PlaySoundDelayed(AudioClip clip, AudioSource source, float delaySeconds = 0f, float volume = 1f, float minPitch = 1f, float maxPitch = 1f)
    {
        yield return new WaitForSecondsRealtime(delaySeconds);
        
        PlaySound(clip, source, 0f, volume, minPitch, maxPitch);
        _playDelayed.Remove(source);
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the index is 0 to Length-1.
    /// </summary>
    public void PlayRandomSound(AudioClip[] clips, AudioSource source = null)
    {
        if (clips.Length == 0)
        {
            return;
        }

        var index = UnityEngine.Random.Range(0, clips.Length);
        PlaySound(clips[index], source);
    }

    public void PlayRandomSound(SoundEffect[] sounds, AudioSource source = null)
    {
        if (sounds.Length == 0)
        {
            return;
        }

        var index = UnityEngine.Random.Range(0, sounds.Length);
        PlaySound(sounds[index], source);
    }


    /// <summary>
    /// Restarts only for a different soundtrack. With an intro, the intro plays now and the loop is
    /// queued on the same source to start after the intro's length. Without one, the loop plays at
    /// once, or nothing plays if it has no clip.
    /// </summary>
    public void PlaySoundtrack(Soundtrack soundtrack)
    {
        if (CurrentSoundtrack != soundtrack)
        {
            CurrentSoundtrack = soundtrack;
            
            if (soundtrack.intro.audioClip)
            {
                PlaySound(soundtrack.intro, soundtrackAudioSource);
                if (soundtrack.loop.audioClip)
                {
                    PlaySound(soundtrack.loop, soundtrackAudioSource,
                        soundtrack.intro.audioClip.length);
                }
            }
            else
            {
                PlaySound(soundtrack.loop, soundtrackAudioSource);
            }
        }
    }

    /// <summary>
    /// Returns the randomly chosen soundtrack, or null for an empty array; if the pick equals
    /// CurrentSoundtrack, playback is not restarted.
    /// </summary>
    public Soundtrack PlaySoundtrack(Soundtrack[] soundtracks)
    {
        if (soundtracks.Length == 0)
        {
            return null;
        }

        var index = UnityEngine.Random.Range(0, soundtracks.Length);
        var playedOne = soundtracks[index];
        
        PlaySoundtrack(playedOne);

        return playedOne;
    }


    /// <summary>
    /// Cancels a queued intro-to-loop start first, so the loop cannot begin after the soundtrack
    /// was stopped.
    /// </summary>
    public void StopSoundtrack()
    {
        Coroutine delayed;
        if (_playDelayed.TryGetValue(soundtrackAudioSource, out delayed))
        {
            if (delayed != null)
            {
                StopCoroutine(delayed);
            }

            _playDelayed.Remove(soundtrackAudioSource);
        }

        soundtrackAudioSource.Stop();
        // Clearing it lets the next PlaySoundtrack restart even the same soundtrack.
        CurrentSoundtrack = null;
    }


    /// <summary>
    /// Only the volume is forwarded, so announcer clips use the default pitch of 1.
    /// </summary>
    public void PlayAnnouncer(SoundEffect sound)
    {
        if (sound.audioClip)
        {
            PlayAnnouncer(sound.audioClip, sound.volume);
        }
    }


    public void PlayAnnouncer(AudioClip clip, float volume = 1f, float minPitch = 1f, float maxPitch = 1f)
    {
        if (GameplayController.DEBUG.disableAnnouncer)
        {
            return;
        }

        // Plays immediately on the shared announcer source, which also cancels any pending delayed
        // play on it.
        PlaySound(clip, announcersAudioSource, volume: volume, minPitch: minPitch, maxPitch: maxPitch);
    }

    
    /// <summary>
    /// Plays a given sound effect at the position of character's xForm
    /// </summary>
    /// <param name="character">Character whose xForm we should use for source position</param>
    /// <param name="soundEffect">Sound effect to play</param>
    /// <param name="overrideOutput">Mixer group to use instead of the source's own output</param>
    public SoundFxActivator PlayCharacterSound(BrawlerCharacter character, SoundEffect soundEffect, AudioMixerGroup overrideOutput = null)
    {
        if (!character)
        {
            return null;
        }

        // Prefers charRoot over XFrom when the character has one.
        var source = character.XFrom;
        if (character.charRoot)
        {
            source = character.charRoot;
        }

        return PlayCharacterSound(source, soundEffect, overrideOutput);
    }

    public SoundFxActivator PlayCharacterSound(Transform target, SoundEffect soundEffect,
        AudioMixerGroup overrideOutput = null)
    {
        return PlayGameplaySound(EntryPoint.GLOBAL_CONFIG.audioOptions.characterAudioSourcePrefab, target,
            soundEffect, overrideOutput);
    }
    
    /// <summary>
    /// Returns null when the target or clip is missing or a replay is being skipped; otherwise
    /// returns the pooled activator, which is null if the pool gives nothing. Voice effects always
    /// go to voiceMixerGroup, whatever overrideOutput is.
    /// </summary>
    public SoundFxActivator PlayGameplaySound(SoundFxActivator audioSourcePrefab, Transform target, SoundEffect soundEffect,
        AudioMixerGroup overrideOutput = null)
    {
        if (!target || !soundEffect.audioClip || GameplayController.IsSkippingReplay)
        {
            return null;
        }

        if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.logSounds)
        {
            Debug.Log("Sound on " + target + ": " + soundEffect.audioClip, soundEffect.audioClip);
        }

        var audioSource = ObjectPool.GetObject(audioSourcePrefab);
        if (audioSource)
        {
            if (soundEffect.isVoiceFX)
            {
                audioSource.Play(target, soundEffect, voiceMixerGroup);
            }
            else
            {
                audioSource.Play(target, soundEffect, overrideOutput);
            }
        }

        return audioSource;
    }


    /// <summary>
    /// Plays each effect whose casting frame equals currentFrame and which is not yet cast. The
    /// casted flag lives on the SoundEffect itself and stays set until cleared, for example by
    /// SetCasted.
    /// </summary>
    public void PlayBaicMoveSoundsForCurrentFrame(BasicMoveInfo basicMove, BrawlerCharacter character, int currentFrame)
    {
        SoundEffect[] soundEffects = basicMove.soundEffects;

        // For non-blend-tree moves with per-clip effects, the second effect set applies while
        // clip2 is the playing animation.
        if(!basicMove.IsBlendTree && basicMove.UsesIndividualClipEffects && character.MecanimHelper.CurrentAnimationData.clip == basicMove.clip2)
        {
             soundEffects = basicMove.soundEffects2;
        }

        int len = soundEffects.Length;

        if(len > 0)
        {
            for(int i = 0; i < len; i++)
            {
                var seff = soundEffects[i];

                int castingFrame = seff.castingFrame;

                // For the locomotion blend tree, casting frames measured against clip2 are
                // rescaled to the current clip. For example, frame 10 on a 1.0 s clip2 with a 0.6
                // s current clip gives round(10·0.6/1.0) = 6.
                if(basicMove.IsBlendTree && basicMove == character.MovesHelper.BasicMoves.bm_locomotion)
                {
                    castingFrame = Mathf.RoundToInt(castingFrame * character.MecanimHelper.GetCurrentClipLength() / basicMove.clip2.length);
                }

                if (!seff.casted && castingFrame == currentFrame)
                {
                    PlayCharacterSound(character, seff, basicMove.soundOutput);

                    seff.casted = true;
                }
            }
        }
    }


    /// <summary>
    /// Cast state is kept per move instance in soundEffectsCasted, indexed in parallel with
    /// Move.soundEffects. Auto-kill sounds are handed to the move, which may receive null if the
    /// pool yielded none.
    /// </summary>
    public void PlayMoveSoundsForCurrentFrame(CurrentMoveInfo currentMove, BrawlerCharacter character)
    {
        if (currentMove.Move)
        {
            int len = currentMove.Move.soundEffects.Length;

            if (len > 0)
            {
                for (int i = 0; i < len; i++)
                {
                    var seff = currentMove.Move.soundEffects[i];

                    if (!currentMove.soundEffectsCasted[i] && seff.castingFrame == currentMove.currentFrame)
                    {
                        SoundFxActivator source = PlayCharacterSound(character, seff, currentMove.Move.soundOutput);

                        currentMove.soundEffectsCasted[i] = true;

                        if (seff.autoKill)
                        {
                            currentMove.AddAutoKillSound(source);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Sets every effect's casted flag; clearing it lets PlayBaicMoveSoundsForCurrentFrame fire
    /// those effects again.
    /// </summary>
    public static void SetCasted(SoundEffect[] soundEffects, bool casted)
    {
        for (int i = soundEffects.Length - 1; i >= 0; i--)
        {
            soundEffects[i].casted = casted;
        }
    }
    //----------

    #endregion
    #region SnapShots & MixerEffects
    //========================================================================================
    //	GENERIC
    //========================================================================================
    public void SetGameplayDefaultSnapshot(float transitionDuration = 0f)
    {
        // A level's own default snapshot, when set, takes precedence over the manager's.
        var snapShot = defaultSnapshot;
        if (LevelSetup.Instance && LevelSetup.Instance.defaultSnapshot)
        {
            snapShot = LevelSetup.Instance.defaultSnapshot;
        }
        
        snapShot.TransitionTo(transitionDuration);
    }


    public void MuteEnvironmentFX()
    {
        // -80 dB is the mixer's floor.
        audioMixer.SetFloat("EnvFXVolume", -80);
    }

    public void FadeInEnvironmentFX(float fadeTime)
    {
        StartCoroutine(FadeEnvFX(fadeTime));
    }
    
    public void FadeOutEnvironmentFX(float fadeTime)
    {
        StartCoroutine(FadeEnvFX(fadeTime, true));
    }

    /// <summary>
    /// Fading in runs from -80 to 0 dB; fading out runs from the current value to -80 dB. The
    /// interpolation is linear in dB and uses unscaled time, so it continues while the game is
    /// paused.
    /// </summary>
    private IEnumerator FadeEnvFX(float fadeTime, bool fadeOut = false)
    {
        var time = 0f;

        var min = -80f;
        var max = 0f;

        if (fadeOut)
        {
            audioMixer.GetFloat("EnvFXVolume", out min);
            max = -80f;
        }

        while (time < fadeTime)
        {
            audioMixer.SetFloat("EnvFXVolume", Mathf.Lerp(min, max, time / fadeTime));
            time += Time.unscaledDeltaTime;

            yield return null;
        }
        
        // Sets the exact end value after the loop; with a fadeTime of 0 or less, only this line
        // takes effect.
        audioMixer.SetFloat("EnvFXVolume", max);
    }
    #endregion
    #endregion
}
