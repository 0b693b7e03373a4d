/*
 * Sets which post-processing effects run on this camera from the current graphics settings, and
 * fades a blur in or out on request. Awake records the profile's starting toggles for five effects
 * as a baseline and applies the settings. It then reapplies them whenever the graphics settings
 * raise OnSettingUpdated; OnDestroy removes that handler. The quality paths only restore tracked
 * effects to that baseline or turn them off, so any of the five that starts disabled in the
 * profile stays off. The PC, Xbox, PS4 and Switch variants also set antialiasing and extra effects
 * by hardware and by the player count from PlayersInScene.
 */
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;


public class CameraEffectsManager : MonoBehaviour
{
	[Header("All Post Process Effects")]
	//Assign the script that you want to control here in the inspector
	public BlurOptimized effectBlur;
	public SunShafts effectSunShafts;
	public UnityEngine.PostProcessing.PostProcessingBehaviour postProcessBehaviour;
	public UnityStandardAssets.ImageEffects.DepthOfField effectDepthOfField;

	/// <summary>
	/// Baseline flags read from the profile in Awake; Medium, High and the console paths restore
	/// effects to these values.
	/// </summary>
	private bool _bloom;
	private bool _chromatic;
	private bool _grain;
	private bool _vignette;
	private bool _ao;

	[Header("Blur")]
	public float	maxBlurSize = 4.0f;		//How much we want to blur


	void Awake()
	{
		// Without EntryPoint.Instance nothing is set up, including the settings subscription.
		if(EntryPoint.Instance == null)
			return;

		//Find the script if we haven't assigned it
		if(!this.effectSunShafts)
			this.effectSunShafts = GetComponent<SunShafts>();

		//Get refs to starting settings
		if(this.effectBlur)
			this.effectBlur.enabled = false;


		//Get refs to starting settings
		this._bloom = this.postProcessBehaviour.profile.bloom.enabled;
		this._chromatic = this.postProcessBehaviour.profile.chromaticAberration.enabled;
		this._grain = this.postProcessBehaviour.profile.grain.enabled;
		this._vignette = this.postProcessBehaviour.profile.vignette.enabled;
		this._ao = this.postProcessBehaviour.profile.ambientOcclusion.enabled;

		// Runs only after the baseline is captured, because a Low pass clears these profile flags
		// and reading them afterwards would lose the starting values.
		SetupAfterEffectQuality();

		if(EntryPoint.Instance)
		{
			GameSettings.CurrentSettings.GraphicsSettings.OnSettingUpdated += this.CurrentSettings_OnSettingsUpdated;
		}
		CurrentSettings_OnSettingsUpdated();
	}

	private void OnDestroy()
	{
		//Unsubscribe from events
		if(EntryPoint.Instance && GameSettings.CurrentSettings != null)
		{
			// Uses the same EntryPoint.Instance condition under which Awake subscribed, and also
			// needs CurrentSettings to be non-null.
			GameSettings.CurrentSettings.GraphicsSettings.OnSettingUpdated -= this.CurrentSettings_OnSettingsUpdated;
		}
	}

	private void CurrentSettings_OnSettingsUpdated()
	{
		SetupAfterEffectQuality();
	}

	void SetupAfterEffectQuality()
	{
		// Only the PC path is taken from here.
		SetupPCGraphics();
	}

