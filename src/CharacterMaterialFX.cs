/*
 * Drives per-character visual status effects (frozen, invincible, input locked, enraged,
 * electrocuted, poisoned, ghost and debug markers) by adding overlay materials to the character's
 * renderers and animating shader floats. Two maps keyed by renderer hold the baseline material
 * arrays and the arrays currently assigned. Effects add or remove overlays through
 * AddExtraMaterialOnAllCharacterMeshes and RemoveMaterialFromAllCharacterMeshes, and
 * ResetCharacterMainMaterialsToOriginal copies the baseline back. Coroutines write animated values
 * into one shared MaterialPropertyBlock, which LateUpdate pushes to every renderer. Initialize
 * must run first because it creates the maps and the block; equipped gear renderers are merged
 * into characterMeshes so effects reach them too.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class CharacterMaterialFX : MonoBehaviour
{
  /// <summary>
  /// Renderers that receive the property block each frame and, by default, the ones whose materials
  /// effects change; gear renderers are appended here on equip and cut out again on removal.
  /// </summary>
  public Renderer[] characterMeshes;
  /// <summary>
  /// Indexed in step with the skin's per-mesh material arrays and with the gear show/hide mesh
  /// indices, so its order must match theirs.
  /// </summary>
  public List<Renderer> characterRenderersWithCustomSkinColors;
  /// <summary>
  /// Enabled only while the electrocuted x-ray view is on, and disabled again when it ends.
  /// </summary>
  public Renderer[] characterSkeletons;

  [Header("Freeze")]
  public float freezeVertexOffsetMin;
  /// <summary>
  /// FadeFreezeC interpolates "_VertexOffset" between freezeVertexOffsetMin (0 unless set) and this
  /// value.
  /// </summary>
  public float freezeVertexOffsetMax = 0.024f;
  public IceFistExplosionFxActivator freezeExplodeFX;
  /// <summary>
  /// Each entry names a skinned mesh that gets freeze particles while frozen and, on an exploding
  /// unfreeze, an ice burst scaled by the entry's intensity; hidden or disabled meshes are skipped.
  /// </summary>
  public IceExplosionData[] freezeIceExplosions;

  [Header("Rage")]
  public GameObject rageFireBehindEnemy;


  /// <summary>
  /// Meshes that stay visible with a replacement material in x-ray and ghost mode; every other
  /// changeable mesh is hidden in those modes.
  /// </summary>
  [Header("Electrocuted")] public List<Renderer> electrocutedMeshes;
  public ParticleSystem electrocutedParticles;

  /// <summary>
  /// Only the first entry is read, as the surface that poison particles emit from.
  /// </summary>
  [Header( "Character Select" )] public SkinnedMeshRenderer[] characterReadyFxMeshes;
  public bool IsFrozen { get; private set; }

  /// <summary>
  /// Baseline arrays per renderer. ResetCharacterMainMaterialsToOriginal copies these back, and the
  /// team material and any overlay added with registerAsOriginal are appended here.
  /// </summary>
  protected Dictionary<Renderer, Material[]> _originalMaterials;
  /// <summary>
  /// Arrays last assigned to each renderer; SetMaterials ignores any renderer that has no entry
  /// here.
  /// </summary>
  protected Dictionary<Renderer, Material[]> _currentMaterials;
  /// <summary>
  /// Coroutine handles are kept so that restarting an effect stops its previous run first.
  /// </summary>
  private Coroutine invincibleFadeCR;
  private Coroutine enragedBlinkCR;
  private Coroutine electrocuteCR;
  private Coroutine iceFadeCR;
  private Coroutine lockedInputCR;

  /// <summary>
  /// Loop condition of AnimateEnragedMaterial; ToggleEnraged sets it.
  /// </summary>
  private bool enRaged;
  /// <summary>
  /// Target that the invincibility pulse eases toward; it flips between 0 and 1 at each end of the
  /// pulse.
  /// </summary>
  private float _invincibleTargetAlpha;
  /// <summary>
  /// Freeze particle instances spawned by ToggleFrozen. A fade-out tells them to stop emitting, and
  /// the list is cleared on unfreeze.
  /// </summary>
  private List<FxActivator> _freezeFXInstances = new List<FxActivator>();

  /// <summary>
  /// One block shared by all effects, so a property keeps whatever value the last effect wrote to
  /// it.
  /// </summary>
  protected MaterialPropertyBlock _materialProperties;

  private BrawlerCharacter _character;

  // MATERIALS
  private Material materialFrozen;
  private Material materialInvincible;
  private Material materialLockedInput;
  private Material materialEnraged;
  private Material materialElectrocuted;
  private Material materialElectrocutedLighting;
  private Material materialPoison;
  private Material materialOnFire;
  private Material materialDebugStunned;
  private Material materialDebugInvincible;
  private Material materialGhost;

  private GameObject equippedGear;
  /// <summary>
  /// Kept so RemoveEquippedGear can undo the mesh show/hide changes this gear made.
  /// </summary>
  private StoreGear.CharacterItemMapping equippedGearMapping;

  /// <summary>
  /// Last skin applied; RemoveEquippedGear reads its forced-hidden flags back.
  /// </summary>
  protected InGameColorInfo EquippedColor { get; set; }

  public GameObject EquippedGear => equippedGear;

  private Light poisonLight;
  private GameObject poisonEffectParent;
  private ParticleSystem[] poisonParticles;

  /// <summary>
  /// Kept so an exploding unfreeze can stop this sound early when the config marks it autoKill.
  /// </summary>
  private SoundFxActivator _unfreezeSoundInstance;

  public bool InputLockBlinking { get; private set; }

  public bool ElectrocutedBlinking { get; private set; }

  /// <summary>
  /// Poison strength and light intensity captured at each TogglePoisoned call, used as the starting
  /// points of the fade.
  /// </summary>
  private float poisonIntensity;

  private float lightIntensity;

  private Coroutine fadePoisonCoroutine;

  /// <summary>
  /// Starts true, so calling ToggleMotionBlur(true) on a fresh instance changes nothing.
  /// </summary>
  private bool motionBlurOn = true;

  /// <summary>
  /// Pulls the shared effect materials and the poison effect prefab from the gameplay config;
  /// without a config all of them stay null. The maps and the property block are created in either
  /// case.
  /// </summary>
  public virtual void Initialize()
  {
    // FETCH MATERIALS
    if(GameplayController.GAMEPLAY_CONFIG!=null)
    {
      materialFrozen = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatFrozen;
      materialInvincible = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatInvincible;
      materialLockedInput = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatLockedInput;
      materialEnraged = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatEnraged;
      materialGhost = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatGhostMovingAround;
      materialElectrocuted = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatElectrocutedBlack;
      materialElectrocutedLighting = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatElectrocutedLighting;
      materialOnFire = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatOnFire;
      materialDebugStunned = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatDebugStunned;
      materialDebugInvincible = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatDebugInvincible;
      // Cloned because TogglePoisoned and its fade write "_ElectricityStrenght" straight onto this
      // material rather than through the property block, which leaves the config asset unchanged;
      // OnDestroy destroys the copy.
      materialPoison = GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatPoisoned ? new Material(GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxMatPoisoned) : null;
      // Instantiated once, placed at the character's origin and kept inactive until TogglePoisoned
      // turns it on.
      GameObject poisonEffect = Instantiate( GameplayController.GAMEPLAY_CONFIG.hitOptions.poisonEffect );
      poisonEffect.transform.parent = this.transform;
      poisonEffect.transform.localPosition = Vector3.zero;
      poisonLight = poisonEffect.GetComponent<Light>();
      poisonParticles = poisonEffect.GetComponentsInChildren<ParticleSystem>(true);
      poisonEffectParent = poisonEffect;
      poisonEffectParent.gameObject.SetActive(false);
    }

    // The length given is only a capacity hint; both maps start empty.
    _originalMaterials = new Dictionary<Renderer, Material[]>(characterMeshes.Length);
    _currentMaterials = new Dictionary<Renderer, Material[]>(characterMeshes.Length);
    _materialProperties = new MaterialPropertyBlock();
    _character = GetComponent<BrawlerCharacter>();
  }

  private void OnDestroy()
  {
    if(materialPoison)
      Destroy(materialPoison);
  }

  /// <summary>
  /// Snapshots the renderers' current materials as both the baseline and the current state,
  /// dropping any earlier entries. Each read of rend.materials returns a new array, so the two maps
  /// hold separate arrays.
  /// </summary>
  private void SetDefaultMaterialsReferences()
  {
    // Store reference to the default materials that were loaded
    if(_originalMaterials==null)
    {
      _originalMaterials = new Dictionary<Renderer, Material[]>();
    }

    if(_currentMaterials==null)
    {
      _currentMaterials = new Dictionary<Renderer, Material[]>();
    }

    _originalMaterials.Clear();
    _currentMaterials.Clear();
    // Null renderers are skipped; a renderer listed twice would make Dictionary.Add throw.
    for (int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
    {
      Renderer rend = CharacterMeshesWithChangeableMaterials[i];
      if(rend)
      {
        _originalMaterials.Add(rend, rend.materials);
        _currentMaterials.Add(rend, rend.materials);
      }
    }
  }

  /// <summary>
  /// Replaces only slot 0, in place in the stored array, so any overlays in later slots stay.
  /// Renderers with no entry or an empty array are left alone.
  /// </summary>
  protected void SetMaterial(Renderer r, Material m)
  {
    Material[] mats = GetMaterials(r);
    if(mats!=null && mats.Length>0)
    {
      mats[0] = m;
      SetMaterials(r, mats, false);
    }
  }

  /// <summary>
  /// With makeCopy, the values are copied into the stored array (reused when its length matches),
  /// so the caller's array is never shared. This keeps later in-place edits by SetMaterial out of
  /// the baseline. For example, a baseline of [skin, team] copied over a current array of length 3
  /// gets a fresh array of length 2.
  /// </summary>
  protected void SetMaterials(Renderer r, Material[] materials, bool makeCopy = false)
  {
    if(_currentMaterials.ContainsKey(r))
    {
      Material[] newMaterials;
      if(makeCopy)
      {
        Material[] storedMaterials = _currentMaterials[r];
        if(storedMaterials==null || storedMaterials.Length!=materials.Length)
        {
          storedMaterials = new Material[materials.Length];
        }

        System.Array.Copy(materials, storedMaterials, materials.Length);
        newMaterials = storedMaterials;
      }
      else
      {
        newMaterials = materials;
      }

      _currentMaterials[r] = newMaterials;
      r.materials = newMaterials;
    }
  }

  protected Material GetMaterial(Renderer r)
  {
    Material[] mats = GetMaterials(r);
    if(mats!=null && mats.Length>0)
    {
      return mats[0];
    }

    return null;
  }

  /// <summary>
  /// Returns the stored array itself, not a copy, so writing into it changes the tracked state.
  /// </summary>
  protected Material[] GetMaterials(Renderer r)
  {
    Material[] mats;
    if(_currentMaterials.TryGetValue(r, out mats))
    {
      return mats;
    }

    return null;
  }

  /// <summary>
  /// Touches renderers only when the state actually changes; ForceNoMotion stops them writing
  /// motion vectors.
  /// </summary>
  public void ToggleMotionBlur(bool turnOn)
  {
    if(turnOn!=motionBlurOn)
    {
      for(int i=0; i<characterMeshes.Length; i++)
      {
        characterMeshes[i].motionVectorGenerationMode = turnOn ? MotionVectorGenerationMode.Object : MotionVectorGenerationMode.ForceNoMotion;
      }
      motionBlurOn = turnOn;
    }
  }

  /// <summary>
  /// Includes any gear renderers that were merged into characterMeshes.
  /// </summary>
  public void ToggleCharacterMeshes(bool show)
  {
    for(int i=0; i<characterMeshes.Length; i++)
    {
      characterMeshes[i].enabled = show;
    }
  }

  /// <summary>
  /// Puts material i of the skin on custom-skin renderer i, so that list needs at least as many
  /// entries as materialsPerMeshes. The flipped variant is used only where it exists and is
  /// non-null at that index, and forceHiddenMesh deactivates a mesh. Re-snapshotting the baseline
  /// afterwards discards any team material or registered overlays held before.
  /// </summary>
  public virtual void SetCharacterSkin(InGameColorInfo color, bool useFlippedVersion = false)
  {
    EquippedColor = color;

    for(int i=0; i<color.materialsPerMeshes.Length; i++)
    {
      Renderer r = characterRenderersWithCustomSkinColors[i];
      if(r)
      {
        if(useFlippedVersion && color.materialsPerMeshesFliped!=null && i<color.materialsPerMeshesFliped.Length && color.materialsPerMeshesFliped[i])
        {
          r.material = color.materialsPerMeshesFliped[i];
        }
        else
        {
          r.material = color.materialsPerMeshes[i];
        }

        if(color.forceHiddenMesh!=null && i<color.forceHiddenMesh.Length)
        {
          r.gameObject.SetActive(!color.forceHiddenMesh[i]);
        }
      }
    }

    SetDefaultMaterialsReferences();
  }

  /// <summary>
  /// Removes any equipped gear first, then uses the first gearSetup entry whose character name
  /// matches characterId. It instantiates that gear, mounts it at the mapped body part with an
  /// identity local transform and the character's layer, merges its renderers and applies the
  /// mapping's show/hide. A null sGear only removes the current gear. Exceptions are logged, not
  /// rethrown, so a failure partway leaves whatever was set up before it.
  /// </summary>
  public void SetGear(StoreGear sGear, string characterId)
  {
    try
    {
      if(sGear)
      {
        if(equippedGear)
          RemoveEquippedGear();

        for(int i = 0; i < sGear.gearSetup.Length; i++)
        {
          if(sGear.gearSetup[i].character.ToString() == characterId)
          {
            StoreGear.CharacterItemMapping gearMapping = sGear.gearSetup[i];
            GameObject gear = Instantiate(gearMapping.gear);
            Transform gearMountPoint = _character.HitBoxesScript.GetBodyPartTransform(gearMapping.mountingPoint);
            gear.transform.parent = gearMountPoint;
            gear.transform.localPosition = Vector3.zero;
            gear.transform.localRotation = Quaternion.identity;
            gear.transform.localScale = Vector3.one;
            gear.SetLayerRecursively(this.gameObject.layer);
            equippedGear = gear;
            equippedGearMapping = gearMapping;

            UpdateMeshRenderers(equippedGear, true);

            if(equippedGearMapping.meshesShowHide!=null)
            {
              for (int j = 0; j < equippedGearMapping.meshesShowHide.Length; j++)
              {
                // outfit mesh renderers have fallen out of index (for instance a custom cape is added and the main mesh items are gone)
                if( characterRenderersWithCustomSkinColors.Count>equippedGearMapping.meshesShowHide[j].meshIndex )
                  characterRenderersWithCustomSkinColors[ equippedGearMapping.meshesShowHide[j].meshIndex ].gameObject.SetActive( equippedGearMapping.meshesShowHide[j].show );
              }
            }
            // Only the first matching mapping is used.
            break;
          }
        }
      }
      else if(equippedGear)
      {
        RemoveEquippedGear();
      }
    }
    catch(System.Exception e)
    {
      Debug.LogError( "Error Equiping Gear. Fix your code:  " + e.Message + " >>" + e.StackTrace );
    }
  }

  /// <summary>
  /// UpdateMeshRenderers runs before Destroy so the gear's renderers can still be found and matched
  /// against characterMeshes.
  /// </summary>
  private void RemoveEquippedGear()
  {
    if(equippedGear != null)
    {
      UpdateMeshRenderers(equippedGear, false);
      Destroy(equippedGear);
      if(equippedGearMapping.meshesShowHide!=null)
      {
        for (int j = 0; j < equippedGearMapping.meshesShowHide.Length; j++)
        {
          int meshIndex = equippedGearMapping.meshesShowHide[j].meshIndex;
          // This restores each affected mesh to the visibility forced by the current skin. A mesh
          // the skin does not force hidden is shown.
          bool forceHidden = EquippedColor.forceHiddenMesh!=null && meshIndex<EquippedColor.forceHiddenMesh.Length && EquippedColor.forceHiddenMesh[meshIndex];
          characterRenderersWithCustomSkinColors[ meshIndex ].gameObject.SetActive( !forceHidden );
        }
      }
      equippedGear = null;
    }
  }

  /// <summary>
  /// On add, builds a new characterMeshes array of the old renderers followed by the gear's skinned
  /// and plain renderers, and registers each gear renderer in both maps. On remove, the new length
  /// is the old length minus the gear's renderer counts: 5 body renderers plus 1 skinned and 2
  /// plain gives 8, and removal brings it back to 5.
  /// </summary>
  private void UpdateMeshRenderers(GameObject gear, bool add)
  {
    SkinnedMeshRenderer[] skinnedGearMeshes = gear.GetComponentsInChildren<SkinnedMeshRenderer>();
    MeshRenderer[] gearMeshes = gear.GetComponentsInChildren<MeshRenderer>();
    if(add)
    {
      Renderer[] newCharacterMeshes = new Renderer[characterMeshes.Length + skinnedGearMeshes.Length + gearMeshes.Length];
      int meshCounter = 0;
      for (int i = 0; i < characterMeshes.Length; i++)
      {
        newCharacterMeshes[meshCounter++] = characterMeshes[i];
      }
      for (int i = 0; i < skinnedGearMeshes.Length; i++)
      {
        Renderer rend = skinnedGearMeshes[i];
        newCharacterMeshes[meshCounter++] = rend;
        Material[] originalMaterials = rend.materials;
        // A single read of rend.materials fills both maps here, so both hold the same array;
        // Dictionary.Add throws if the renderer is already registered.
        _originalMaterials.Add(rend, originalMaterials);
        _currentMaterials.Add(rend, originalMaterials);
      }
      for (int i = 0; i < gearMeshes.Length; i++)
      {
        Renderer rend = gearMeshes[i];
        newCharacterMeshes[meshCounter++] = rend;
        Material[] originalMaterials = rend.materials;
        _originalMaterials.Add(rend, originalMaterials);
        _currentMaterials.Add(rend, originalMaterials);
      }
      characterMeshes = newCharacterMeshes;
    }
    else
    {
      // The size math expects every gear renderer to be present in characterMeshes.
      Renderer[] newCharacterMeshes = new Renderer[characterMeshes.Length - skinnedGearMeshes.Length - gearMeshes.Length];
      int meshCounter = 0;
      for (int i = 0; i < characterMeshes.Length; i++)
      {
        Renderer rend = characterMeshes[i];
        bool isGearMesh = false;
        for (int j = 0; j < skinnedGearMeshes.Length; j++)
        {
          if(rend == skinnedGearMeshes[j])
          {
            isGearMesh = true;
            break;
          }
        }
        if(!isGearMesh)
        {
          for (int j = 0; j < gearMeshes.Length; j++)
          {
            if(rend == gearMeshes[j])
            {
              isGearMesh = true;
              break;
            }
          }
        }

        if(isGearMesh)
        {
          _originalMaterials.Remove(rend);
          _currentMaterials.Remove(rend);
        }
        else
        {
          newCharacterMeshes[meshCounter++] = rend;
        }
      }
      characterMeshes = newCharacterMeshes;
    }
  }

  /// <summary>
  /// Appends the team material to the baseline of each custom-skin renderer that has one, then
  /// resets the current arrays to the new baseline. Each call appends again without checking for an
  /// earlier team material.
  /// </summary>
  public void SetTeamMaterial(Material teamMaterial)
  {
    for (int i = 0, iMax = characterRenderersWithCustomSkinColors.Count; i < iMax; i++)
    {
      Renderer r = characterRenderersWithCustomSkinColors[i];
      Material[] mats;
      if(_originalMaterials.TryGetValue( r, out mats ))
      {
        Material[] newMats = new Material[mats.Length + 1];
        System.Array.Copy( mats, newMats, mats.Length);
        newMats[mats.Length] = teamMaterial;
        _originalMaterials[r] = newMats;
      }
    }
    ResetCharacterMainMaterialsToOriginal();
  }

  /// <summary>
  /// Copies the baseline back so the current and baseline arrays stay separate. This drops every
  /// overlay that was not registered as original.
  /// </summary>
  public void ResetCharacterMainMaterialsToOriginal()
  {
    for (int i = 0; i < CharacterMeshesWithChangeableMaterials.Length; i++)
    {
      Renderer rend = CharacterMeshesWithChangeableMaterials[i];
      Material[] originalMats;
      if(_originalMaterials.TryGetValue(rend, out originalMats))
      {
        SetMaterials(rend, originalMats, true);
      }
      else
      {
        SetMaterials(rend, null);
      }
    }
  }

  /// <summary>
  /// The rage and invincibility fades run in parallel over 0.3 s, but only the invincibility fade
  /// is awaited. After it, the rage fire and electrocuted particles are hidden and the enraged
  /// overlay is removed.
  /// </summary>
  private IEnumerator FadeAndResetMaterials()
  {
    StartCoroutine(FadePropertyToValue(1f, 0f, "_RageStrenght", 0.3f));
    yield return StartCoroutine(FadePropertyToValue(1f, 0f, "_InvincibilityStrenght", 0.3f));

    if(rageFireBehindEnemy)
      rageFireBehindEnemy.SetActive(false);

    if(electrocutedParticles)
      electrocutedParticles.gameObject.SetActive(false);
    RemoveMaterialFromAllCharacterMeshes(materialEnraged);
  }

  /// <summary>
  /// Subclasses can narrow which renderers effects alter; by default it is every renderer in
  /// characterMeshes.
  /// </summary>
  protected virtual Renderer[] CharacterMeshesWithChangeableMaterials => characterMeshes;

  /// <summary>
  /// Appends the material to each non-null changeable renderer only if it is not already there, so
  /// repeated calls add it once. With registerAsOriginal it is also appended to the baseline, so it
  /// survives ResetCharacterMainMaterialsToOriginal.
  /// </summary>
  public void AddExtraMaterialOnAllCharacterMeshes( Material materialToAdd, bool registerAsOriginal = false)
  {
    for (int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
    {
      Renderer rend = CharacterMeshesWithChangeableMaterials[i];
      if(rend)
      {
        Material[] mats = GetMaterials(rend);
        int index = System.Array.IndexOf( mats, materialToAdd );
        if(index<0)
        {
          Material[] newMats = new Material[mats.Length+1];
          System.Array.Copy( mats, newMats, mats.Length);
          newMats[mats.Length] = materialToAdd;
          SetMaterials(rend, newMats);
        }

        if(registerAsOriginal)
        {
          Material[] originalMats;
          if(_originalMaterials.TryGetValue( rend, out originalMats ) )
          {
            int originalIndex = System.Array.IndexOf( originalMats, materialToAdd );
            if(originalIndex<0)
            {
              Material[] newMats = new Material[ originalMats.Length + 1 ];
              System.Array.Copy( originalMats, newMats, originalMats.Length );
              newMats[ originalMats.Length ] = materialToAdd;
              _originalMaterials[ rend ] = newMats;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Removes only the first occurrence on each renderer; with removeFromOriginals the same is done
  /// to the baseline array.
  /// </summary>
  public void RemoveMaterialFromAllCharacterMeshes( Material materialToRemove, bool removeFromOriginals = false )
  {
    for (int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
    {
      Renderer rend = CharacterMeshesWithChangeableMaterials[i];
      Material[] mats = GetMaterials( rend );
      int index = System.Array.IndexOf( mats, materialToRemove );
      if(index>-1)
      {
        SetMaterials( rend, NordevexTools.RemoveAt( mats, index ) );
      }

      if(removeFromOriginals)
      {
        if(_originalMaterials.TryGetValue( rend, out mats ) )
        {
          index = System.Array.IndexOf( mats, materialToRemove );
          if(index>-1)
          {
            _originalMaterials[rend] = NordevexTools.RemoveAt( mats, index );
          }
        }
      }
    }
  }


  /// <summary>
  /// Adds or removes a debug overlay; the debug-invincible toggle below works the same way.
  /// </summary>
  public void ToggleDebugStunned(bool value)
  {
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialDebugStunned);
    }
    else
    {
      RemoveMaterialFromAllCharacterMeshes(materialDebugStunned);
    }
  }


  public void ToggleDebugInvincible(bool value)
  {
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialDebugInvincible);
    }
    else
    {
      RemoveMaterialFromAllCharacterMeshes(materialDebugInvincible);
    }
  }

  /// <summary>
  /// Any running poison fade is cancelled first so that two fades never write the same values.
  /// Turning on activates the effect, adds the overlay, binds mesh-shaped emitters to the first
  /// ready mesh and plays them. Turning off unbinds them and only stops emission, so live particles
  /// finish. A positive fadeLength fades material strength toward 0.5 and light toward 1 (or both
  /// to 0); zero sets them at once.
  /// </summary>
  public void TogglePoisoned(bool turnOn, float fadeLength)
  {
    if(fadePoisonCoroutine != null)
    {
      StopCoroutine(fadePoisonCoroutine);
      fadePoisonCoroutine = null;
    }

    if(turnOn)
    {
      poisonEffectParent.gameObject.SetActive(true);
      AddExtraMaterialOnAllCharacterMeshes(materialPoison);

      // characterReadyFxMeshes needs at least one entry when poison turns on.
      SkinnedMeshRenderer baseBodyReference = characterReadyFxMeshes[ 0 ];

      for(int i = 0; i < poisonParticles.Length; ++i)
      {
        if( poisonParticles[i].shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer )
        {
          var shape = poisonParticles[i].shape;
          shape.skinnedMeshRenderer = baseBodyReference;
        }

        // withChildren is false because poisonParticles already holds every child system and each
        // one is played separately.
        poisonParticles[i].Play( false );
      }
    }
    else
    {
      for(int i = 0; i < poisonParticles.Length; ++i)
      {
        if( poisonParticles[i].shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer )
        {
          var shape = poisonParticles[i].shape;
          shape.skinnedMeshRenderer = null;
        }

        poisonParticles[i].Stop( false, ParticleSystemStopBehavior.StopEmitting );
      }
    }

    // FADE IN + OUT
    poisonIntensity = materialPoison.GetFloat("_ElectricityStrenght");
    lightIntensity = poisonLight.intensity;

    if(fadeLength > 0f)
    {
      fadePoisonCoroutine = StartCoroutine(FadePoisonMaterialCR(turnOn, fadeLength));
    }
    else
    {
      float endIntensity = turnOn ? .5f : 0f;

      float endLightIntensity = turnOn ? 1f : 0f;

      materialPoison.SetFloat("_ElectricityStrenght", endIntensity);

      poisonLight.intensity = endLightIntensity;

      // TURN OFF
      if(turnOn == false)
      {
        poisonEffectParent.gameObject.SetActive(false);
        RemoveMaterialFromAllCharacterMeshes(materialPoison);
      }
    }
  }

  /// <summary>
  /// Interpolates linearly from the captured values. For example, fading in over 0.5 s from 0, the
  /// material strength is 0.25 and the light 0.5 at 0.25 s. Turning off removes the overlay and
  /// hides the effect only after the loop ends.
  /// </summary>
  private IEnumerator FadePoisonMaterialCR(bool turnOn, float fadeLength)
  {
    float timer = 0f;
    float materialTargetValue = turnOn ? .5f : 0f;
    float lightTargetValue = turnOn ? 1f : 0f;

    while(timer <= fadeLength)
    {
      materialPoison.SetFloat("_ElectricityStrenght", Mathf.Lerp( poisonIntensity, materialTargetValue, timer / fadeLength ));
      poisonLight.intensity = Mathf.Lerp( lightIntensity, lightTargetValue, timer / fadeLength );
      timer += Time.deltaTime;
      yield return null;
    }

    // TURN OFF
    if(turnOn == false)
    {
      poisonEffectParent.gameObject.SetActive(false);
      RemoveMaterialFromAllCharacterMeshes(materialPoison);
    }

    // Cleared so the next TogglePoisoned does not try to stop a finished coroutine.
    fadePoisonCoroutine = null;
  }

  /// <summary>
  /// Freezing adds the frozen overlay, starts the vertex-offset fade-in after 0.01 s and attaches a
  /// particle splash to each visible ice mesh. Unfreezing stops the ice fade and removes the
  /// overlay. With explode it also snaps the offset back, bursts ice shards from each visible mesh
  /// and plays the ice hit sound. The tracked splash list is cleared in every unfreeze case.
  /// </summary>
  public void ToggleFrozen(bool value, float fadeTime = 0f, bool explode = false)
  {
    IsFrozen = value;
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialFrozen);
      FadeFreeze( false, fadeTime, 0.01f);
      if(GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeFx.prefab)
      {
        // Add particle splash on mesh
        for(int i = 0, iMax = freezeIceExplosions.Length; i < iMax; i++)
        {
          IceExplosionData iceD = freezeIceExplosions[i];
          SkinnedMeshRenderer m = iceD.mesh;
          if(m && m.enabled && m.gameObject.activeInHierarchy )
          {
            FxActivator fx = ObjectPool.GetObject<FxActivator>(GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeFx.prefab);
            // Set to 0 while frozen; FadeFreezeC raises it to 1.5 when the freeze fades out.
            fx.deactivateAfterHideTime = 0f;
            fx.Spawn( _character, GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeFx );
            for(int j = 0, jMax = fx.ParticleSystems.Count; j < jMax; j++)
            {
              ParticleSystem particle = fx.ParticleSystems[j];
              ParticleSystem.ShapeModule particleShape = particle.shape;
              particleShape.skinnedMeshRenderer = m;
            }
            _freezeFXInstances.Add(fx);
          }
        }
      }
    }
    else
    {
      StopFreezeCR();
      RemoveMaterialFromAllCharacterMeshes(materialFrozen);
      if(explode)
      {
        // explode!
        if(GameplayController.GAMEPLAY_CONFIG.hitOptions.unfreezeSound.autoKill && _unfreezeSoundInstance && _unfreezeSoundInstance.gameObject.activeSelf)
          _unfreezeSoundInstance.Deactivate();
        // A zero fade with no delay writes the minimum offset in a single pass and plays no
        // unfreeze sound, because that sound only plays when there is a delay.
        FadeFreeze(true, 0f);
        if(freezeExplodeFX)
        {
          for(int i = 0, iMax = freezeIceExplosions.Length; i < iMax; i++)
          {
            IceExplosionData iceD = freezeIceExplosions[i];
            SkinnedMeshRenderer m = iceD.mesh;
            if(m && m.enabled && m.gameObject.activeInHierarchy )
            {
              IceFistExplosionFxActivator iceFistFx = ObjectPool.GetObject<IceFistExplosionFxActivator>(freezeExplodeFX);
              iceFistFx.iceMeshRenderer = m;
              iceFistFx.percent = iceD.intensity;
              iceFistFx.UpdateParticles();
              iceFistFx.Spawn(_character.charPelvis.position, false, 0f);
              iceFistFx.SetShardsDirectedActive(false);
            }
          }
        }

        Singleton<AudioManager>.Instance.PlayCharacterSound(_character, GameplayController.GAMEPLAY_CONFIG.hitOptions.soundHitIceL);
      }

      _freezeFXInstances.Clear();
    }
  }

  void StopFreezeCR()
  {
    if(iceFadeCR!=null)
      StopCoroutine(iceFadeCR);
  }

  /// <summary>
  /// Stores the handle so ToggleFrozen(false) can stop the fade; each call starts a new coroutine
  /// and overwrites the handle.
  /// </summary>
  public void FadeFreeze(bool fadeOut, float fadeTime, float delay = 0f)
  {
    iceFadeCR = StartCoroutine( FadeFreezeC( fadeOut, fadeTime, delay ) );
  }

  /// <summary>
  /// After the optional delay, a fade-out plays the unfreeze sound (only if delayed) and tells the
  /// splash particles to stop emitting and deactivate 1.5 s after hiding; a fade-in plays the
  /// freeze sound. It then interpolates the vertex offset. For example, fading in with a 0.5 s
  /// fade, a 0 min and a 0.024 max gives 0.012 at 0.25 s.
  /// </summary>
  private IEnumerator FadeFreezeC(bool fadeOut, float fadeTime, float delay)
  {
    if(delay > 0f )
    {
      yield return new WaitForSeconds(delay);
    }

    if(fadeOut)
    {
      if(delay > 0f)
      {
        _unfreezeSoundInstance = Singleton<AudioManager>.Instance.PlayCharacterSound(_character, GameplayController.GAMEPLAY_CONFIG.hitOptions.unfreezeSound);
      }

      for(int i = 0, iMax = _freezeFXInstances.Count; i < iMax; i++)
      {
        FxActivator f = _freezeFXInstances[i];
        f.deactivateAfterHideTime = 1.5f;
        f.StopEmission();
      }
    }
    else
    {
      Singleton<AudioManager>.Instance.PlayCharacterSound(_character, GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeSound);
    }


    float time = 0f;
    // With a zero fade time, the offset is applied once at its end value.
    while(time <= fadeTime)
    {
      float percent = fadeTime > 0f ? time / fadeTime : 1f;
      float vertexOffsetStart = fadeOut ? freezeVertexOffsetMax : freezeVertexOffsetMin;
      float vertexOffsetEnd = fadeOut ? freezeVertexOffsetMin : freezeVertexOffsetMax;
      float vertexOffset = Mathf.Lerp(vertexOffsetStart, vertexOffsetEnd, percent);

      _materialProperties.SetFloat("_VertexOffset", vertexOffset);

      if(fadeTime > 0f && time < fadeTime)
      {
        yield return null;
        time += Time.deltaTime;
        // Clamping makes the final pass run at exactly percent 1, so the end value is written.
        if(time > fadeTime) time = fadeTime;
      }
      else
      {
        break;
      }
    }
  }

  /// <summary>
  /// Turning on adds the overlay, sets full strength and restarts the pulse, but only while the
  /// object is active in the hierarchy, since Unity cannot start a coroutine on an inactive object.
  /// Turning off removes the overlay and stops the pulse.
  /// </summary>
  public void ToggleInvincible(bool value)
  {
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialInvincible);
      _materialProperties.SetFloat("_InvincibilityStrenght", 1f);

      if(invincibleFadeCR != null)
      {
        StopCoroutine(invincibleFadeCR);
        invincibleFadeCR = null;
      }

      if(gameObject.activeInHierarchy)
        invincibleFadeCR = StartCoroutine( UpdateInvincibilityCR() );
    }
    else
    {
      RemoveMaterialFromAllCharacterMeshes(materialInvincible);
      if(invincibleFadeCR != null)
      {
        StopCoroutine(invincibleFadeCR);
        invincibleFadeCR = null;
      }

      _materialProperties.SetFloat("_InvincibilityStrength", 1f);
    }
  }




  /// <summary>
  /// Blinks a fixed number of times; the coroutine removes the overlay and clears InputLockBlinking
  /// when done.
  /// </summary>
  public void BlinkInputLocked(int blinkCount)
  {
    InputLockBlinking = true;
    AddExtraMaterialOnAllCharacterMeshes(materialLockedInput);

    if(lockedInputCR != null)
    {
      StopCoroutine(lockedInputCR);
    }

    lockedInputCR = StartCoroutine(AnimateLockedInputMaterial(.3f, blinkCount));
  }

  public void ToggleInputLocked(bool value)
  {
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialLockedInput);

      if(lockedInputCR != null)
      {
        StopCoroutine(lockedInputCR);
      }

      // A count of -2 makes AnimateLockedInputMaterial blink until ToggleInputLocked(false) stops
      // it.
      lockedInputCR = StartCoroutine( AnimateLockedInputMaterial(.3f, -2) );
    }
    else
    {
      RemoveMaterialFromAllCharacterMeshes(materialLockedInput);
      if(lockedInputCR!=null && gameObject!=null)
      {
        StopCoroutine(lockedInputCR);
        lockedInputCR = null;
      }
    }

    InputLockBlinking = value;
  }

  /// <summary>
  /// Turning on adds the overlay, shows the rage fire and starts the fade-in and blink coroutine
  /// from 0. Turning off either fades rage and invincibility strength out over 0.3 s before
  /// removing the overlay, or clears them at once when instantSwitch is set.
  /// </summary>
  public void ToggleEnraged(bool value, bool instantSwitch = false)
  {
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialEnraged);

      if(this.rageFireBehindEnemy)
        this.rageFireBehindEnemy.SetActive(true);
      _materialProperties.SetFloat("_RageStrenght", 0f);

      if(enragedBlinkCR != null)
      {
        StopCoroutine(enragedBlinkCR);
        enragedBlinkCR = null;
      }

      // This starts before enRaged is set below; it works because the coroutine first waits on its
      // 0.3 s fade-in before it reads the flag.
      enragedBlinkCR = StartCoroutine( AnimateEnragedMaterial() );

    }
    else
    {
      if(enragedBlinkCR != null)
      {
        StopCoroutine(enragedBlinkCR);
        enragedBlinkCR = null;
      }

      if(instantSwitch==false)
      {
        StartCoroutine( FadeAndResetMaterials() );
      }
      else
      {
        _materialProperties.SetFloat("_RageStrenght", 0f);
        _materialProperties.SetFloat("_InvincibilityStrenght", 0f);
        if(this.rageFireBehindEnemy)
          this.rageFireBehindEnemy.SetActive(false);
        RemoveMaterialFromAllCharacterMeshes(materialEnraged);
      }
    }
    enRaged = value;
  }

  /// <summary>
  /// Drives the blink speed in AnimateEnragedMaterial; the starting value of 1 keeps the rage glow
  /// steady.
  /// </summary>
  private float enragedTimePercent = 1f;

  public void SetEnragedTimePercent( float percent )
  {
    enragedTimePercent = percent;
  }

  /*
   *
   *  ALL COROUTINES HERE
   *
   */

  private IEnumerator AnimateLockedInputMaterial(float minFadeValue = .3f, int blinkCounter = -2)
  {
    // The count is doubled because one blink is two half-fades. A negative input (-2 becomes -4)
    // stays below -1 after every decrement, so it loops forever. An input of n runs 2n+1
    // half-fades: for n = 1 it fades 0.3 to 1, 1 to 0.3, then 0.3 to 1, each over 0.1 s followed
    // by a 0.1 s pause, and then removes the overlay.
    _materialProperties.SetFloat("_MultiplyStrength", .5f);
    float targetValue = minFadeValue;

    blinkCounter *= 2;

    bool autoDeactivate = blinkCounter >= 0;
    while(blinkCounter < -1 || blinkCounter >= 0)
    {
      float oldTValue = targetValue;
      if(Mathf.Approximately(targetValue, minFadeValue))
      {
        targetValue = 1f;
      }
      else
      {
        targetValue = minFadeValue;
      }

      yield return StartCoroutine(FadePropertyToValue(oldTValue, targetValue, "_MultiplyStrength", 0.1f));
      yield return new WaitForSeconds(0.1f);

      blinkCounter--;
    }

    if(autoDeactivate)
    {
      RemoveMaterialFromAllCharacterMeshes(materialLockedInput);
      InputLockBlinking = false;
      lockedInputCR = null;
    }
  }

  /// <summary>
  /// Order matters: the electrocute visuals are undone before the baseline materials are restored,
  /// and poison is turned off last with no fade so its effect and overlay go at once.
  /// TogglePoisoned needs the poison objects that Initialize creates from the config.
  /// </summary>
  public virtual void ResetAllCharacterFXtoDefaults()
  {
    ToggleFrozen(false, 0);
    ToggleInputLocked(false);
    ToggleEnraged(false, true);
    if(electrocuteCR != null)
    {
      StopCoroutine(electrocuteCR);
      ToggleElectrocutedXRay(false);
      ToggleElectrocutedLighting(false);
      ElectrocutedBlinking = false;
    }

    ToggleInvincible(false);
    ResetCharacterMainMaterialsToOriginal();
    TogglePoisoned(false, 0f);
  }

  /// <summary>
  /// When a replay is being skipped, the flag is set but no animation starts.
  /// </summary>
  public void BlinkElectrocuted(float electrocuteLengthSeconds)
  {
    ElectrocutedBlinking = true;

    if(electrocuteCR != null)
    {
      StopCoroutine(electrocuteCR);
      electrocuteCR = null;
    }

    if(GameplayController.IsSkippingReplay == false)
      electrocuteCR = StartCoroutine(AnimateElectrocutedMaterial(electrocuteLengthSeconds));
  }

  /// <summary>
  /// Phase lengths in frames, multiplied by the shared frame-length constant to give seconds.
  /// </summary>
  private const int Electrocute_Xray_Frames = 7;

  private const int Electrocute_MeshLighting_Frames = 14;

  /// <summary>
  /// Each cycle shows x-ray for 7 frames, then the mesh light for 7 frames, then fades electricity
  /// from 0.5 to 0 over another 7, taking 21 frames off the timer. A new cycle starts whenever time
  /// remains, so a length worth 30 frames runs two cycles, or 42 frames. The particles then stop,
  /// and after 6 more frames the lighting and x-ray are switched off.
  /// </summary>
  private IEnumerator AnimateElectrocutedMaterial(float electrocuteLengthSeconds)
  {
    float timer = electrocuteLengthSeconds;

    ToggleElectrocutedLighting(true);

    while(timer > 0)
    {
      ToggleElectrocutedXRay(true);
      yield return new WaitForSeconds( Electrocute_Xray_Frames * NordevexTools.FRAME );
      timer -= Electrocute_Xray_Frames * NordevexTools.FRAME;

      ToggleElectrocutedXRay(false);
      ToggleElectrocutedMeshLight(true);
      yield return new WaitForSeconds( ( 7 ) * NordevexTools.FRAME );

      // The fade is not awaited; the wait below has the same length, so they end together.
      StartCoroutine(FadePropertyToValue(.5f, 0f, "_ElectricityStrenght", 7 * NordevexTools.FRAME));
      yield return new WaitForSeconds( 7 * NordevexTools.FRAME );

      timer -= Electrocute_MeshLighting_Frames * NordevexTools.FRAME;

      ToggleElectrocutedMeshLight(false);
    }

    if( electrocutedParticles )
      electrocutedParticles.Stop();

    yield return new WaitForSeconds(NordevexTools.FRAME * 6);

    ToggleElectrocutedLighting(false);
    ToggleElectrocutedXRay(false);

    ElectrocutedBlinking = false;

    electrocuteCR = null;
  }

  /// <summary>
  /// Fades rage in over 0.3 s, then, while enraged, holds full strength as long as the percent is
  /// above 0.5. Below that it toggles between 0 and 1 every 0.5 s, 0.25 s or 0.15 s as the percent
  /// falls past 0.25 and 0.15. At the fastest rate it also signals the character on every toggle.
  /// </summary>
  private IEnumerator AnimateEnragedMaterial()
  {
    yield return StartCoroutine(FadePropertyToValue(0f, 1f, "_RageStrenght", 0.3f));

    float enragedStrengthToSet = 1f;
    while(enRaged)
    {
      if(enragedTimePercent>.5f)
      {
        _materialProperties.SetFloat("_RageStrenght", 1f);
        yield return null;
      }
      else
      {
        if(enragedTimePercent>.25f)
        {
          yield return new WaitForSeconds(.5f);
        }
        else if(enragedTimePercent>.15f)
        {
          yield return new WaitForSeconds(.25f);
        }
        else
        {
          yield return new WaitForSeconds(.15f);
          _character.SignalRageMeterProblem();
        }

        if(enragedStrengthToSet==1f)
          enragedStrengthToSet = 0f;
        else
          enragedStrengthToSet = 1f;
        _materialProperties.SetFloat("_RageStrenght", enragedStrengthToSet);
      }
    }
  }

  /*
   *
   *  UTILITY
   *
   */

  private IEnumerator FadePropertyToValue(float startValue, float targetValue, string floatProperty, float length = 0.3f)
  {
    // Each step interpolates from the value written on the previous frame, not from startValue, so
    // it moves faster than a straight line. For example, moving toward 0 at fraction 0.5 from a
    // prior value of 0.9 writes 0.45.
    float timer = 0f;
    float pValue = startValue;
    while(timer <= length)
    {
      pValue = Mathf.Lerp(pValue, targetValue, timer / length);
      _materialProperties.SetFloat(floatProperty, pValue);
      timer += Time.deltaTime;
      yield return null;
    }
  }

  /// <summary>
  /// Eases strength toward the target with factor deltaTime*20 and flips the target within 0.01 of
  /// each end, pulsing until it is stopped. At a deltaTime of 0.02 s it closes 40% of the remaining
  /// gap each frame.
  /// </summary>
  private IEnumerator UpdateInvincibilityCR()
  {
    float _currentInvincibleStrength = 1f;
    while(true)
    {
      if(_currentInvincibleStrength < 0.01f)
      {
        _invincibleTargetAlpha = 1f;
      }
      else if(_currentInvincibleStrength > 0.99f)
      {
        _invincibleTargetAlpha = 0f;
      }

      _currentInvincibleStrength = Mathf.Lerp(_currentInvincibleStrength, _invincibleTargetAlpha, Time.deltaTime * 20f);
      _materialProperties.SetFloat("_InvincibilityStrenght", _currentInvincibleStrength);

      yield return null;
    }
  }

  /// <summary>
  /// Property block values set by any effect are kept in one block, which is pushed to every mesh
  /// here each frame. A value keeps its last setting until an effect sets it again. Coroutines
  /// that animate a value must therefore set it every frame they want it changed.
  /// </summary>
  protected virtual void LateUpdate()
  {
    // An empty block is skipped so renderers keep their own material values until some effect
    // writes a property.
    if(!_materialProperties.isEmpty)
    {
      for(int i = 0, iMax = characterMeshes.Length; i<iMax; i++)
      {
        Renderer rend = characterMeshes[i];
        if(rend)
          rend.SetPropertyBlock(_materialProperties);
      }
    }
  }

  /// <summary>
  /// Shows and plays, or hides and stops, the electrocuted particle object.
  /// </summary>
  private void ToggleElectrocutedLighting(bool value)
  {
    if(value)
    {
      if(electrocutedParticles)
      {
        electrocutedParticles.gameObject.SetActive(true);
        electrocutedParticles.Play();
      }
    }
    else
    {
      if(electrocutedParticles)
      {
        electrocutedParticles.gameObject.SetActive(false);
        electrocutedParticles.Stop();
      }
    }
  }

  /// <summary>
  /// Sets strength 0.5 for AnimateElectrocutedMaterial to fade out afterwards.
  /// </summary>
  private void ToggleElectrocutedMeshLight(bool value)
  {
    if(value)
    {
      AddExtraMaterialOnAllCharacterMeshes(materialElectrocutedLighting);
      _materialProperties.SetFloat("_ElectricityStrenght", .5f);
    }
    else
    {
      RemoveMaterialFromAllCharacterMeshes(materialElectrocutedLighting);
    }
  }

  /// <summary>
  /// Turning on puts the black material in slot 0 of each listed mesh and hides the rest; turning
  /// off re-enables them all and restores the baseline. That restore also drops any overlay not
  /// registered as original, such as frozen or rage. The skeleton renderers follow the value.
  /// </summary>
  private void ToggleElectrocutedXRay(bool value)
  {
    if(value)
    {
      for(int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
      {
        Renderer r = CharacterMeshesWithChangeableMaterials[i];
        if(electrocutedMeshes.Contains(r))
        {
          SetMaterial(r, materialElectrocuted);
        }
        else
        {
          characterMeshes[i].enabled = false;
        }
      }
    }
    else
    {
      for(int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
      {
        CharacterMeshesWithChangeableMaterials[i].enabled = true;
      }
      ResetCharacterMainMaterialsToOriginal();
    }

    // Toggle skeletons
    if(characterSkeletons != null && characterSkeletons.Length > 0)
    {
      for(int i = 0, iMax = characterSkeletons.Length; i < iMax; i++)
      {
        characterSkeletons[i].enabled = value;
      }
    }
  }

  /// <summary>
  /// Works like the x-ray toggle but uses the ghost material on the same mesh list and leaves the
  /// skeletons as they are.
  /// </summary>
  public void ToggleGhost(bool value)
  {
    if(value)
    {
      for(int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
      {
        Renderer r = CharacterMeshesWithChangeableMaterials[i];
        if(electrocutedMeshes.Contains(r))
        {
          SetMaterial(r, materialGhost);
        }
        else
        {
          characterMeshes[i].enabled = false;
        }
      }
    }
    else
    {
      for(int i = 0, iMax = CharacterMeshesWithChangeableMaterials.Length; i < iMax; i++)
      {
        CharacterMeshesWithChangeableMaterials[i].enabled = true;
      }
      ResetCharacterMainMaterialsToOriginal();
    }
  }
}
