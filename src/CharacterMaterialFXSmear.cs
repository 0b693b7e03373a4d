/*
 * Swaps a character's main materials for per-mesh smear copies and layers a fading sand material
 * over all meshes. The smear copies are built once, lazily, by InitializeSmearMaterials, which
 * clones each configured material and copies the current skin's main texture and colour into it.
 * ToggleSmeared, SetSmearNoise and SetVectorValueOnAllMeshes then act on those copies. Sand is
 * added or removed through the base class's extra-material helpers while coroutines ramp an
 * _Opacity value in the shared property block; one fade-out coroutine is tracked so it can be
 * cancelled, or finished early on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MaterialMeshPair : System.ICloneable
{
	public MaterialMeshPair()
	{
	}

	public object Clone()
	{
		return CloneObject.Clone(this);
	}

	public Renderer keyMesh;

	public Material valueMaterial;
}

public class CharacterMaterialFXSmear : CharacterMaterialFX
{
	private void InitializeSmearMaterials()
	{
		// Copies are made once; after the flag is set, later skin changes do not refresh the
		// copied texture or colour.
		if (!this.initializedSmearMaterials)
		{
			this.tempMaterialsPerMesh = new List<MaterialMeshPair>();
			for (int i = 0; i < this.characterMeshes.Length; i++)
			{
				Renderer renderer = this.characterMeshes[i];
				// A mesh listed in several pairs gets one copy per pair.
				for (int j = 0; j < this.materialsSmearPerMeshes.Count; j++)
				{
					if (renderer == this.materialsSmearPerMeshes[j].keyMesh)
					{
						MaterialMeshPair materialMeshPair = new MaterialMeshPair
						{
							keyMesh = this.materialsSmearPerMeshes[j].keyMesh,
							valueMaterial = new Material(this.materialsSmearPerMeshes[j].valueMaterial)
						};
						this.tempMaterialsPerMesh.Add(materialMeshPair);
						// Texture and colour come from the renderer's current material, so the
						// smear copy matches the skin in use.
						Material material = this.GetMaterial(renderer);
						materialMeshPair.valueMaterial.SetTexture("_MainTex", material.GetTexture("_MainTex"));
						materialMeshPair.valueMaterial.SetColor("_Color", material.GetColor("_Color"));
					}
				}
			}
			this.initializedSmearMaterials = true;
		}
	}

	public override void SetCharacterSkin(InGameColorInfo color, bool useFlippedVersion)
	{
		base.SetCharacterSkin(color, useFlippedVersion);
		// Runs after the base call so the new skin's materials are in place when the copies are
		// taken.
		this.InitializeSmearMaterials();
	}

	public void ToggleSmeared(bool toggle, int aFrameLag = 6)
	{
		if (toggle)
		{
			// Without a smear controller, turning smear on does nothing, not even the material
			// swap.
			if (this.smearEffectController != null)
			{
				this.InitializeSmearMaterials();
				for (int i = 0; i < this.characterMeshes.Length; i++)
				{
					Renderer renderer = this.characterMeshes[i];
					for (int j = 0; j < this.tempMaterialsPerMesh.Count; j++)
					{
						if (renderer == this.tempMaterialsPerMesh[j].keyMesh)
						{
							// If a mesh has several pairs, the last one assigned stays on the
							// renderer.
							this.SetMaterial(renderer, this.tempMaterialsPerMesh[j].valueMaterial);
						}
					}
				}
				this.smearEffectController.enabled = true;
				this.smearEffectController.FrameLag = aFrameLag;
			}
		}
		else
		{
			if (this.smearEffectController != null)
			{
				this.smearEffectController.enabled = false;
			}
			// Turning smear off restores the original materials even when there is no controller.
			this.ResetCharacterMainMaterialsToOriginal();
		}
	}

	public override void ResetAllCharacterFXtoDefaults()
	{
		base.ResetAllCharacterFXtoDefaults();
		this.ToggleSmeared(false, 6);
	}

	public void SetSmearNoise(float _noiseScale, float _noiseHeight)
	{
		this.InitializeSmearMaterials();
		for (int i = 0; i < this.tempMaterialsPerMesh.Count; i++)
		{
			this.tempMaterialsPerMesh[i].valueMaterial.SetFloat("_NoiseScale", _noiseScale);
			this.tempMaterialsPerMesh[i].valueMaterial.SetFloat("_NoiseHeight", _noiseHeight);
		}
	}

	public void SetVectorValueOnAllMeshes(string parameterName, Vector3 valueToSet)
	{
		for (int i = 0; i < this.tempMaterialsPerMesh.Count; i++)
		{
			this.tempMaterialsPerMesh[i].valueMaterial.SetVector(parameterName, valueToSet);
		}
	}

	public void ToggleSandCovered(bool value, float fadeTime = 0f)
	{
		// A pending fade-out is stopped first, so it cannot remove sand that this call adds or
		// re-adds.
		if (this.sandFadeOutRoutine != null)
		{
			base.StopCoroutine(this.sandFadeOutRoutine);
			this.sandFadeOutRoutine = null;
		}
		if (value)
		{
			this.AddExtraMaterialOnAllCharacterMeshes(this.materialSand, false);
			this.FadeSandCovered(false, fadeTime);
		}
		else if (fadeTime > 0f && base.gameObject.activeInHierarchy)
		{
			// The coroutine fades opacity to zero and only then removes the material.
			this.sandFadeOutRoutine = base.StartCoroutine(this.FadeOutAndRemoveSandCR(fadeTime));
		}
		else
		{
			// Reached when there is no fade time or the object is inactive; an inactive object
			// cannot start the fade coroutine, so the material is just removed.
			this.FadeSandCovered(true, fadeTime);
			this.RemoveMaterialFromAllCharacterMeshes(this.materialSand, false);
		}
	}

	private void OnDisable()
	{
		// A fade-out cut short by deactivation still removes the sand.
		if (this.sandFadeOutRoutine != null)
		{
			// Unity stops coroutines on disable, so the handle is cleared here and the removal the
			// coroutine would have done happens now.
			this.sandFadeOutRoutine = null;
			this.RemoveMaterialFromAllCharacterMeshes(this.materialSand, false);
		}
	}

	private IEnumerator FadeOutAndRemoveSandCR(float fadeTime)
	{
		yield return this.FadeSandCoveredCR(true, fadeTime);
		this.RemoveMaterialFromAllCharacterMeshes(this.materialSand, false);
		this.sandFadeOutRoutine = null;
	}

	public void FadeSandCovered(bool fadeOut, float fadeTime)
	{
		// On an inactive object no fade runs and the opacity keeps its last value.
		if (base.gameObject.activeInHierarchy)
		{
			base.StartCoroutine(this.FadeSandCoveredCR(fadeOut, fadeTime));
		}
	}

	private IEnumerator FadeSandCoveredCR(bool fadeOut, float fadeTime)
	{
		float time = 0f;
		// With fadeTime 0 the loop writes 1 (or 0 when fading out) once and exits. With fadeTime
		// 0.5 at 60 fps it runs about 30 frames, and the clamp below makes the last pass write
		// exactly 1 or 0.
		while (time <= fadeTime)
		{
			float percent = (fadeTime > 0f) ? (time / fadeTime) : 1f;
			if (fadeOut)
			{
				percent = 1f - percent;
			}
			float alphaValue = Mathf.Lerp(0f, 1f, percent);
			// Writes into the base class's shared property block rather than onto a renderer
			// directly.
			this._materialProperties.SetFloat("_Opacity", alphaValue);
			if (fadeTime <= 0f || time >= fadeTime)
			{
				break;
			}
			yield return null;
			time += Time.deltaTime;
			if (time > fadeTime)
			{
				time = fadeTime;
			}
		}
		yield break;
	}

	[Header("Smear")]
	public List<MaterialMeshPair> materialsSmearPerMeshes;

	public SmearEffect smearEffectController;

	[Header("Sand")]
	public Material materialSand;

	private List<MaterialMeshPair> tempMaterialsPerMesh;

	private bool initializedSmearMaterials;

	private Coroutine sandFadeOutRoutine;
}