	void SetupPCGraphics()
	{
		var graphicsSettings = GameSettings.CurrentSettings.GraphicsSettings;

		// Low turns off all five tracked effects and sun shafts. Medium restores only bloom and
		// vignette. High restores all five and turns sun shafts on. Any other value leaves them as
		// they are.
		switch (graphicsSettings.advancedGraphicsSettings.effectsQuality)
		{
			case GraphicsSettings.EffectsQuality.Low:
				//Disable effects if our graphics settings say so
				this.postProcessBehaviour.profile.bloom.enabled = false;
				this.postProcessBehaviour.profile.chromaticAberration.enabled = false;
				this.postProcessBehaviour.profile.grain.enabled = false;
				this.postProcessBehaviour.profile.vignette.enabled = false;
				this.postProcessBehaviour.profile.ambientOcclusion.enabled = false;

				if(this.effectSunShafts)
					this.effectSunShafts.enabled = false;

				break;

			case GraphicsSettings.EffectsQuality.Medium:

				this.postProcessBehaviour.profile.bloom.enabled = this._bloom;
				this.postProcessBehaviour.profile.chromaticAberration.enabled = false;
				this.postProcessBehaviour.profile.grain.enabled = false;
				this.postProcessBehaviour.profile.vignette.enabled = this._vignette;
				this.postProcessBehaviour.profile.ambientOcclusion.enabled = false;

				if(this.effectSunShafts)
					this.effectSunShafts.enabled = false;

				break;

			case GraphicsSettings.EffectsQuality.High:
				//Set the effects back if our graphics settings don't say disable
				this.postProcessBehaviour.profile.bloom.enabled = this._bloom;
				this.postProcessBehaviour.profile.chromaticAberration.enabled = this._chromatic;
				this.postProcessBehaviour.profile.grain.enabled = this._grain;
				this.postProcessBehaviour.profile.vignette.enabled = this._vignette;
				this.postProcessBehaviour.profile.ambientOcclusion.enabled = this._ao;

				if(this.effectSunShafts)
					this.effectSunShafts.enabled = true;

				break;
		}

		// Set on every pass whatever the quality: FXAA at its Quality preset.
		this.postProcessBehaviour.profile.antialiasing.enabled = true;
		this.postProcessBehaviour.profile.antialiasing.settings =  new UnityEngine.PostProcessing.AntialiasingModel.Settings
		{
			//FXAA
			method = UnityEngine.PostProcessing.AntialiasingModel.Method.Fxaa,
			fxaaSettings = new UnityEngine.PostProcessing.AntialiasingModel.FxaaSettings
			{
				preset = UnityEngine.PostProcessing.AntialiasingModel.FxaaPreset.Quality
			}
		};

		// Motion blur and the legacy depth-of-field script follow their own toggles, independent
		// of the quality level.
		this.postProcessBehaviour.profile.motionBlur.enabled = graphicsSettings.advancedGraphicsSettings.effectMotionBlur;

		if(this.effectDepthOfField)
			this.effectDepthOfField.enabled = graphicsSettings.advancedGraphicsSettings.effectDepthOfField;
	}

	void SetupXboxGraphics()
	{
		GameSettings.CurrentSettings.GraphicsSettings.ApplySettings();

		// Xbox One X keeps all five baseline effects and settings-driven motion blur; other models
		// keep only bloom and vignette and drop motion blur.
		if(GraphicsSettings.IsXboxOneX())
		{
			this.postProcessBehaviour.profile.bloom.enabled = this._bloom;
			this.postProcessBehaviour.profile.chromaticAberration.enabled = this._chromatic;
			this.postProcessBehaviour.profile.grain.enabled = this._grain;
			this.postProcessBehaviour.profile.vignette.enabled = this._vignette;
			this.postProcessBehaviour.profile.ambientOcclusion.enabled = this._ao;
			this.postProcessBehaviour.profile.motionBlur.enabled = GameSettings.CurrentSettings.GraphicsSettings.advancedGraphicsSettings.effectMotionBlur;
		}
		else
		{
			this.postProcessBehaviour.profile.bloom.enabled = this._bloom;
			this.postProcessBehaviour.profile.chromaticAberration.enabled = false;
			this.postProcessBehaviour.profile.grain.enabled = false;
			this.postProcessBehaviour.profile.vignette.enabled = this._vignette;
			this.postProcessBehaviour.profile.ambientOcclusion.enabled = false;
			this.postProcessBehaviour.profile.motionBlur.enabled = false;
			//PerformanceUpdate
			var playersInScene = PlayersInScene();
			// With four or more players, Unity quality settings are lowered. The originals are
			// cached only when no cache exists, so repeated passes keep the first values.
			if(playersInScene > 3)
			{
				if(ConsoleHelper.XBoxGraphicsSettingsCacheHACK == null)
				{
					ConsoleHelper.XBoxGraphicsSettingsCacheHACK = new XBoxGraphicsSettingsCacheHACK
					{
						pixelLightCount = QualitySettings.pixelLightCount,
						shadows = QualitySettings.shadows,
						shadowResolution = QualitySettings.shadowResolution,
						shadowProjection = QualitySettings.shadowProjection,
						shadowCascades = QualitySettings.shadowCascades,
						softParticles = QualitySettings.softParticles,
						antiAliasing = QualitySettings.antiAliasing,
					};
				}
				QualitySettings.pixelLightCount = 2;
				// Two named stages lose shadows entirely; all other stages fall back to hard
				// shadows.
				if(Singleton<MenuSelections>.Instance.CurrentLevel != null &&
					(Singleton<MenuSelections>.Instance.CurrentLevel.level == "Stage - Jungle_Burning" ||
					 Singleton<MenuSelections>.Instance.CurrentLevel.level == "Stage - Jungle_Night"))
				{
					QualitySettings.shadows = ShadowQuality.Disable;
				}
				else
				{
					QualitySettings.shadows = ShadowQuality.HardOnly;
				}
				// 0 turns MSAA off.
				QualitySettings.antiAliasing = 0;
			}
			else
			{
				// At three or fewer players the cached values are put back and the cache is
				// cleared, so the next crowded pass captures fresh values.
				if(ConsoleHelper.XBoxGraphicsSettingsCacheHACK != null)
				{
					QualitySettings.pixelLightCount = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.pixelLightCount;
					QualitySettings.shadows = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.shadows;
					QualitySettings.shadowResolution = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.shadowResolution;
					QualitySettings.shadowProjection = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.shadowProjection;
					QualitySettings.shadowCascades = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.shadowCascades;
					QualitySettings.softParticles = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.softParticles;
					QualitySettings.antiAliasing = ConsoleHelper.XBoxGraphicsSettingsCacheHACK.antiAliasing;
					ConsoleHelper.XBoxGraphicsSettingsCacheHACK = null;
				}
			}
		}

		if(this.effectSunShafts)
			this.effectSunShafts.enabled = true;

		if(this.effectDepthOfField)
			this.effectDepthOfField.enabled = false;

		this.postProcessBehaviour.profile.antialiasing.enabled = true;
		this.postProcessBehaviour.profile.antialiasing.settings =  new UnityEngine.PostProcessing.AntialiasingModel.Settings
		{
			//FXAA
			method = UnityEngine.PostProcessing.AntialiasingModel.Method.Fxaa,
			fxaaSettings = new UnityEngine.PostProcessing.AntialiasingModel.FxaaSettings
			{
				preset = UnityEngine.PostProcessing.AntialiasingModel.FxaaPreset.Quality
			}
		};
	}

