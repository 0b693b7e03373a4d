/*
 * Drives a pulsing glow colour on one renderer and swaps skin materials when glowing starts or
 * stops. Setting IsGlowing picks a target glow value and rewrites the equipped colour's base
 * materials. LateUpdate then eases the current value toward that target each frame and writes the
 * resulting colour through a property block. Initialize must run before LateUpdate, because it
 * creates that block and the property id.
 */
using UnityEngine;

public class CharacterMaterialFXCameo : CharacterMaterialFX
{
	private int _glowPropertyId;

	private bool _isGlowing;

	/// <summary>
	/// The glow value runs from -1 (off colour) through 0 (minimum colour) to 1 (maximum colour).
	/// </summary>
	private float _currentGlow;

	private float _desiredGlow;

	private MaterialPropertyBlock _glowProperties;

	public bool IsGlowing
	{
		get
		{
			return this._isGlowing;
		}
		set
		{
			if (value != this._isGlowing)
			{
				this._isGlowing = value;
				if (this._isGlowing)
				{
					// A target of 0 eases the glow up from off to the minimum colour, after which
					// LateUpdate bounces the target between 0 and 1.
					this._desiredGlow = 0f;
				}
				else
				{
					this._desiredGlow = -1f;
				}
				this.UpdateBaseMaterialsWhenGlowing();
			}
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		this._glowPropertyId = Shader.PropertyToID("_GlowColor");
		this._glowProperties = new MaterialPropertyBlock();
		// Black is written into the base class's main property block, not into the glow block.
		this._materialProperties.SetColor(this._glowPropertyId, Color.black);
		this._currentGlow = -1f;
		this._desiredGlow = -1f;
		this._isGlowing = false;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (this.glowRenderer)
		{
			this.glowRenderer.GetPropertyBlock(this._glowProperties);
			// The easing factor is deltaTime times speed, for example 1/60 × 1.5 = 0.025 of the
			// remaining gap per frame.
			this._currentGlow = Mathf.Lerp(this._currentGlow, this._desiredGlow, Time.deltaTime * this.glowChangeSpeed);
			// Snapping within 0.01 lets the value reach its target exactly, which the pulse check
			// below depends on.
			if (Mathf.Abs(this._desiredGlow - this._currentGlow) < 0.01f)
			{
				this._currentGlow = this._desiredGlow;
			}
			Color color;
			// Negative values map -1..0 onto off..minimum, so -0.5 gives the colour halfway
			// between off and minimum.
			if (this._currentGlow < 0f)
			{
				color = Color.Lerp(this.glowColorOff, this.glowColorMin, this._currentGlow + 1f);
			}
			else
			{
				color = Color.Lerp(this.glowColorMin, this.glowColorMax, this._currentGlow);
			}
			this._glowProperties.SetColor(this._glowPropertyId, color);
			// Once a target of 0 or 1 is reached it flips to the other (0 becomes 1, 1 becomes 0),
			// making the glow pulse; a target of -1 is left alone so the glow stays off.
			if (this._currentGlow == this._desiredGlow && this._currentGlow >= 0f)
			{
				this._desiredGlow = 1f - this._desiredGlow;
			}
			this.glowRenderer.SetPropertyBlock(this._glowProperties);
		}
	}

	public override void SetCharacterSkin(InGameColorInfo color, bool useFlippedVersion = false)
	{
		// The flipped flag is ignored here; flipped materials are applied only through
		// UpdateBaseMaterialsWhenGlowing.
		base.SetCharacterSkin(color, false);
	}

	private void UpdateBaseMaterialsWhenGlowing()
	{
		InGameColorInfo equippedColor = this.EquippedColor;
		for (int i = 0; i < equippedColor.materialsPerMeshes.Length; i++)
		{
			// Only meshes with a non-null flipped material at the same index are swapped: flipped
			// while glowing, normal otherwise. Renderers are matched to materials by index.
			if (equippedColor.materialsPerMeshesFliped != null && i < equippedColor.materialsPerMeshesFliped.Length && equippedColor.materialsPerMeshesFliped[i])
			{
				Material material = equippedColor.materialsPerMeshesFliped[i];
				Material material2 = equippedColor.materialsPerMeshes[i];
				Renderer renderer = this.characterRenderersWithCustomSkinColors[i];
				this.SetMaterial(renderer, (!this.IsGlowing) ? material2 : material);
				// Slot 0 of the stored original materials is also updated, so a later reset
				// restores the material matching the glow state.
				if (this._originalMaterials != null && this._originalMaterials.ContainsKey(renderer))
				{
					Material[] array = this._originalMaterials[renderer];
					if (array.Length > 0)
					{
						array[0] = ((!this.IsGlowing) ? material2 : material);
					}
				}
			}
		}
	}

	[Header("Cameo")]
	private const string glowShaderProperty = "_GlowColor";

	public Renderer[] characterMeshesWithExtraFX;

	public CameoCharacter cameoCharacter;

	public Renderer glowRenderer;

	public Color glowColorMin;

	public Color glowColorMax;

	public Color glowColorOff;

	public float glowChangeSpeed = 1.5f;
}
