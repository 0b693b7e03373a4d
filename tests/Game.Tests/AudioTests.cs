/*
 * Checks how AudioManager turns the percentage sliders of the audio settings into decibels on its
 * AudioMixer's exposed parameters. It also checks how the manager reacts to focus changes and how
 * it fades the ambience group. Each test makes the manager with a new mixer inside a SaveWorld and
 * reads parameters back through Mixer. Settings reach the mixer once MarkedChanged is called on
 * them.
 */
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioTests
{
	/// <summary>
	/// Fails with the parameter's name when the mixer does not expose it, instead of returning 0.
	/// </summary>
	private static float Mixer(AudioManager audio, string parameter)
	{
		float value;
		Assert.True(audio.audioMixer.GetFloat(parameter, out value), parameter);
		return value;
	}

	private static AudioManager MakeAudioManager(SaveWorld world)
	{
		AudioManager audio = world.Make<AudioManager>("AudioManager");
		audio.audioMixer = new AudioMixer();
		return audio;
	}

	[Fact]
	public void TheAudioSettingsDriveTheMixerVolumes()
	{
		using (SaveWorld world = new SaveWorld())
		{
			world.LoadMainPlayer();
			AudioManager audio = MakeAudioManager(world);
			// Initialize reads the loaded player's settings, so LoadMainPlayer has to come first.
			audio.Initialize();
			// Percentages as decibels: 100 is 0 dB, 70 about -3.1 dB.
			Assert.Equal(0f, Mixer(audio, "MasterVolume"));
			Assert.Equal(-3.098f, Mixer(audio, "SFXVolume"), 3);
			Assert.Equal(-3.098f, Mixer(audio, "MusicVolume"), 3);
			Assert.Equal(-3.098f, Mixer(audio, "VoiceVolume"), 3);

			// The audio tab's sliders.
			AudioSettings settings = GameSettings.CurrentSettings.AudioSettings;
			settings.masterVolume = 50f;
			settings.musicVolume = 10f;
			settings.voiceVolume = 0f;
			settings.MarkedChanged(true);
			// Each value is 20·log10 of the fraction: 50 % gives 20·log10(0.5) ≈ -6.021 dB and 10
			// % gives -20 dB, while the default 70 % gives the -3.098 above.
			Assert.Equal(-6.021f, Mixer(audio, "MasterVolume"), 3);
			Assert.Equal(-20f, Mixer(audio, "MusicVolume"), 3);
			// Silence is the mixer's floor, not minus infinity.
			Assert.Equal(-80f, Mixer(audio, "VoiceVolume"));
		}
	}

	[Fact]
	public void LosingFocusSilencesMusicAndAmbienceUnlessMusicMayPlayInTheBackground()
	{
		using (SaveWorld world = new SaveWorld())
		{
			world.LoadMainPlayer();
			AudioManager audio = MakeAudioManager(world);
			audio.Initialize();
			AudioSettings settings = GameSettings.CurrentSettings.AudioSettings;
			settings.musicVolume = 10f;
			settings.MarkedChanged(true);

			// RequireReceiver makes SendMessage throw if nothing on the object handles
			// OnApplicationFocus.
			audio.gameObject.SendMessage("OnApplicationFocus", false, SendMessageOptions.RequireReceiver);
			Assert.Equal(-80f, Mixer(audio, "MusicVolume"));
			Assert.Equal(-80f, Mixer(audio, "EnvFXVolume"));
			// Focus does not touch master; only music and ambience are muted.
			Assert.Equal(0f, Mixer(audio, "MasterVolume"));
			audio.gameObject.SendMessage("OnApplicationFocus", true, SendMessageOptions.RequireReceiver);
			// Regaining focus restores music to its setting (10 %, so -20 dB) and ambience to 0
			// dB.
			Assert.Equal(-20f, Mixer(audio, "MusicVolume"), 3);
			Assert.Equal(0f, Mixer(audio, "EnvFXVolume"));

			settings.playMusicInBackground = true;
			audio.gameObject.SendMessage("OnApplicationFocus", false, SendMessageOptions.RequireReceiver);
			Assert.Equal(-20f, Mixer(audio, "MusicVolume"), 3);
		}
	}

	[Fact]
	public void AmbienceFadesOverUnscaledTimeToItsEndLevel()
	{
		using (SaveWorld world = new SaveWorld())
		{
			AudioManager audio = MakeAudioManager(world);
			audio.MuteEnvironmentFX();
			audio.FadeInEnvironmentFX(0.5f);
			// Time.timeScale is global, so it is saved here and restored in finally, keeping later
			// tests unaffected.
			float timeScale = Time.timeScale;
			// A paused game: the fade still runs.
			Time.timeScale = 0f;
			try
			{
				// Fifteen frames into a fade from -80 dB, the level lies between -60 and -20;
				// after 35 frames in all, it has reached 0.
				EngineLoop.Run(15);
				float halfway = Mixer(audio, "EnvFXVolume");
				Assert.InRange(halfway, -60f, -20f);
				EngineLoop.Run(20);
				Assert.Equal(0f, Mixer(audio, "EnvFXVolume"));

				// Out from where it is; no time at all ends it at once.
				audio.FadeOutEnvironmentFX(0f);
				EngineLoop.Run(1);
				Assert.Equal(-80f, Mixer(audio, "EnvFXVolume"));
			}
			finally
			{
				Time.timeScale = timeScale;
			}
		}
	}
}