	void SetupPS4Graphics()
	{
		GameSettings.CurrentSettings.GraphicsSettings.ApplySettings();

		// PS4 Pro keeps all five baseline effects; other models keep only bloom and vignette.
		if(GraphicsSettings.IsPS4Pro())
		{
			this.postProcessBehaviour.profile.bloom.enabled = this._bloom;
			this.postProcessBehaviour.profile.chromaticAberration.enabled = this._chromatic;
			this.postProcessBehaviour.profile.grain.enabled = this._grain;
			this.postProcessBehaviour.profile.vignette.enabled = this._vignette;
			this.postProcessBehaviour.profile.ambientOcclusion.enabled = this._ao;
		}
		else
		{
			this.postProcessBehaviour.profile.bloom.enabled = this._bloom;
			this.postProcessBehaviour.profile.chromaticAberration.enabled = false;
			this.postProcessBehaviour.profile.grain.enabled = false;
			this.postProcessBehaviour.profile.vignette.enabled = this._vignette;
			this.postProcessBehaviour.profile.ambientOcclusion.enabled = false;
		}
		var playersInScene = PlayersInScene();
		// Shaders whose LOD exceeds this limit fall back to lower subshaders: three or more
		// players get the 8000 cap, fewer get 10000.
		if(playersInScene > 2)
		{
			Shader.globalMaximumLOD = 8000;
		}
		else
		{
			Shader.globalMaximumLOD = 10000;
		}

		if(this.effectSunShafts)
			this.effectSunShafts.enabled = true;

		if(this.effectDepthOfField)
			this.effectDepthOfField.enabled = false;

		this.postProcessBehaviour.profile.antialiasing.enabled = true;
		this.postProcessBehaviour.profile.motionBlur.enabled = false;
		this.postProcessBehaviour.profile.antialiasing.settings =  new UnityEngine.PostProcessing.AntialiasingModel.Settings
		{
			//FXAA
			method = UnityEngine.PostProcessing.AntialiasingModel.Method.Fxaa,
			fxaaSettings = new UnityEngine.PostProcessing.AntialiasingModel.FxaaSettings
			{
				preset = UnityEngine.PostProcessing.AntialiasingModel.FxaaPreset.Quality
			}
		};
	}

