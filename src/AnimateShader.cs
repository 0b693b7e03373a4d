/*
 * Drives one color and one float shader property on this object's renderer through a
 * MaterialPropertyBlock, so the shared material asset itself is left unchanged. Awake caches the
 * renderer, and Update, OnValidate and the animation callback all lead into UpdateShader, which
 * writes the current field values into the block. Update pushes only when an enabled channel's
 * value differs from the copy kept at the last push, while inspector edits and applied animation
 * push every time. In edit mode the fields are first filled from the material's own values.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(Renderer))]
public class AnimateShader : MonoBehaviour
{
    private void Awake()
    {
        // With ExecuteInEditMode this also runs in the editor, and UpdateShader does nothing until
        // this cache is set.
        this._renderer = base.GetComponent<Renderer>();
        if (this._renderer.sharedMaterial == null)
        {
            Debug.LogError("No material on renderer!");
            return;
        }
        this._lastColorValue = this.colorValue;
        this._lastFloatValue = this.floatValue;
    }

    public void SetRenderQueue(int newRenderQueue)
    {
        // Renderer.material gives this renderer its own material instance, so the new queue does
        // not reach other renderers that share the material.
        this._renderer.material.renderQueue = newRenderQueue;
    }

    private void Update()
    {
        if ((this.animateColor && this.colorValue != this._lastColorValue) || (this.animateFloat && this.floatValue != this._lastFloatValue))
        {
            // Both stored values are refreshed together, so a change in either enabled channel
            // sends both channels again.
            this._lastColorValue = this.colorValue;
            this._lastFloatValue = this.floatValue;
            this.UpdateShader();
        }
    }

    private void OnValidate()
    {
        this.UpdateShader();
    }

    private void OnDidApplyAnimationProperties()
    {
        this.UpdateShader();
    }

    private void UpdateShader()
    {
        if (this._renderer != null)
        {
            // Nothing is written unless at least one channel is enabled and has a non-empty name.
            if ((!string.IsNullOrEmpty(this.colorPropertyName) && this.animateColor) || (!string.IsNullOrEmpty(this.floatPropertyName) && this.animateFloat))
            {
                // A missing property on either enabled channel stops the whole update, so the
                // other channel is not written either.
                if (this.animateColor && this._renderer.sharedMaterial && !this._renderer.sharedMaterial.HasProperty(this.colorPropertyName))
                {
                    Debug.LogWarning("Property " + this.colorPropertyName + " not found!");
                    return;
                }
                if (this.animateFloat && this._renderer.sharedMaterial && !this._renderer.sharedMaterial.HasProperty(this.floatPropertyName))
                {
                    Debug.LogWarning("Property " + this.floatPropertyName + " not found!");
                    return;
                }
                // A fully zero color is treated as unset and replaced by the material's color,
                // while floatValueInitialized limits float seeding to one time per instance.
                if (this.animateColor && !Application.isPlaying && this.colorValue.r == 0f && this.colorValue.g == 0f && this.colorValue.b == 0f && this.colorValue.a == 0f)
                {
                    this.colorValue = this._renderer.sharedMaterial.GetColor(this.colorPropertyName);
                }
                if (this.animateFloat && !Application.isPlaying && !this.floatValueInitialized)
                {
                    this.floatValue = this._renderer.sharedMaterial.GetFloat(this.floatPropertyName);
                    this.floatValueInitialized = true;
                }
                if (this._mpb == null)
                {
                    this._mpb = new MaterialPropertyBlock();
                }
                // Reading the block first keeps any other overrides already set on this renderer.
                this._renderer.GetPropertyBlock(this._mpb);
                if (this.animateFloat)
                {
                    this._mpb.SetFloat(this.floatPropertyName, this.floatValue);
                }
                if (this.animateColor)
                {
                    this._mpb.SetColor(this.colorPropertyName, this.colorValue);
                }
                this._renderer.SetPropertyBlock(this._mpb);
            }
        }
    }

    public bool animateColor;

    public string colorPropertyName;

    public Color colorValue;

    public bool animateFloat;

    public string floatPropertyName;

    public float floatValue;

    private bool floatValueInitialized;

    private Renderer _renderer;

    private Color _lastColorValue;

    private float _lastFloatValue;

    private MaterialPropertyBlock _mpb;
}
