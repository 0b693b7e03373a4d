/*
 * Drives the 3D store showcase. It switches between the showcase scene and the 2D character-select
 * background, spawns a menu copy of a hero with its skin and gear, spawns piñatas and places
 * emojis over the shown character. ShowCharacter picks the skin, then either reapplies skin and
 * gear to the current model or clears it and runs SpawnCharacterCR. That coroutine loads the
 * hero's menu asset bundle, creates the hidden model, applies skin and gear, and plays the spawn
 * effect before activating the model. The coroutines share _currentHeroToShow,
 * _currentCharacterSkinIndex, _currentCharacterGear and _characterAnimator, and the running chain
 * is kept in _showCharacterCoroutine so HideCurrentCharacter can stop it before destroying the
 * model. Initialize must run before a character is shown, because SpawnCharacterCR uses the
 * loading effect it creates.
 */
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CharacterStorePedestal : MonoBehaviour {
	public GameObject characterShowcaseParent;
	public GameObject charactersCharSelectParent;
	public GameObject background2DParent;
	public Camera cameraShowcase;
	public Blur cameraBlur;
	public Transform characterSpawnParent;
	public Transform characterSpawnFxParent;
	public Transform transformEmojiPoint;
	public Transform focusPointCharacter;
	public Transform focusPointCharacterSide;
	public Transform focusPointPinata;
	public SmoothFollowPosition cameraFocusFollow;

	[Space(30)]
	public PinataEnvDamageReceiver pinataHeroesPrefab;
	public PinataEnvDamageReceiver pinataVisualsPrefab;
	public PinataEnvDamageReceiver pinataTauntsPrefab;
	public Transform pinataSpawnPointHeroes;
	public Transform pinataSpawnPointVisuals;
	public Transform pinataSpawnPointTaunts;

	private Animator _characterAnimator;
	private PinataEnvDamageReceiver activePinata;
	private CharacterSpawnEffect _characterLoadingFx;
	private bool _initialized;
	private HeroInfo _currentHeroToShow;
	private CharacterColorInfo _currentCharacterSkinIndex;

	private StoreGear _currentCharacterGear;

	protected Coroutine _showCharacterCoroutine;

	/// <summary>
	/// Real time of the last emoji spawned with checkTimer set; calls without checkTimer neither
	/// read nor update it.
	/// </summary>
	private float lastEmojiAtTime = -1;
	
	
	/////////////////////////////////////////////////////////// MONOBEHAVIOUR ///////////////////////////////////////////////////////////
	protected virtual void Start () {
		// ShowShowcase also calls Initialize, so whichever runs first creates the loading effect,
		// and the flag stops a second copy from being made.
		Initialize();
	}
	/// <summary>
	/// Moves the camera on the x to be above the shown character, or above the pinata
	/// </summary>
	public void FocusOnTarget ( Transform target = null ) {
		// A null target falls back to the centred character focus point.
		if( target == null ) {
			cameraFocusFollow.target = focusPointCharacter;
		} else {
			cameraFocusFollow.target = target;
		}
	}
	void OnDestroy () {
		// Stops any spawn or skin coroutine still polling an asset load before the piñata is
		// destroyed.
		StopAllCoroutines();
		DestroyActivePinata();
	}
	void DestroyActivePinata () {
		if( activePinata != null ) {
			Destroy(activePinata.gameObject);
		}
	}
	void Initialize () {
		if( _initialized ) {
			return;
		}
		// Created once and kept inactive. SpawnCharacterCR spawns it while the menu bundle loads,
		// and ShowCharacterCO or HideCurrentCharacter deactivates it.
		_characterLoadingFx = Instantiate(EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_CharacterLoadingEffect);
		_characterLoadingFx.gameObject.SetActive(false);
		_initialized = true;
	}
	public void ShowShowcase ( bool blurred = false ) {
		Initialize();
	
		// Blurred mode leaves the camera target as it is; unblurred mode re-centres it on the
		// character.
		cameraBlur.enabled = blurred;
		if( blurred == false ) {
			FocusOnTarget();
		}
		characterShowcaseParent.SetActive(true);
		background2DParent.SetActive(false);
		charactersCharSelectParent.SetActive(false);

		// With the hero cleared, the next ShowCharacter always spawns a fresh model instead of
		// only reapplying skin and gear.
		_currentHeroToShow = null;
		_currentCharacterSkinIndex = null;
	}
	public void HideShowcase () {
		HideCurrentCharacter();
		characterShowcaseParent.SetActive(false);

		background2DParent.SetActive(true);
		charactersCharSelectParent.SetActive(true);
	}
	public bool IsShowcaseVisible () {
		return characterShowcaseParent.activeSelf;
	}
	public bool IsCharacterVisible () {
		// True only once a spawned model has been activated. A model still loading or waiting on
		// its spawn effect is inactive and counts as not visible.
		if( _characterAnimator && _characterAnimator.gameObject.activeSelf ) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Instantiates the fake character, but doesn't show it
	/// </summary>
	void InstantiateCharacter ( HeroInfo hero ) {
		// Needs MenuAssetBundleCache loaded first. references[0] is used as the character prefab
		// and references[1] as its animator controller, and the model stays inactive until
		// ShowCharacterCO reveals it.
		GameObject fakePlayer = Instantiate(hero.MenuAssetBundleCache.references[0], characterSpawnParent, false) as GameObject;
		BrawlerCharacter character = fakePlayer.GetComponent<BrawlerCharacter>();
		// The fake character is given a throwaway Player in the first player slot.
		character.InitializeFake(new Player(){
			index = PlayerIndex.Player1
		});
		
		fakePlayer.transform.localPosition = Vector3.zero;
		Animator fakePlayerAnimator = fakePlayer.GetComponent<Animator>();
		fakePlayerAnimator.enabled = true;

		fakePlayerAnimator.runtimeAnimatorController = hero.MenuAssetBundleCache.references[1] as RuntimeAnimatorController;
		fakePlayer.SetActive(false);
		_characterAnimator = fakePlayerAnimator;
	}
	public void ShowPinata ( Pinata.PinataType2 pinataType ) {
		// Destroys any shown character and any earlier piñata first, so at most one piñata exists
		// at a time.
		HideCurrentCharacter();
		if( IsShowcaseVisible() == false ) {
			ShowShowcase();
		}

		cameraBlur.enabled = false;

		switch( pinataType ) {
			case Pinata.PinataType2.Effects:
				// The Effects type uses the heroes prefab and spawn point; Taunts and any other
				// value fall through to the taunts prefab.
				activePinata = Instantiate(pinataHeroesPrefab, pinataSpawnPointHeroes);
				break;
			case Pinata.PinataType2.Visuals:
				activePinata = Instantiate(pinataVisualsPrefab, pinataSpawnPointVisuals);
				// Only the visuals piñata has its cable length changed after spawning.
				activePinata.pinataCable.SetCableLength(1, 1.25f);
				break;
			case Pinata.PinataType2.Taunts:
			default:
				activePinata = Instantiate(pinataTauntsPrefab, pinataSpawnPointTaunts);
				break;
		}

		// Resets to the spawn point's origin, rotation and unit scale, so the prefab's own
		// transform values are ignored.
		activePinata.transform.localPosition = Vector3.zero;
		activePinata.transform.localRotation = Quaternion.identity;
		activePinata.transform.localScale = Vector3.one;
	}
	public void BreakPinata () {
		if( activePinata ) {
			activePinata.BreakAndExplode();
		}
	}
	public void HitPinata () {
		if( activePinata ) {
			activePinata.SimulateGettingHit();
		}
	}

	public void HideCurrentCharacter ( bool switchintToAnotherCharacter = false ) {
		// When switching, the loading effect and the hero/skin selection are kept. ShowCharacter
		// has already stored the new hero, and SpawnCharacterCR reuses the active loading effect
		// instead of spawning it again.
		if( switchintToAnotherCharacter == false ) {
			if( _characterLoadingFx ) {
				_characterLoadingFx.Deactivate();
			}
			_currentHeroToShow = null;
			_currentCharacterSkinIndex = null;
		}
		// Stops the tracked coroutine chain before the model it works on is destroyed.
		StopShowCharacterCoroutine();
		
		if( _characterAnimator ) {
			Destroy(_characterAnimator.gameObject);
			_characterAnimator = null;
		}
		DestroyActivePinata();
	}
	public void ShowCharacter ( HeroInfo hero, CharacterColorInfo skinIndex = null, StoreGear gear = null ) {
		if( IsShowcaseVisible() == false ) {
			ShowShowcase();
		}
		
		cameraBlur.enabled = false;
		_currentCharacterGear = gear;

		// Skin priority: the explicit skinIndex, then the player's equipped color for this hero,
		// then the hero's first color variation.
		if( skinIndex != null ) {
			_currentCharacterSkinIndex = skinIndex;
		} else {
			_currentCharacterSkinIndex = Singleton<StoreManager>.Instance.GetEquippedColor(Singleton<MenuSelections>.Instance.MainPlayerProgress, hero.CharacterId);
			if( _currentCharacterSkinIndex == null ) {
				_currentCharacterSkinIndex = hero.colorVariations[0];
			}
		}

		// The same hero is already shown or loading, so only skin and gear are reapplied and the
		// model is kept. For example, browsing one hero's skins passes the same HeroInfo with a
		// new skinIndex, so only SetCharacterSkin_Gear runs.
		if( _currentHeroToShow == hero ) {
			_showCharacterCoroutine = StartCoroutine(SetCharacterSkin_Gear());
			return;
		}
		
		// The new hero is stored before the old model is cleared. SpawnCharacterCR reads this
		// field both to start loading and to confirm the hero is still wanted after loading.
		_currentHeroToShow = hero;
		HideCurrentCharacter(true);
		_showCharacterCoroutine = StartCoroutine(SpawnCharacterCR());
		

	}
	IEnumerator LoadMenuAssetBundle ( HeroInfo hero ) {
		// Loads only when the cache is empty and polls once per frame. The cache is checked again
		// after loading so that a value set during the wait is not replaced.
		if( hero.MenuAssetBundleCache == false ) {
			AssetBundles.AssetBundleLoadAssetOperation menuAssetBundleLoader = Singleton<AssetBundleLoader>.Instance.LoadCharacterAssetBundle(hero.CharacterId, CharacterAssetBundleType.Menus);
			while( menuAssetBundleLoader.IsDone() == false ) {
				yield return null;
			}
			if( hero.MenuAssetBundleCache == false ) {
				hero.MenuAssetBundleCache = menuAssetBundleLoader.GetAsset<AssetBundleInfo>();
			}
		}
	}
	protected IEnumerator SpawnCharacterCR () {
		if( _currentHeroToShow != null ) {
			// The id is captured before the load. If _currentHeroToShow is cleared or replaced
			// during the wait, the check below skips creating a model for a hero no longer wanted.
			string characterId = _currentHeroToShow.CharacterId;
			if( _characterLoadingFx.gameObject.activeSelf == false ) {
				_characterLoadingFx.Spawn(characterSpawnFxParent, Vector3.zero, true);
			}
			yield return StartCoroutine(LoadMenuAssetBundle(_currentHeroToShow));

			if( _currentHeroToShow && _currentHeroToShow.CharacterId == characterId ) {
				InstantiateCharacter(_currentHeroToShow);
				// Puts the model and all of its children on layer 28.
				_characterAnimator.gameObject.SetLayerRecursively(28);
				// Skin and gear are applied while the model is still inactive, and ShowCharacterCO
				// then reveals it.
				yield return StartCoroutine(SetCharacterSkin_Gear());
				yield return StartCoroutine(ShowCharacterCO(_characterAnimator));
			}
		}
	}
	/// <summary>
	/// With a spawn effect configured, this waits the optional pre-delay in real time, swaps the
	/// loading effect for the pooled spawn effect and sound, waits the second delay, then activates
	/// the model. Without one, the model appears at once. The model is checked after each wait
	/// because HideCurrentCharacter may have destroyed it in the meantime.
	/// </summary>
	IEnumerator ShowCharacterCO ( Animator character ) {
		UIOptions uiOptions = EntryPoint.GLOBAL_CONFIG.uiOptions;
		if( uiOptions.characterSelect_CharacterSpawnEffect ) {
			if( uiOptions.characterSelect_CharacterSpawnEffectDelay > 0 ) {
				yield return new WaitForSecondsRealtime(uiOptions.characterSelect_CharacterSpawnEffectDelay);
			}
			if( !character ) {
				yield break;
			}
			_characterLoadingFx.Deactivate();

			CharacterSpawnEffect spawnFx = ObjectPool.GetObject(uiOptions.characterSelect_CharacterSpawnEffect);
			spawnFx.Spawn(characterSpawnFxParent, Vector3.zero);

			Singleton<AudioManager>.Instance.PlaySound(uiOptions.characterSelect_CharacterSpawnSound);
			if( uiOptions.characterSelect_CharacterSpawnDelay > 0 ) {
				yield return new WaitForSecondsRealtime(uiOptions.characterSelect_CharacterSpawnDelay);
			}
			if( !character ) {
				yield break;
			}
		}

		character.gameObject.SetActive(true);
		// Clearing the handle marks the chain as finished, so StopShowCharacterCoroutine has
		// nothing left to stop.
		_showCharacterCoroutine = null;
	}
	void StopShowCharacterCoroutine () {
		if( _showCharacterCoroutine != null ) {
			StopCoroutine(_showCharacterCoroutine);
			_showCharacterCoroutine = null;
		}
	}
	IEnumerator SetCharacterSkin_Gear () {
		if( _characterAnimator ) {
			CharacterMaterialFX matFx = _characterAnimator.GetComponent<CharacterMaterialFX>();
			if( matFx ) {
				// Derives the asset name from the path's last segment, cut before its first dot.
				// For example, "Colors/Hero/Red.asset" gives "Red".
				string[] colorPaths =_currentCharacterSkinIndex.inGameColorPath.Split('/');
				string colorInfoName = colorPaths[colorPaths.Length - 1];
				colorInfoName = colorInfoName.Split('.')[0];

				AssetBundles.AssetBundleLoadAssetOperation loadSkinOp = AssetBundles.AssetBundleManager.LoadAssetAsync(_currentCharacterSkinIndex.inGameColorAssetbundlePath, colorInfoName, typeof(InGameColorInfo), false, 2, true);
	            while (!loadSkinOp.IsDone()){
	            	yield return null;
	            }
	            // Checked again after the async load because the hero may have been cleared during
	            // the wait.
	            if( matFx && _currentHeroToShow ) {
					InGameColorInfo inGameColorInfo = loadSkinOp.GetAsset<InGameColorInfo>();
					matFx.SetCharacterSkin(inGameColorInfo, false);
					matFx.SetGear(_currentCharacterGear, _currentHeroToShow.CharacterId);
	            }
	            
	        }
		}
	}
	public void SpawnEmoji ( StoreTauntEmoji storeTauntEmoji, bool checkTimer = false ) {
		// With checkTimer set, a call within 1.6 s of the last checked call is dropped. For
		// example, last at 10.0 and a call at 11.5 gives 1.5, which is at most 1.6, so it returns.
		if( checkTimer && (Time.realtimeSinceStartup - lastEmojiAtTime) <= 1.6f ) {
			return;
		}
		if( checkTimer ) {
			lastEmojiAtTime = Time.realtimeSinceStartup;
		}

		if( storeTauntEmoji ) {
			if ( _characterAnimator ) {
				Transform emojiPoint = null;
				HitBoxesScript hitBoxesScript = _characterAnimator.GetComponent<HitBoxesScript>();
				
				if( hitBoxesScript ) {
					// The emoji anchors to the first hit box marked as head. With no head box or
					// no HitBoxesScript, nothing is shown.
					foreach( HitBox h in hitBoxesScript.hitBoxes ) {
						if ( h.bodyPart == BodyPart.head ) {
							emojiPoint = h.position;
							break;
						}
					}
				}

				if( emojiPoint != null ) {
					// Slot 0 is cleared first so the new emoji replaces the previous one.
					GameModeHandler.ActiveMenuController.uiEmojiManager.HideEmoji(0);
					GameModeHandler.ActiveMenuController.uiEmojiManager.ShowEmoji(storeTauntEmoji.inGameEmojiTexture, emojiPoint, 0, cameraShowcase);
				}
			} else if( transformEmojiPoint != null ) {
				// With no character model, the fixed emoji point is used and the slot is not
				// cleared first.
				GameModeHandler.ActiveMenuController.uiEmojiManager.ShowEmoji(storeTauntEmoji.inGameEmojiTexture, transformEmojiPoint, 0, cameraShowcase);
			}
		}
	}
}