	/// <summary>
	/// Counts player setup slots 0 to 7 that are marked IsPlaying; the console paths use this count
	/// to scale effects down.
	/// </summary>
	private int PlayersInScene()
	{
		int playersInScene = 0;
		for(int currentPlayer = 0; currentPlayer < 8; currentPlayer ++)
		{
			PlayerSetup player = Singleton<MenuSelections>.Instance.GetPlayerSetup(currentPlayer);
			if(player.IsPlaying)
			{
				playersInScene++;
			}
		}
		return playersInScene;
	}

	void SetupSwitchGraphics()
	{
		GameSettings.CurrentSettings.GraphicsSettings.ApplySettings();

		int playersInScene = PlayersInScene();

		// Switch keeps only colour grading and fog from the profile. Whatever the baseline, every
		// tracked effect is turned off, along with reflections, both depth-of-field effects,
		// motion blur, eye adaptation and the user LUT.
		this.postProcessBehaviour.profile.colorGrading.enabled = true;
		this.postProcessBehaviour.profile.fog.enabled = true;
		this.postProcessBehaviour.profile.bloom.enabled = false;
		this.postProcessBehaviour.profile.chromaticAberration.enabled = false;
		this.postProcessBehaviour.profile.grain.enabled = false;
		this.postProcessBehaviour.profile.ambientOcclusion.enabled = false;
		this.postProcessBehaviour.profile.screenSpaceReflection.enabled = false;
		this.postProcessBehaviour.profile.depthOfField.enabled = false;
		this.postProcessBehaviour.profile.motionBlur.enabled = false;
		this.postProcessBehaviour.profile.eyeAdaptation.enabled = false;
		this.postProcessBehaviour.profile.userLut.enabled = false;
		this.postProcessBehaviour.profile.vignette.enabled = false;

		if(this.effectDepthOfField)
			this.effectDepthOfField.enabled = false;

		// Up to two players get FXAA; more players lose both antialiasing and sun shafts.
		if(playersInScene <= 2)
		{
			this.postProcessBehaviour.profile.antialiasing.enabled = true;
			this.postProcessBehaviour.profile.antialiasing.settings =  new UnityEngine.PostProcessing.AntialiasingModel.Settings
			{
				//FXAA
				method = UnityEngine.PostProcessing.AntialiasingModel.Method.Fxaa,
				fxaaSettings = new UnityEngine.PostProcessing.AntialiasingModel.FxaaSettings
				{
					preset = UnityEngine.PostProcessing.AntialiasingModel.FxaaPreset.Quality
				}
			};

			// On the named sunset stage sun shafts are left as they were; on every other stage
			// they are switched off.
			if(Singleton<MenuSelections>.Instance.CurrentLevel.level != "Stage - Nevada_Flat_Sunset")
			{
				if(this.effectSunShafts)
					this.effectSunShafts.enabled = false;
			}
		}
		else
		{
			this.postProcessBehaviour.profile.antialiasing.enabled = false;
			if(this.effectSunShafts)
				this.effectSunShafts.enabled = false;
		}
	}

	//Starting point of blur functionality
	public void BlurScene(bool value, float time)
	{
		// Nothing happens without a blur component.
		if(this.effectBlur)
			StartCoroutine(this.FadeInBlur(value, time));
	}

	IEnumerator FadeInBlur(bool value, float time)
	{
		// Real time is used, so the fade advances even when Time.timeScale is 0.
		var startTime = Time.realtimeSinceStartup;
		if(value)
			this.effectBlur.enabled = true;

		//Lerp over a specified time and set the blur to value
		while(Time.realtimeSinceStartup - startTime < time)
		{
			// Example: with time 0.5 and maxBlurSize 4, the fade-in gives 2 after 0.25 s. The loop
			// stops before the factor reaches 1, so blurSize ends just short of its end value.
			if(value)
				this.effectBlur.blurSize = Mathf.Lerp(0, this.maxBlurSize, (Time.realtimeSinceStartup - startTime) / time);
			else
				this.effectBlur.blurSize = Mathf.Lerp(this.maxBlurSize, 0, (Time.realtimeSinceStartup - startTime) / time);

			yield return null;
		}

		// A zero or negative time skips the loop: fading in just enables the blur at its current
		// size, and fading out disables it at once.
		if(!value)
			this.effectBlur.enabled = false;
	}
}
