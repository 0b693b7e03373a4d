/*
 * Defines the player's saved settings groups (graphics, controls, audio, gameplay, game mode,
 * practice) and the GameSettings object that creates, loads and applies them together. Each group
 * derives from SaveSettings and is built with its own prefs prefix. On first run it writes its
 * defaults, or in graphics' case values read back from Unity's current state, instead of loading.
 * Graphics settings convert enum choices into Unity QualitySettings and Screen values, and use
 * reflection over public fields for equality and for detecting changes that need an explicit
 * apply. GameSettings loads all groups in sequence, clears the first-run flag and forwards
 * ApplySettings to five of the groups.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewired;
using UnityEngine;
using Resolution = UnityEngine.Resolution;
using Screen = UnityEngine.Screen;

[System.Serializable]
public class GraphicsSettings : SaveSettings {

	public enum TextureQuality {
		Low,
		Medium,
		High
	}

	public enum TextureFilteringQuality {
		Low,
		Medium,
		High
	}

	public enum ShadowQuality {
		Low,
		Medium,
		High,
		Ultra
	}

	public enum EffectsQuality {
		Low,
		Medium,
		High
	}

	public enum AntialiasingQuality {
		Off,
		_2x,
		_4x,
		_8x
	}

	/// <summary>
	/// Low to Ultra cast directly to a Unity quality level index in ApplySettings, so the enum
	/// order must match the project's quality levels; Custom keeps whatever advanced settings the
	/// player chose.
	/// </summary>
	public enum GraphicsQuality {
		Low,
		Medium,
		High,
		Ultra,
		Custom
	}

	[System.Serializable]
	public class AdvancedGraphicsSettings {

		/// <summary>
		/// Only fields marked NeedsApply are compared when NeedsApplyChangedInternal recurses into
		/// this class, so the effects, depth of field and motion blur fields never trigger an apply
		/// prompt.
		/// </summary>
		[NeedsApply]
		public TextureQuality textureQuality = TextureQuality.High;

		[NeedsApply]
		public TextureFilteringQuality textureFilteringQuality = TextureFilteringQuality.High;

		[NeedsApply]
		[DefaultValue(Value = ShadowQuality.High)]
		public ShadowQuality shadowQuality = ShadowQuality.High;

		public EffectsQuality effectsQuality = EffectsQuality.High;

		public bool effectDepthOfField = true;

		public bool effectMotionBlur = false;

		[NeedsApply]
		[DefaultValue(Value = AntialiasingQuality._4x)]
		public AntialiasingQuality antialiasingQuality = AntialiasingQuality._4x;

		public AdvancedGraphicsSettings() {
		}

		//Deep copy
		public AdvancedGraphicsSettings(AdvancedGraphicsSettings otherSettings) {
			textureQuality = otherSettings.textureQuality;
			textureFilteringQuality = otherSettings.textureFilteringQuality;
			shadowQuality = otherSettings.shadowQuality;
			effectsQuality = otherSettings.effectsQuality;
			effectDepthOfField = otherSettings.effectDepthOfField;
			effectMotionBlur = otherSettings.effectMotionBlur;
			antialiasingQuality = otherSettings.antialiasingQuality;
		}

		/// <summary>
		/// Maps to Unity's masterTextureLimit, the number of top mip levels skipped: High gives 0
		/// (full size), Medium 1 (half), Low 2 (quarter).
		/// </summary>
		internal int GetMasterTextureLimit() {
			switch (textureQuality) {
				case TextureQuality.Low:
					return 2;
				case TextureQuality.Medium:
					return 1;
				case TextureQuality.High:
					return 0;
				default:
					return 0;
			}
		}


		/// <summary>
		/// Reverse of GetMasterTextureLimit; any limit other than 1 or 2, including 3 or more,
		/// becomes High.
		/// </summary>
		public void SetMasterTextureLimitActual() {
			switch (QualitySettings.masterTextureLimit) {
				case 2:
					textureQuality = TextureQuality.Low;
					break;
				case 1:
					textureQuality = TextureQuality.Medium;
					break;
				case 0:
				default:
					textureQuality = TextureQuality.High;
					break;
			}
		}

		/// <summary>
		/// Returns the MSAA sample count, e.g. _8x gives 8; an unexpected value falls back to 4.
		/// </summary>
		public int GetAntialisingQuality() {
			switch (antialiasingQuality) {
				case AntialiasingQuality.Off:
					return 0;
				case AntialiasingQuality._2x:
					return 2;
				case AntialiasingQuality._4x:
					return 4;
				case AntialiasingQuality._8x:
					return 8;
				default:
					return 4;
			}
		}

		/// <summary>
		/// Low and Medium both give hard shadows only; High and Ultra allow soft shadows too.
		/// </summary>
		public UnityEngine.ShadowQuality GetShadowQuality() {
			switch (shadowQuality) {
				case ShadowQuality.Low:
					return UnityEngine.ShadowQuality.HardOnly;
				case ShadowQuality.Medium:
					return UnityEngine.ShadowQuality.HardOnly;
				default:
					return UnityEngine.ShadowQuality.All;

			}
		}

		/// <summary>
		/// Low and Medium give 0 cascades, High 2 and Ultra 4.
		/// </summary>
		public int GetShadowCascades() {
			switch (shadowQuality) {
				case ShadowQuality.Low:
				case ShadowQuality.Medium:
					return 0;
				case ShadowQuality.High:
					return 2;
				case ShadowQuality.Ultra:
					return 4;
				default:
					return 2;
			}
		}

		internal ShadowResolution GetShadowsResolution() {
			switch (shadowQuality) {
				case ShadowQuality.Low:
					return ShadowResolution.Low;
				case ShadowQuality.High:
					return ShadowResolution.High;
				case ShadowQuality.Ultra:
					return ShadowResolution.VeryHigh;
				default:
					return ShadowResolution.Medium;
			}
		}

		public int GetPixelLightCount() {
			switch (shadowQuality) {
				case ShadowQuality.Low:
					return 1;
				case ShadowQuality.Medium:
					return 2;
				case ShadowQuality.High:
					return 3;
				case ShadowQuality.Ultra:
					return 6;
				default:
					return 2;
			}
		}

		internal AnisotropicFiltering GetAnisotropicFiltering() {
			switch (textureFilteringQuality) {
				case TextureFilteringQuality.Low:
					return AnisotropicFiltering.Disable;
				case TextureFilteringQuality.Medium:
					return AnisotropicFiltering.Enable;
				case TextureFilteringQuality.High:
				default:
					return AnisotropicFiltering.ForceEnable;
			}
		}

		/// <summary>
		/// A filtering mode with no case leaves textureFilteringQuality unchanged.
		/// </summary>
		public void SetTextureFilteringActual() {
			switch (QualitySettings.anisotropicFiltering) {
				case AnisotropicFiltering.Disable:
					textureFilteringQuality = TextureFilteringQuality.Low;
					break;
				case AnisotropicFiltering.Enable:
					textureFilteringQuality = TextureFilteringQuality.Medium;
					break;
				case AnisotropicFiltering.ForceEnable:
					textureFilteringQuality = TextureFilteringQuality.High;
					break;
			}
		}

		/// <summary>
		/// Each Unity shadow resolution maps back to one ShadowQuality, the inverse of
		/// GetShadowsResolution.
		/// </summary>
		internal void SetShadowQualityActual() {
			switch (QualitySettings.shadowResolution) {
				case ShadowResolution.Low:
					shadowQuality = ShadowQuality.Low;
					break;
				case ShadowResolution.Medium:
					shadowQuality = ShadowQuality.Medium;
					break;
				case ShadowResolution.High:
					shadowQuality = ShadowQuality.High;
					break;
				case ShadowResolution.VeryHigh:
					shadowQuality = ShadowQuality.Ultra;
					break;
			}
		}

		/// <summary>
		/// Only sample counts 0, 2, 4 and 8 are recognised; any other count keeps the current
		/// antialiasingQuality.
		/// </summary>
		internal void SetAntialiasingActual() {
			switch (QualitySettings.antiAliasing) {
				case 0:
					antialiasingQuality = AntialiasingQuality.Off;
					break;
				case 2:
					antialiasingQuality = AntialiasingQuality._2x;
					break;
				case 4:
					antialiasingQuality = AntialiasingQuality._4x;
					break;
				case 8:
					antialiasingQuality = AntialiasingQuality._8x;
					break;
			}
		}

		//NOTE: This only checks Advanced settings. For general settings you have to do it manually
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			} else {
				System.Type objType = obj.GetType();
				if (objType != GetType()) {
					return false;
				}

				// Compares every public instance field by reflection, so a new public field joins
				// the comparison with no code change; boxed enums and bools compare by value.
				FieldInfo[] myFields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
				foreach (FieldInfo field in myFields) {
					if (!Equals(field.GetValue(obj), field.GetValue(this))) {
						return false;
					}
				}
			}

			return true;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
	
	/// <summary>
	/// Excluded from serialization and, through Skip, from the prefs walk and from the reflective
	/// Equals and NeedsApply comparisons.
	/// </summary>
	[System.NonSerialized]
	[Skip]
	public Resolution[] supportedResolutions;
	
	/// <summary>
	/// Index into Screen.resolutions; on first run it is set to the entry matching the current
	/// resolution.
	/// </summary>
	[NeedsApply]
	public int resolutionIndex;

	[NeedsApply]
	public bool fullScreen = true;

	public bool displayFramerate;

	public bool capFps = true;

	public int targetFps = 120;

	public bool use4K;

	[NeedsApply]
	public GraphicsQuality graphicsQuality = GraphicsQuality.High;

	public AdvancedGraphicsSettings advancedGraphicsSettings;

	/// <summary>
	/// supportedResolutions is a snapshot taken at construction; ApplySettings reads
	/// Screen.resolutions afresh instead.
	/// </summary>
	public GraphicsSettings(string prefPrefix) : base(prefPrefix) {
		advancedGraphicsSettings = new AdvancedGraphicsSettings();
		supportedResolutions = Screen.resolutions;
	}

	//Deep copy
	public new GraphicsSettings DeepCopy() {
		return (GraphicsSettings)base.DeepCopy();
	}

	/// <summary>
	/// Presets are private, so the reflective Equals and NeedsApply walks, which request public
	/// fields only, never see them. All four keep full texture resolution and differ in filtering,
	/// shadows, effects and antialiasing.
	/// </summary>
	AdvancedGraphicsSettings lowPreset = new AdvancedGraphicsSettings() {
		textureQuality = TextureQuality.High,
		textureFilteringQuality = TextureFilteringQuality.Low,
		shadowQuality = ShadowQuality.Low,
		effectsQuality = EffectsQuality.Low,
		antialiasingQuality = AntialiasingQuality.Off,
		effectDepthOfField = false,
		effectMotionBlur = false
	};

	AdvancedGraphicsSettings mediumPreset = new AdvancedGraphicsSettings() {
		textureQuality = TextureQuality.High,
		textureFilteringQuality = TextureFilteringQuality.Medium,
		shadowQuality = ShadowQuality.Medium,
		effectsQuality = EffectsQuality.Medium,
		antialiasingQuality = AntialiasingQuality._2x,
		effectDepthOfField = true,
		effectMotionBlur = false
	};

	AdvancedGraphicsSettings highPreset = new AdvancedGraphicsSettings() {
		textureQuality = TextureQuality.High,
		textureFilteringQuality = TextureFilteringQuality.High,
		shadowQuality = ShadowQuality.High,
		effectsQuality = EffectsQuality.High,
		antialiasingQuality = AntialiasingQuality._4x,
		effectDepthOfField = true,
		effectMotionBlur = false
	};

	AdvancedGraphicsSettings ultraPreset = new AdvancedGraphicsSettings() {
		textureQuality = TextureQuality.High,
		textureFilteringQuality = TextureFilteringQuality.High,
		shadowQuality = ShadowQuality.Ultra,
		effectsQuality = EffectsQuality.High,
		antialiasingQuality = AntialiasingQuality._8x,
		effectDepthOfField = true,
		effectMotionBlur = false
	};

	public override void ApplySettings() {
		// An index at or past the resolution count, e.g. after a display change, skips the
		// resolution call rather than throwing.
		if (resolutionIndex < Screen.resolutions.Length) {
			Screen.SetResolution(Screen.resolutions[resolutionIndex].width, Screen.resolutions[resolutionIndex].height, true);
		}

		Screen.fullScreen = fullScreen;
		// The quality level is set first because switching levels loads that level's own values;
		// the advanced values assigned after it then override them.
		QualitySettings.SetQualityLevel((int) graphicsQuality, true);
		QualitySettings.antiAliasing = advancedGraphicsSettings.GetAntialisingQuality();
		QualitySettings.masterTextureLimit = advancedGraphicsSettings.GetMasterTextureLimit();
		QualitySettings.anisotropicFiltering = advancedGraphicsSettings.GetAnisotropicFiltering();
		QualitySettings.shadows = advancedGraphicsSettings.GetShadowQuality();
		QualitySettings.shadowResolution = advancedGraphicsSettings.GetShadowsResolution();
		QualitySettings.pixelLightCount = advancedGraphicsSettings.GetPixelLightCount();
		QualitySettings.shadowCascades = advancedGraphicsSettings.GetShadowCascades();

		//Frame rate cap can mess with menus, so only apply when starting the game
		if (capFps && GameplayController.Instance) {
			Application.targetFrameRate = targetFps;
		}
	}

	public static bool IsXboxOneX() {
		return false;
	}

	public static bool IsPS4Pro() {
		return false;
	}

	void ApplyPS4GraphicsSettings() {
		QualitySettings.vSyncCount = 1;
	}

	/// <summary>
	/// On XboxOne the resolution and shader LOD depend on IsXboxOneX and use4K and vsync is turned
	/// on; on other platforms only the shader LOD is set.
	/// </summary>
	void ApplyXboxGraphicsSettings() {

		if (Application.platform == RuntimePlatform.XboxOne) {
			if (IsXboxOneX()) {
				if (use4K) {
					Screen.SetResolution(3840, 2160, true);
					Shader.globalMaximumLOD = 10000;
				} else {
					Screen.SetResolution(1920, 1080, true);
					Shader.globalMaximumLOD = 20000;
				}
			} else {
				Screen.SetResolution(1920, 1080, true);
				Shader.globalMaximumLOD = 8000;
			}
			QualitySettings.vSyncCount = 1;
		} else {
			Shader.globalMaximumLOD = 8000;
		}
	}

	/// <summary>
	/// Overwrites the quality values with a fixed set, regardless of the fields of this class.
	/// </summary>
	void ApplySwitchGraphicsSettings() {
			QualitySettings.pixelLightCount = 2;
			QualitySettings.masterTextureLimit = 0;
			QualitySettings.antiAliasing = 0;
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
			QualitySettings.softParticles = true;
			QualitySettings.realtimeReflectionProbes = false;
			QualitySettings.billboardsFaceCameraPosition = true;
			QualitySettings.shadows = UnityEngine.ShadowQuality.Disable;
			QualitySettings.vSyncCount = 0;
			QualitySettings.lodBias = 0.5f;
			QualitySettings.maximumLODLevel = 0;
			QualitySettings.particleRaycastBudget = 4;
			QualitySettings.asyncUploadTimeSlice = 15;
			QualitySettings.asyncUploadBufferSize = 10;
			Shader.globalMaximumLOD = 8000;
	}

	/// <summary>
	/// Quality levels above 3 have no case and leave graphicsQuality as it was.
	/// </summary>
	void SetGraphicsQualityLevelActual() {
		switch (QualitySettings.GetQualityLevel()) {
			case 0:
				graphicsQuality = GraphicsQuality.Low;
				break;
			case 1:
				graphicsQuality = GraphicsQuality.Medium;
				break;
			case 2:
				graphicsQuality = GraphicsQuality.High;
				break;
			case 3:
				graphicsQuality = GraphicsQuality.Ultra;
				break;
		}
	}
	/// <summary>
	/// On later runs the saved values are loaded by the base class; on first run the settings are
	/// instead taken from Unity's current state and saved, so the stored values match what is on
	/// screen.
	/// </summary>
	public override void Load(PlatformPlayerData pData, bool firstRun) {
		if (!firstRun) {
			base.Load(pData, firstRun);
		} else {
			// Finds the first supported resolution equal in width and height to the current one;
			// with no match resolutionIndex stays at its default of 0.
			for (int i = 0; i < supportedResolutions.Length; i++) {
				var resolution = supportedResolutions[i];
				if (resolution.width == Screen.currentResolution.width) {
					if (resolution.height == Screen.currentResolution.height) {
						resolutionIndex = i;
						break;
					}
				}
			}

			advancedGraphicsSettings.SetMasterTextureLimitActual();
			advancedGraphicsSettings.SetShadowQualityActual();
			advancedGraphicsSettings.SetAntialiasingActual();
			advancedGraphicsSettings.SetTextureFilteringActual();
			SetGraphicsQualityLevelActual();

			// Persists the values just read so the next run goes through the normal load path.
			Save(pData);
		}
	}

	/// <summary>
	/// Call after changing graphicsQuality to refresh the advanced values; Custom leaves them
	/// untouched so manual choices survive.
	/// </summary>
	public void UpdateAdvancedSettings() {
		switch (graphicsQuality) {
			case GraphicsQuality.Low:
				LoadGraphicsPreset(lowPreset);
				break;
			case GraphicsQuality.Medium:
				LoadGraphicsPreset(mediumPreset);
				break;
			case GraphicsQuality.High:
				LoadGraphicsPreset(highPreset);
				break;
			case GraphicsQuality.Ultra:
				LoadGraphicsPreset(ultraPreset);
				break;
			case GraphicsQuality.Custom:
				break;
		}
	}

	/// <summary>
	/// Uses the copy constructor so later edits to the advanced settings never change the shared
	/// preset object.
	/// </summary>
	void LoadGraphicsPreset(AdvancedGraphicsSettings preset) {
		advancedGraphicsSettings = new AdvancedGraphicsSettings(preset);
	}

	//NOTE: This only checks general settings
	public override bool Equals(object obj) {
		if (obj == null) {
			return false;
		} else {
			System.Type objType = obj.GetType();
			if (objType != GetType()) {
				return false;
			}
			
			// Compares every public field not marked [Skip], including advancedGraphicsSettings,
			// through static object.Equals so a null field value does not throw.
			var myFields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (FieldInfo field in myFields) {
				if (field.IsDefined(typeof(SkipAttribute), false)) {
					continue;
				}
				if (!Equals(field.GetValue(obj), field.GetValue(this))) {
					return false;
				}
			}
		}

		return true;
	}
	

	public override int GetHashCode() {
		return base.GetHashCode();
	}

	/// <summary>
	/// Returns true when any NeedsApply field differs between other and this, which is the signal
	/// that ApplySettings must run, e.g. for a resolution change.
	/// </summary>
	public bool NeedsApplyChanged(object other) {
		return NeedsApplyChangedInternal(other, this);
	}

	/// <summary>
	/// Walks the public fields of one's type, skipping Skip fields. Class-typed fields such as
	/// advancedGraphicsSettings are recursed into; value fields are compared only if marked
	/// NeedsApply. Example: shadowQuality High to Ultra is found in the recursion and returns true,
	/// while toggling displayFramerate alone returns false.
	/// </summary>
	private bool NeedsApplyChangedInternal(object one, object other) {
		var myFields = one.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
		foreach (var field in myFields) {
			var skips = (SkipAttribute[])field.GetCustomAttributes(typeof(SkipAttribute), false);
			if (skips == null || skips.Length == 0) {
				if (field.FieldType.IsClass) {
					var changed = NeedsApplyChangedInternal(field.GetValue(one), field.GetValue(other));
					if (changed) {
						return true;
					}
				} else {
					var applies = (NeedsApplyAttribute[]) field.GetCustomAttributes(typeof (NeedsApplyAttribute), false);
					if (applies != null && applies.Length > 0 && !field.GetValue(other).Equals(field.GetValue(one))) {
						return true;
					}
				}
			}
		}

		return false;
	}
}

/// <summary>
/// Stores the jump-on-stick-up and vibration flags plus a per-controller preset table keyed by
/// controller identifier.
/// </summary>
public class ControlSettings : SaveSettings {

	public enum SettingsControllerPreset {
		PresetA,
		PresetB,
		Custom
	}

    [DefaultValue(Value = false)]
    public bool stickUpJumps;
    [DefaultValue(Value = true)]
    public bool vibrateControllers = true;

	public SerializableList<string, int> controllerPreset = new SerializableList<string, int>();

	public ControlSettings(string prefPrefix) : base(prefPrefix) {
	}

	public override void ApplySettings() {
		// Pushes the stickUpJumps flag to all eight player setups, whether or not a player is
		// using them.
		for (int i = 0; i < 8; i++) {
			var playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
			playerSetup.stickUpJump = stickUpJumps;
		}
	}

	/// <summary>
	/// A first run saves the field defaults instead of reading prefs that do not exist yet.
	/// </summary>
	public override void Load(PlatformPlayerData pData, bool firstRun) {
		if (firstRun) { 
			Save(pData);
		} else {
			base.Load(pData, firstRun);	
		}
	}
	
	/// <summary>
	/// Keeps keys and values as parallel arrays. A known controller has its value overwritten; a
	/// new one grows both arrays by one, e.g. keys ["a"] plus "b" becomes ["a","b"] with the preset
	/// stored at index 1.
	/// </summary>
	public void SetControlPreset(Controller controller, SettingsControllerPreset preset) {
		// A deserialized table can arrive null, so it is recreated before use.
		if (controllerPreset == null) {
			controllerPreset = new SerializableList<string, int>();
		}

		int index = -1;
		for (int i = 0; i < controllerPreset.keys.Length; i++) {
			if (controllerPreset.keys[i] == JoystickMapper.GetControllerIdentifier(controller)) {
				index = i;
				break;
			}
		}

		if (index < 0) {
			var oldKeys = controllerPreset.keys;
			var oldValues = controllerPreset.values;

			controllerPreset.keys = new string[oldKeys.Length + 1];
			controllerPreset.values = new int[oldKeys.Length + 1];
			oldKeys.CopyTo(controllerPreset.keys, 0);
			oldValues.CopyTo(controllerPreset.values, 0);

			controllerPreset.keys[controllerPreset.keys.Length - 1] = JoystickMapper.GetControllerIdentifier(controller);
			controllerPreset.values[controllerPreset.keys.Length - 1] = (int) preset;
		} else {
			controllerPreset.values[index] = (int) preset;
		}
	}

	/// <summary>
	/// Looks up the controller identifier in the parallel arrays; an unknown controller yields
	/// PresetA.
	/// </summary>
	public SettingsControllerPreset GetControllerPreset(Controller controller) { 
		if (controllerPreset == null) {
			controllerPreset = new SerializableList<string, int>();
		}
		
		for (int i = 0; i < controllerPreset.keys.Length; i++) {
			if (controllerPreset.keys[i] == JoystickMapper.GetControllerIdentifier(controller)) {
				return (SettingsControllerPreset) controllerPreset.values[i];
			}
		}

		return SettingsControllerPreset.PresetA;
	}

	/// <summary>
	/// Replaces the table with an empty one, so every controller falls back to PresetA.
	/// </summary>
	public void ClearControllerPreset() {
		controllerPreset = new SerializableList<string, int>();
	}
}


/// <summary>
/// Holds volume and voice chat values with the same first-run save or load pattern; its
/// ApplySettings changes nothing.
/// </summary>
public class AudioSettings : SaveSettings {

    [DefaultValue(Value = false)]
    public bool playMusicInBackground;
    [DefaultValue(Value = 100f)]
    public float masterVolume = 100;
    [DefaultValue(Value = 70f)]
    public float sfxVolume = 70;
    [DefaultValue(Value = 70f)]
    public float musicVolume = 70;
    [DefaultValue(Value = 70f)]
    public float voiceVolume = 70;
    [DefaultValue(Value = true)]
    public bool voiceChatEnabled = true;

	public AudioSettings(string prefPrefix) : base(prefPrefix) {
	}

	public override void ApplySettings() {
	}

	public override void Load(PlatformPlayerData pData, bool firstRun) {
		if (firstRun) { 
			Save(pData);
		} else {
			base.Load(pData, firstRun);	
		}
	}

	public void ReadVoiceChatPrivileges() {

	}

}

public class GameplaySettings : SaveSettings {

	public enum Language {
		English,
		French,
		German,
		Japanese,
		Italian,
		Spanish,
		Chinese
	}

    [DefaultValue(Value = 0)]
    public int displayInput;
    [DefaultValue(Value = false)]
    public bool displayConnectionInfo;
    [DefaultValue(Value = false)]
    public bool extendMatchmaking;
	[DefaultValue(Value = 0)]
	public int language;
	[DefaultValue(Value = 0)]
	public int matchmakingRegion;
	[DefaultValue(Value = true)]
	public bool playerName = true;
	[DefaultValue(Value = 6)]
	public int cpuDifficulty = 6;
	[DefaultValue(Value = 1)]
	public int filterMatchmaking = 1;

	public GameplaySettings(string prefPrefix) : base(prefPrefix) {
	}

	public override void Load(PlatformPlayerData pData, bool firstRun) {
		if (firstRun) { 
			Save(pData);
		} else {
			base.Load(pData, firstRun);	
		}
	}

	/// <summary>
	/// Language changes only once the EULA_SHOWN pref is non-zero. The int is cast to Language and
	/// its name used, e.g. 3 gives "Japanese"; a value with no member yields its digits as text.
	/// </summary>
	public override void ApplySettings() {
		if (Singleton<MenuSelections>.Instance.MainPrefs.GetInt("EULA_SHOWN", 0) != 0) {
			Localization.language = ((Language) language).ToString();
		}
	}
	
}

/// <summary>
/// Holds the selected mode, stock count, time limit in seconds and party mode choices used when
/// setting up a match.
/// </summary>
public class GameModeSettings : SaveSettings {

	/// <summary>
	/// The menu's mode buttons as GameMode values: free-for-all is stock and time, blast is KOs
	/// against the clock, soul crystal is stock only; the party button picks party modes. Skipped by the
	/// prefs walk, which cannot set a constant.
	/// </summary>
	[Skip] public const int GAME_MODE_FFA = (int)GameMode.TimedStock;
	[Skip] public const int GAME_MODE_FFA_BLAST = (int)GameMode.Timed;
	[Skip] public const int GAME_MODE_SOULCRYSTAL = (int)GameMode.Stock;
	[Skip] public const int GAME_MODE_TANK_WAR = (int)GameMode.Party;

	[DefaultValue(Value = false)]
	public bool isCompetitive = false;

	[DefaultValue(Value = GameMode.TimedStock)]
	public GameMode gameMode = GameMode.TimedStock;

	[DefaultValue(Value = 3)]
	public int stocks = 3;

	[DefaultValue(Value = 420)]
	public int gameTimeSeconds = 420;

	[DefaultValue(Value = 65535)]
	public int partyModes = 65535;

	[DefaultValue(Value = 4)]
	public int partyModesRounds = 4;
	
	public GameModeSettings(string prefPrefix) : base(prefPrefix) {
	}

	public override void Load(PlatformPlayerData pData, bool firstRun) {
		if (firstRun) { 
			Save(pData);
		} else {
			base.Load(pData, firstRun);	
		}

		// Runs after both the first-run save and a normal load, so partyModes is always passed
		// through EnsurePartyModeCorrectness before use.
		partyModes = Singleton<MenuSelections>.Instance.EnsurePartyModeCorrectness((PartyGameMode)partyModes);
	}

}

/// <summary>
/// Holds practice display toggles and rage fill mode; it adds no load or apply logic of its own.
/// </summary>
public class PracticeSettings : SaveSettings {

	public enum RageFillMode {
		Normal,
		AutoFill,
		Full
	}

    public bool displayHitBoxes;
    public bool displayHurtBoxes;
    public bool displayStun;
    public bool displayDamageDone;
    public bool displayInputs;

	public RageFillMode rageFillMode;
	public bool resetPositionAfterCombo;

	public PracticeSettings(string prefPrefix) : base(prefPrefix) {
	}

}

[System.Serializable]
public class SerializableList<T, Q> {
	public T[] keys;
	public Q[] values;

	public SerializableList() {
		keys = new T[0];
		values = new Q[0];
	}
}

/// <summary>
/// Owns one instance of each settings group, built and loaded together by LoadFormPrefs.
/// </summary>
public class GameSettings
{
	static GameSettings _currentSettings;

	GraphicsSettings graphicsSettings;
	ControlSettings controlSettings;
	AudioSettings audioSettings;
	GameplaySettings gameplaySettings;
	GameModeSettings gameModeSettings;
	PracticeSettings practiceSettings;

	bool firstRun;

	/// <summary>
	/// Loads silently, so no group is marked changed, then clears the FIRST_RUN pref in memory.
	/// </summary>
	public GameSettings(PlatformPlayerData pData)
	{
		LoadFormPrefs(pData, true);
		pData.prefs.SetInt("FIRST_RUN", 0);
	}

	/// <summary>
	/// Returns the main player's settings, or null when MenuSelections or its main player setup is
	/// missing.
	/// </summary>
	public static GameSettings CurrentSettings {
		get {
			return Singleton<MenuSelections>.Instance && Singleton<MenuSelections>.Instance.MainPlayerSetup != null ? Singleton<MenuSelections>.Instance.MainPlayerSetup.GameSettings : null;
		}
	}

	public GraphicsSettings GraphicsSettings {
		get {
			return graphicsSettings;
		}
		// Unlike the other setters, this one saves at once through the main player's platform
		// data, which must exist.
		set {
			graphicsSettings = value;
			graphicsSettings.MarkedChanged(true);
			graphicsSettings.Save(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);
		}
	}

	public ControlSettings ControlSettings {
		get {
			return controlSettings;
		}
		set {
			controlSettings = value;
			controlSettings.MarkedChanged(true);
		}
	}

	public AudioSettings AudioSettings {
		get {
			return audioSettings;
		}
		set {
			audioSettings = value;
			audioSettings.MarkedChanged(true);
		}
	}

	public GameplaySettings GameplaySettings {
		get {
			return gameplaySettings;
		}
		set {
			gameplaySettings = value;
			gameplaySettings.MarkedChanged(true);
		}
	}

	public GameModeSettings GameModeSettings {
		get {
			return gameModeSettings;
		}
		set {
			gameModeSettings = value;
			gameModeSettings.MarkedChanged(true);
		}
	}

	public PracticeSettings PracticeSettings {
		get {
			return practiceSettings;
		}
		set {
			practiceSettings = value;
			practiceSettings.MarkedChanged(true);
		}
	}

	/// <summary>
	/// Every call rebuilds all six groups from their prefixes, discarding unsaved in-memory edits.
	/// </summary>
	public void LoadFormPrefs(PlatformPlayerData pData, bool silent = false) {
		graphicsSettings = new GraphicsSettings("SETTINGS_GRAPHICS");
		controlSettings = new ControlSettings("SETTINGS_CONTROL");
		audioSettings = new AudioSettings("SETTINGS_AUDIO");
		gameplaySettings = new GameplaySettings("SETTINGS_GAMEPLAY");
		gameModeSettings = new GameModeSettings("SETTINGS_GAMEMODE");
		practiceSettings = new PracticeSettings("SETTINGS_PRACTICE");

		// A missing FIRST_RUN pref defaults to 1, so a new profile loads as a first run.
		firstRun = System.Convert.ToBoolean(pData.prefs.GetInt("FIRST_RUN", 1));

		graphicsSettings.Load(pData, firstRun);
		controlSettings.Load(pData, firstRun);
		audioSettings.Load(pData, firstRun);
		gameplaySettings.Load(pData, firstRun);
		gameModeSettings.Load(pData, firstRun);
		practiceSettings.Load(pData, firstRun);
		
		//Save first run
		if (pData.prefs.GetInt("FIRST_RUN", 1) > 0) {
			pData.prefs.SetInt("FIRST_RUN", 0);
			pData.SavePrefs(true, null);
		}

		// When not silent, marks graphics, control, audio, gameplay and practice as changed.
		if (!silent) {
			graphicsSettings.MarkedChanged(true);
			controlSettings.MarkedChanged(true);
			audioSettings.MarkedChanged(true);
			gameplaySettings.MarkedChanged(true);
			practiceSettings.MarkedChanged(true);
		}
	}

	//Apply settings that directly alter game state
	public void ApplySettings() {
		graphicsSettings.ApplySettings();
		controlSettings.ApplySettings();
		audioSettings.ApplySettings();
		gameModeSettings.ApplySettings();
		gameplaySettings.ApplySettings();
	}
}
