/*
 * Runs one player's character-select pedestal: it shows the chosen character or a random-pick
 * placeholder, loads the character's color skin and gear from asset bundles, and plays loading,
 * spawn and ready effects. It also handles the pedestal's selection highlight, its team and player
 * colors, and emoji taunts from d-pad input. A show request flows from ShowCharacter to
 * SpawnCharacterCR, which loads the menu bundle if it is not cached and builds the model.
 * SpawnCharacterCR then starts SetCharacterSkin_Color_Gear, waits for skinLoaded and finishes in
 * ShowCharacterCO. Coroutine handles, skinLoaded and loadingCharacterAsset coordinate overlapping
 * requests, and the coroutines recheck CharacterId after each wait so stale results are dropped.
 * Initialize must run before the loading-effect and animator-hash users.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPedestal : MonoBehaviour
{
	/// <summary>
	/// Only one skin coroutine runs at a time. skinLoaded stays false until it finishes, and
	/// SpawnCharacterCR polls that flag before showing the model.
	/// </summary>
	public void SetCharacterSkinColorGear()
	{
		this.skinLoaded = false;
		if (this.settingSkinColorGearCoroutine != null)
		{
			base.StopCoroutine(this.settingSkinColorGearCoroutine);
		}
		this.settingSkinColorGearCoroutine = base.StartCoroutine(this.SetCharacterSkin_Color_Gear());
	}

	/// <summary>
	/// When the player picked random, has no character id or has no model yet, nothing loads, but
	/// the handle is still cleared and skinLoaded set so that waiters continue.
	/// </summary>
	protected virtual IEnumerator SetCharacterSkin_Color_Gear()
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)this.player);
		if (!pSetup.RandomCharacter && !string.IsNullOrEmpty(pSetup.CharacterId) && this._characterAnimator)
		{
			string heroId = pSetup.CharacterId;
			this.SpawnLoadingEffectIfNeeded();
			string colorInfoName = pSetup.Hero.GetColorVariationName(pSetup.ColorIndex);
			string colorAssetbundle = pSetup.Hero.GetColorVariantAssetbundleName(pSetup.ColorIndex);
			AssetBundleLoadAssetOperation loadSkinOp = AssetBundleManager.LoadAssetAsync(colorAssetbundle, colorInfoName, typeof(InGameColorInfo), false, 2, true);
			while (!loadSkinOp.IsDone())
			{
				yield return null;
			}
			// The selection changed during the load, so the result is discarded. This exit leaves
			// skinLoaded false and the coroutine handle still set.
			if (pSetup.CharacterId != heroId)
			{
				yield break;
			}
			// The loaded color info is kept on the PlayerSetup rather than on the pedestal.
			pSetup.InGameColorInfo = loadSkinOp.GetAsset<InGameColorInfo>();
			if (pSetup.InGameColorInfo)
			{
				CharacterMaterialFX characterMaterialFX = this._characterAnimator.GetComponent<CharacterMaterialFX>();
				if (characterMaterialFX)
				{
					// This passes the same flip flag that InstantiateCharacter uses for the
					// model's X scale.
					characterMaterialFX.SetCharacterSkin(pSetup.InGameColorInfo, this.flipCharacterOnX);
					characterMaterialFX.SetGear(pSetup.Gear, pSetup.CharacterId);
				}
			}
			this.HideLoadingEffect();
		}
		this.settingSkinColorGearCoroutine = null;
		this.skinLoaded = true;
		yield break;
	}

	public void ToggleLoadingFX(bool show)
	{
		if (show)
		{
			this.SpawnLoadingEffectIfNeeded();
		}
		else
		{
			this.HideLoadingEffect();
		}
	}

	/// <summary>
	/// The ready object always follows isReady. The animator parameters and particles change only
	/// when a character id is set and a model exists. Entering ready fires the one-shot Ready
	/// trigger on top of the IsReady bool.
	/// </summary>
	public virtual void SetCharacterReady(bool isReady)
	{
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)this.player);
		this.fxPlayerReady.gameObject.SetActive(isReady);
		if (!string.IsNullOrEmpty(playerSetup.CharacterId) && this._characterAnimator)
		{
			this._characterAnimator.SetBool(this._hashIsReady, isReady);
			if (isReady)
			{
				this._characterAnimator.SetTrigger(this._hashReady);
				this.ShowReadyParticles();
			}
			else
			{
				this.HideReadyParticles();
			}
		}
	}

	/// <summary>
	/// Binds one pooled ready effect to each mesh in the model's characterReadyFxMeshes, up to the
	/// 5 slots of _readyMeshEffects; meshes past the fifth get none. An existing effect in a slot
	/// is stopped before it is replaced, so repeated calls don't stack. Slots past the mesh count
	/// are stopped and emptied. Example: a model with 3 meshes fills slots 0-2 and clears slots
	/// 3-4.
	/// </summary>
	protected void ShowReadyParticles()
	{
		if (this._characterAnimator && EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_PlayerReadyEffect)
		{
			CharacterMaterialFX component = this._characterAnimator.GetComponent<CharacterMaterialFX>();
			if (component)
			{
				for (int i = 0; i < 5; i++)
				{
					FxActivator fxActivator = this._readyMeshEffects[i];
					if (i < component.characterReadyFxMeshes.Length)
					{
						if (fxActivator != null)
						{
							fxActivator.StopEmission(true, false);
						}
						fxActivator = ObjectPool.GetObject<FxActivator>(EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_PlayerReadyEffect);
						fxActivator.Spawn(this.characterSpawnParent, Vector3.zero, false, false, false, 0f);
						this._readyMeshEffects[i] = fxActivator;
						for (int j = 0; j < fxActivator.ParticleSystems.Count; j++)
						{
							ParticleSystem particleSystem = fxActivator.ParticleSystems[j];
							ParticleSystem.ShapeModule shape = particleSystem.shape;
							// Only systems that emit from a skinned-mesh shape are pointed at the
							// model's mesh. Other shapes are left as they are.
							if (shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
							{
								shape.skinnedMeshRenderer = component.characterReadyFxMeshes[i];
							}
							Renderer component2 = particleSystem.GetComponent<Renderer>();
							if (component2)
							{
								// The player color replaces the tint, but the material's own alpha
								// is kept. Renderer.material gives a per-renderer instance, so the
								// shared asset is untouched.
								Color playerColor = EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)this.player);
								playerColor.a = component2.material.GetColor("_TintColor").a;
								component2.material.SetColor("_TintColor", playerColor);
							}
						}
					}
					else if (fxActivator != null)
					{
						fxActivator.StopEmission(true, false);
						this._readyMeshEffects[i] = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops and clears every ready effect slot, skipping empty ones.
	/// </summary>
	private void HideReadyParticles()
	{
		for (int i = 0; i < 5; i++)
		{
			FxActivator fxActivator = this._readyMeshEffects[i];
			if (fxActivator != null)
			{
				fxActivator.StopEmission(true, false);
				this._readyMeshEffects[i] = null;
			}
		}
	}

	/// <summary>
	/// Polls the d-pad for taunts only when the slot is playing, its ControlledBy value is 0 and no
	/// replay is running. A taunt is broadcast to the lobby only if SpawnEmoji accepted it and
	/// multiplayer has started. Because SpawnEmoji stamps the cooldown as soon as the timer passes,
	/// at most one button can succeed per frame.
	/// </summary>
	public void DoUpdate()
	{
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)this.player);
		if (playerSetup.IsPlaying && playerSetup.ControlledBy == 0 && (GameplayController.Instance == null || !GameplayController.Instance.isReplay))
		{
			this.rewiredPlayer = playerSetup.RewiredPlayer;
			if (this.rewiredPlayer != null)
			{
				if (this.rewiredPlayer.GetButtonDown("DpadUp") && this.SpawnEmoji(playerSetup.TauntEmojiU, true) && Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
				{
					Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyTauntEmoji(StoreTauntEmoji.EmojiPosition.Up, new int?((int)this.player));
				}
				if (this.rewiredPlayer.GetButtonDown("DpadLeft") && this.SpawnEmoji(playerSetup.TauntEmojiL, true) && Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
				{
					Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyTauntEmoji(StoreTauntEmoji.EmojiPosition.Left, new int?((int)this.player));
				}
				if (this.rewiredPlayer.GetButtonDown("DpadRight") && this.SpawnEmoji(playerSetup.TauntEmojiR, true) && Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
				{
					Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyTauntEmoji(StoreTauntEmoji.EmojiPosition.Right, new int?((int)this.player));
				}
			}
		}
	}

	/// <summary>
	/// Returns true when an emoji asset was given, even if no anchor is found and nothing appears.
	/// The cooldown is 120 / fps seconds with integer division: fps 60 gives 2 seconds, and fps 144
	/// gives 0, meaning no wait.
	/// </summary>
	public bool SpawnEmoji(StoreTauntEmoji storeTauntEmoji, bool checkTimer = true)
	{
		if (!checkTimer || Time.realtimeSinceStartup - this.lastEmojiAtTime > (float)(120 / EntryPoint.PRELOADED_CONFIG.fps))
		{
			if (checkTimer)
			{
				// The timestamp is taken before the null-emoji check, so a null emoji still starts
				// the cooldown and returns false.
				this.lastEmojiAtTime = Time.realtimeSinceStartup;
			}
			if (storeTauntEmoji)
			{
				if (this.CurrentBrawlerCharacter != null)
				{
					Transform transform = null;
					if (this.currentCharacterHitboxScript)
					{
						// The first hitbox tagged as head is the anchor. If a model has none, no
						// emoji is shown.
						foreach (HitBox hitBox in this.currentCharacterHitboxScript.hitBoxes)
						{
							if (hitBox.bodyPart == BodyPart.head)
							{
								transform = hitBox.position;
								break;
							}
						}
					}
					if (transform != null)
					{
						GameModeHandler.ActiveMenuController.uiEmojiManager.ShowEmoji(storeTauntEmoji.inGameEmojiTexture, transform, (int)this.player, GameModeHandler.ActiveMenuController.uiEmojiManager.charactersCamera);
					}
				}
				else if (this.transformEmojiPoint != null)
				{
					GameModeHandler.ActiveMenuController.uiEmojiManager.ShowEmoji(storeTauntEmoji.inGameEmojiTexture, this.transformEmojiPoint, (int)this.player, GameModeHandler.ActiveMenuController.uiEmojiManager.charactersCamera);
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same anchoring as SpawnEmoji: the head hitbox when a brawler model exists,
	/// otherwise transformEmojiPoint.
	/// </summary>
	public void ToggleVoiceChat(bool active)
	{
		if (this.CurrentBrawlerCharacter != null)
		{
			Transform transform = null;
			if (this.currentCharacterHitboxScript)
			{
				foreach (HitBox hitBox in this.currentCharacterHitboxScript.hitBoxes)
				{
					if (hitBox.bodyPart == BodyPart.head)
					{
						transform = hitBox.position;
						break;
					}
				}
			}
			if (transform != null)
			{
				GameModeHandler.ActiveMenuController.uiEmojiManager.ShowVoiceChat(active, transform, (int)this.player, GameModeHandler.ActiveMenuController.uiEmojiManager.charactersCamera);
			}
		}
		else if (this.transformEmojiPoint != null)
		{
			GameModeHandler.ActiveMenuController.uiEmojiManager.ShowVoiceChat(active, this.transformEmojiPoint, (int)this.player, GameModeHandler.ActiveMenuController.uiEmojiManager.charactersCamera);
		}
	}

	public void ToggleSelection(bool select)
	{
		this.SetPedestalSelected(select);
	}

	/// <summary>
	/// Reset by SetCharacterSkinColorGear and StopShowCharacter; set again when the skin coroutine
	/// completes.
	/// </summary>
	public bool SkinLoaded
	{
		get
		{
			return this.skinLoaded;
		}
	}

	protected virtual void Start()
	{
		this.Initialize();
	}

	private void Update()
	{
		// Input polling waits until Initialize has run. Initialize is public and may also be
		// called before Start.
		if (!this._initialized)
		{
			return;
		}
		this.DoUpdate();
	}

	/// <summary>
	/// Stopping every coroutine keeps pending loads from touching this pedestal after it is
	/// destroyed.
	/// </summary>
	private void OnDestroy()
	{
		this._characterAnimator = null;
		this.currentBrawlerCharacter = null;
		this.currentCharacterHitboxScript = null;
		base.StopAllCoroutines();
	}

	/// <summary>
	/// Idempotent. It creates the hidden random placeholder and the loading-effect instance that
	/// SpawnLoadingEffectIfNeeded and HideLoadingEffect dereference, and it caches the animator
	/// parameter hashes.
	/// </summary>
	public virtual void Initialize()
	{
		if (this._initialized)
		{
			return;
		}
		this._randomCharacter = this.InstantiateRandomCharacter(this.randomPrefab);
		this._characterLoadingFx = UnityEngine.Object.Instantiate<CharacterSpawnEffect>(EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_CharacterLoadingEffect);
		this._characterLoadingFx.gameObject.SetActive(false);
		this._hashIsReady = Animator.StringToHash("IsReady");
		this._hashReady = Animator.StringToHash("Ready");
		this._hashRandom = Animator.StringToHash("Random");
		this._initialized = true;
	}

	public void ShowPedestal()
	{
		// The ready object is switched off each time the pedestal is shown again.
		this.fxPlayerReady.gameObject.SetActive(false);
		this.pedestalParent.SetActive(true);
	}

	public void HidePedestal()
	{
		// Pending coroutines are stopped before the model is removed, so they cannot spawn one
		// after the pedestal is hidden.
		this.StopShowCharacter();
		this.HideCurrentCharacter();
		this.SetPedestalSelected(false);
		this.pedestalParent.SetActive(false);
	}

	public bool IsPedestalVisible()
	{
		return this.pedestalParent.activeSelf;
	}

	public bool IsCharacterVisible()
	{
		// Counts as visible when either the real model or the random placeholder is active.
		return (this._characterAnimator && this._characterAnimator.gameObject.activeSelf) || (this._randomCharacter && this._randomCharacter.gameObject.activeSelf);
	}

	public void SetPedestalColor(Color pedestalColor)
	{
		for (int i = 0; i < this.pedestalTeamColorMeshes.Length; i++)
		{
			MeshRenderer meshRenderer = this.pedestalTeamColorMeshes[i];
			if (meshRenderer)
			{
				meshRenderer.material.SetColor("_Color", pedestalColor);
			}
		}
		// The light takes the serialized playerColorPedestalLight, not pedestalColor.
		this.lightPlayerColor.color = this.playerColorPedestalLight;
	}

	/// <summary>
	/// Requires the hero's MenuAssetBundleCache: reference 0 is the model prefab and reference 1
	/// the animator controller. It records the brawler and hitbox script used for emoji anchoring.
	/// The model is left inactive until ShowCharacterCO turns it on.
	/// </summary>
	private Animator InstantiateCharacter(PlayerSetup pSetup)
	{
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(pSetup.Hero.MenuAssetBundleCache.references[0], this.characterSpawnParent, false);
		BrawlerCharacter brawlerCharacter = gameObject.GetComponent<BrawlerCharacter>();
		brawlerCharacter.InitializeFake(new Player
		{
			index = this.player
		});
		gameObject.transform.localPosition = Vector3.zero;
		// When flipCharacterOnX is set, the character root is mirrored with an X scale of -1.
		brawlerCharacter.charRoot.localScale = new Vector3((!this.flipCharacterOnX) ? 1f : -1f, 1f, 1f);
		this.currentBrawlerCharacter = brawlerCharacter;
		this.currentCharacterHitboxScript = brawlerCharacter.GetComponent<HitBoxesScript>();
		Animator component = gameObject.GetComponent<Animator>();
		component.enabled = true;
		component.runtimeAnimatorController = (RuntimeAnimatorController)pSetup.Hero.MenuAssetBundleCache.references[1];
		gameObject.SetActive(false);
		return component;
	}

	public BrawlerCharacter CurrentBrawlerCharacter
	{
		get
		{
			return this.currentBrawlerCharacter;
		}
	}

	/// <summary>
	/// Built once in Initialize and reused by toggling it active. HideCurrentCharacter never
	/// destroys it.
	/// </summary>
	private Animator InstantiateRandomCharacter(GameObject prefab)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(prefab, this.characterSpawnParent, false);
		gameObject.transform.localPosition = Vector3.zero;
		Animator component = gameObject.GetComponent<Animator>();
		component.enabled = true;
		component.StopPlayback();
		gameObject.SetActive(false);
		return component;
	}

	/// <summary>
	/// With turnOn true the meshes get the team color; with false they return to this player's
	/// color.
	/// </summary>
	public void SetTeamColor(int teamIndex, bool turnOn)
	{
		for (int i = 0; i < this.pedestalTeamColorMeshes.Length; i++)
		{
			MeshRenderer meshRenderer = this.pedestalTeamColorMeshes[i];
			if (meshRenderer)
			{
				if (turnOn)
				{
					meshRenderer.material.SetColor("_Color", EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(teamIndex));
				}
				else
				{
					meshRenderer.material.SetColor("_Color", EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)this.player));
				}
			}
		}
	}

	protected void HideCurrentCharacter()
	{
		this.currentBrawlerCharacter = null;
		this.currentCharacterHitboxScript = null;
		if (this._characterAnimator)
		{
			// The real model is destroyed on every hide, and a fresh one is instantiated on the
			// next show.
			UnityEngine.Object.Destroy(this._characterAnimator.gameObject);
			this._characterAnimator = null;
		}
		if (this._randomCharacter)
		{
			this._randomCharacter.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// For a random pick, the placeholder is shown directly. For a character, a new
	/// SpawnCharacterCR starts only if the bundle is cached or no load is running. Otherwise this
	/// call only hides the current model, and the running load rechecks CharacterId and spawns the
	/// current selection.
	/// </summary>
	public virtual void ShowCharacter()
	{
		this.currentBrawlerCharacter = null;
		this.currentCharacterHitboxScript = null;
		this.HideCurrentCharacter();
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)this.player);
		if (playerSetup.RandomCharacter)
		{
			this.StopShowCharacter();
			this._showCharacterCoroutine = base.StartCoroutine(this.ShowCharacterCO(this._randomCharacter));
		}
		else if (!string.IsNullOrEmpty(playerSetup.CharacterId))
		{
			if (playerSetup.Hero.MenuAssetBundleCache || !this.loadingCharacterAsset)
			{
				this.StopShowCharacter();
				this._showCharacterCoroutine = base.StartCoroutine(this.SpawnCharacterCR());
			}
		}
	}

	protected IEnumerator SpawnCharacterCR()
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)this.player);
		HeroInfo hInfo = pSetup.Hero;
		string heroId = pSetup.CharacterId;
		this.SpawnLoadingEffectIfNeeded();
		// On a cache miss it waits 0.25 s of real time and gives up if the selection changed or
		// was cleared, so a character passed over quickly starts no load.
		if (!hInfo.MenuAssetBundleCache)
		{
			// Another coroutine is already loading a bundle. This one exits and leaves spawning to
			// that one.
			if (this.loadingCharacterAsset)
			{
				this._showCharacterCoroutine = null;
				yield break;
			}
			yield return new WaitForSecondsRealtime(0.25f);
			if (pSetup.CharacterId != heroId || string.IsNullOrEmpty(pSetup.CharacterId))
			{
				this._showCharacterCoroutine = null;
				yield break;
			}
			// This flag makes ShowCharacter skip starting a parallel load. StopShowCharacter
			// clears it if this coroutine is stopped.
			this.loadingCharacterAsset = true;
			// The loop repeats while the selection moved to another non-empty, uncached character
			// during the load. Example: while A loads, the user switches to uncached B; A's bundle
			// is cached on A's hero and the loop then loads B.
			do
			{
				heroId = pSetup.CharacterId;
				hInfo = pSetup.Hero;
				AssetBundleLoadAssetOperation loadHeroAssetOp = Singleton<AssetBundleLoader>.Instance.LoadCharacterAssetBundle(pSetup.CharacterId, CharacterAssetBundleType.Menus, 1);
				while (!loadHeroAssetOp.IsDone())
				{
					yield return null;
				}
				hInfo.MenuAssetBundleCache = loadHeroAssetOp.GetAsset<AssetBundleInfo>();
			}
			while (pSetup.CharacterId != heroId && (!string.IsNullOrEmpty(pSetup.CharacterId) && !pSetup.Hero.MenuAssetBundleCache));
			this.loadingCharacterAsset = false;
			if (string.IsNullOrEmpty(pSetup.CharacterId))
			{
				this._showCharacterCoroutine = null;
				yield break;
			}
		}
		// Model building uses the setup's current hero, not hInfo.
		this._characterAnimator = this.InstantiateCharacter(pSetup);
		// Each player gets its own layer: player 0 uses 28, player 1 uses 29, and so on.
		this._characterAnimator.gameObject.SetLayerRecursively(28 + this.player.ToInt());
		this.SetCharacterSkinColorGear();
		// Waits for the skin coroutine so the model never appears before its skin and gear are
		// applied.
		while (!this.skinLoaded)
		{
			yield return null;
		}
		yield return base.StartCoroutine(this.ShowCharacterCO(this._characterAnimator));
		this._showCharacterCoroutine = null;
		yield break;
	}

	protected void SpawnLoadingEffectIfNeeded()
	{
		// Spawns the effect only when it isn't already active, so repeated calls don't restart it.
		if (!this._characterLoadingFx.gameObject.activeSelf)
		{
			this._characterLoadingFx.Spawn(this.characterSpawnFxParent, Vector3.zero, true, false, false, 0f);
			this._characterLoadingFx.SetPlayerColor(EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)this.player));
		}
	}

	protected void HideLoadingEffect()
	{
		if (this._characterLoadingFx != null)
		{
			this._characterLoadingFx.Deactivate(false);
		}
	}

	/// <summary>
	/// With a spawn effect configured, the sequence is: an optional delay, the loading effect
	/// hidden, a pooled spawn effect tinted to the player, a sound, an optional second delay, then
	/// activation. After each wait it checks that the animator still exists, because
	/// HideCurrentCharacter may destroy it in the meantime.
	/// </summary>
	private IEnumerator ShowCharacterCO(Animator character)
	{
		UIOptions uiOptions = EntryPoint.GLOBAL_CONFIG.uiOptions;
		if (uiOptions.characterSelect_CharacterSpawnEffect)
		{
			if (uiOptions.characterSelect_CharacterSpawnEffectDelay > 0f)
			{
				yield return new WaitForSecondsRealtime(uiOptions.characterSelect_CharacterSpawnEffectDelay);
			}
			if (!character)
			{
				yield break;
			}
			this.HideLoadingEffect();
			CharacterSpawnEffect spawnFx = ObjectPool.GetObject<CharacterSpawnEffect>(uiOptions.characterSelect_CharacterSpawnEffect);
			spawnFx.Spawn(this.characterSpawnFxParent, Vector3.zero, false, false, false, 0f);
			spawnFx.SetPlayerColor(EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)this.player));
			Singleton<AudioManager>.Instance.PlaySound(uiOptions.characterSelect_CharacterSpawnSound, (AudioSource)null, 0f);
			if (uiOptions.characterSelect_CharacterSpawnDelay > 0f)
			{
				yield return new WaitForSecondsRealtime(uiOptions.characterSelect_CharacterSpawnDelay);
			}
			if (!character)
			{
				yield break;
			}
		}
		character.gameObject.SetActive(true);
		// Only the real model gets the random 0-1 value. When the placeholder is shown,
		// HideCurrentCharacter has already cleared _characterAnimator.
		if (this._characterAnimator)
		{
			this._characterAnimator.SetFloat(this._hashRandom, UnityEngine.Random.Range(0f, 1f));
		}
		yield break;
	}

	/// <summary>
	/// loadingCharacterAsset is cleared only when a show coroutine was actually running. skinLoaded
	/// is reset and the loading effect hidden in every case.
	/// </summary>
	private void StopShowCharacter()
	{
		if (this._showCharacterCoroutine != null)
		{
			base.StopCoroutine(this._showCharacterCoroutine);
			this._showCharacterCoroutine = null;
			this.loadingCharacterAsset = false;
		}
		if (this.settingSkinColorGearCoroutine != null)
		{
			base.StopCoroutine(this.settingSkinColorGearCoroutine);
		}
		this.skinLoaded = false;
		this.HideLoadingEffect();
	}

	public void OnSlotSelected(int slotIndex)
	{
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)this.player);
		// Only AI-controlled slots and the main player's own pedestal react to the selection.
		if (playerSetup.ControlledBy == CharacterControllerType.AI || BaseMenuView.mainPlayerIndex == (int)this.player)
		{
			bool flag = Singleton<MenuSelections>.Instance.AreCPUsActive();
			// Highlighted only when this player's slot is the one selected and CPUs are active;
			// otherwise deselected.
			this.ToggleSelection(slotIndex == (int)this.player && flag);
		}
	}

	/// <summary>
	/// Adds or removes pedestalSelectedMaterial as an extra material slot. Adding is skipped when
	/// the material is already present, so repeat calls don't stack. Removal drops every copy, but
	/// if that would leave no materials the renderer is left as it is. Example: [base, selected]
	/// becomes [base].
	/// </summary>
	private void SetPedestalSelected(bool value)
	{
		if (this.pedestalMesh)
		{
			Renderer component = this.pedestalMesh.GetComponent<Renderer>();
			if (component)
			{
				if (value)
				{
					Material[] sharedMaterials = component.sharedMaterials;
					int i = 0;
					int num = sharedMaterials.Length;
					while (i < num)
					{
						if (sharedMaterials[i] == this.pedestalSelectedMaterial)
						{
							return;
						}
						i++;
					}
					Material[] array = new Material[sharedMaterials.Length + 1];
					Array.Copy(sharedMaterials, array, sharedMaterials.Length);
					array[sharedMaterials.Length] = this.pedestalSelectedMaterial;
					component.materials = array;
				}
				else
				{
					Material[] sharedMaterials2 = component.sharedMaterials;
					int j = sharedMaterials2.Length;
					int k = 0;
					int num2 = sharedMaterials2.Length;
					while (k < num2)
					{
						if (sharedMaterials2[k] == this.pedestalSelectedMaterial)
						{
							j--;
						}
						k++;
					}
					if (j > 0)
					{
						Material[] array2 = new Material[j];
						int num3 = 0;
						int l = 0;
						int num4 = sharedMaterials2.Length;
						while (l < num4)
						{
							if (sharedMaterials2[l] != this.pedestalSelectedMaterial)
							{
								array2[num3++] = sharedMaterials2[l];
							}
							l++;
						}
						component.materials = array2;
					}
				}
			}
		}
	}

	/// <summary>
	/// The emoji and voice-chat anchor used when no brawler model is present.
	/// </summary>
	public Transform transformEmojiPoint;

	public static Vector3 SECOND_PEDESTAL_ROTATION = new Vector3(0f, 39f, 0f);

	public static Vector3 LAST_PEDESTAL_ROTATION = new Vector3(0f, 147f, 0f);

	/// <summary>
	/// Index into MenuSelections' player setups. It also picks the player color and the model's
	/// layer.
	/// </summary>
	public PlayerIndex player;

	public GameObject pedestalParent;

	public MeshRenderer pedestalMesh;

	public Material pedestalSelectedMaterial;

	public MeshRenderer[] pedestalTeamColorMeshes;

	public GameObject fxPlayerReady;

	public Light lightPlayerColor;

	public Color playerColorPedestalLight;

	public GameObject randomPrefab;

	public Transform characterSpawnParent;

	public Transform characterSpawnFxParent;

	public bool flipCharacterOnX;

	protected Animator _characterAnimator;

	private Animator _randomCharacter;

	protected CharacterSpawnEffect _characterLoadingFx;

	private bool _initialized;

	private int _hashIsReady;

	private int _hashReady;

	private int _hashRandom;

	private BrawlerCharacter currentBrawlerCharacter;

	private HitBoxesScript currentCharacterHitboxScript;

	private Coroutine simulatingVoiceChatCR;

	private bool loadingCharacterAsset;

	protected Coroutine _showCharacterCoroutine;

	protected Coroutine _loadingSkinCoroutine;

	protected Coroutine settingSkinColorGearCoroutine;

	/// <summary>
	/// Five slots, matching the fixed loops in ShowReadyParticles and HideReadyParticles.
	/// </summary>
	private FxActivator[] _readyMeshEffects = new FxActivator[5];

	protected bool skinLoaded;

	/// <summary>
	/// Starting at -1 means the first taunt passes once realtimeSinceStartup is above the cooldown
	/// minus one second.
	/// </summary>
	private float lastEmojiAtTime = -1f;

	private float voiceChatTimer;

	private Rewired.Player rewiredPlayer;
}
