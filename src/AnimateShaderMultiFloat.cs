/*
 * Feeds up to five float shader properties and one color property into this object's renderer via
 * a MaterialPropertyBlock. Float slots are not switched on by hand: UpdateShader enables each slot
 * whose name the shared material has. Update then pushes every frame while any float name is set,
 * and the color channel alone pushes only on change. Awake keeps the serialized values so that
 * OnEnable can restore them when resetToDefaultParametersOnEnable is set. debugBREAK logs the
 * enable and disable times and pauses the editor on disable.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(Renderer))]
public class AnimateShaderMultiFloat : MonoBehaviour
{
    private void Awake()
    {
        // Awake runs before the first OnEnable, so the values kept below are the serialized ones,
        // taken before any reset could apply.
        this._renderer = base.GetComponent<Renderer>();
        if (this._renderer.sharedMaterial == null)
        {
            Debug.LogError("No material on renderer!");
            return;
        }
        this.defaultColor = this.colorValue; // store previous color value for resetting it on enable
        this.defaultFloat1 = this.floatValue; // store previous float value for resetting it on enable
        this.defaultFloat2 = this.floatValue2; // store previous float value for resetting it on enable
        this.defaultFloat3 = this.floatValue3; // store previous float value for resetting it on enable
        this.defaultFloat4 = this.floatValue4; // store previous float value for resetting it on enable
        this.defaultFloat5 = this.floatValue5; // store previous float value for resetting it on enable
        this._lastColorValue = this.colorValue;
    }

    // reset previous values for color + float, in case you setup a bunch of things in inspector for the animation clip and it does not reset back to settings before animation
    private void OnEnable()
    {
        if (this.resetToDefaultParametersOnEnable)
        {
            this.colorValue = this.defaultColor;
            this.floatValue = this.defaultFloat1;
            this.floatValue2 = this.defaultFloat2;
            this.floatValue3 = this.defaultFloat3;
            this.floatValue4 = this.defaultFloat4;
            this.floatValue5 = this.defaultFloat5;
        }
        if (this.debugBREAK)
        {
            // Together with the end-time log in OnDisable, this shows how long the object stayed
            // enabled.
            Debug.Log("start time: " + Time.time);
        }
    }

    private void OnDisable()
    {
        if (this.debugBREAK)
        {
            Debug.Log("end time: " + Time.time);
            // Debug.Break pauses the editor player after the current frame.
            Debug.Break();
        }
    }

    public bool resetToDefaultParametersOnEnable;

    private void Update()
    {
        // The five name checks do not ask whether the material has the property, so a name the
        // material lacks still causes a push, and its slot simply stays disabled.
        if ((this.animateColor && this.colorValue != this._lastColorValue) || (!string.IsNullOrEmpty(this.floatPropertyName)) || (!string.IsNullOrEmpty(this.floatPropertyName2)) || (!string.IsNullOrEmpty(this.floatPropertyName3)) || (!string.IsNullOrEmpty(this.floatPropertyName4)) || (!string.IsNullOrEmpty(this.floatPropertyName5)))
        {
            this._lastColorValue = this.colorValue;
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
            // An enabled color whose name the material lacks stops the update before any float is
            // written.
            if ((this.animateColor && this._renderer.sharedMaterial && !this._renderer.sharedMaterial.HasProperty(this.colorPropertyName)))
            {
                Debug.LogWarning("Property " + this.colorPropertyName + " not found!"); 
                return;
            }

            // The slot flags are only ever set in this class, never cleared, so a slot stays on
            // for the rest of this instance's life even if its name later changes.
            if (this.animateFloat == false && this._renderer.sharedMaterial && this._renderer.sharedMaterial.HasProperty(this.floatPropertyName)) {
                this.animateFloat = true;
            }

            if (this.animateFloat2 == false && this._renderer.sharedMaterial && this._renderer.sharedMaterial.HasProperty(this.floatPropertyName2))
            {
                this.animateFloat2 = true;
            }

            if (this.animateFloat3 == false && this._renderer.sharedMaterial && this._renderer.sharedMaterial.HasProperty(this.floatPropertyName3))
            {
                this.animateFloat3 = true;
            }

            if (this.animateFloat4 == false && this._renderer.sharedMaterial && this._renderer.sharedMaterial.HasProperty(this.floatPropertyName4))
            {
                this.animateFloat4 = true;
            }

            if (this.animateFloat5 == false && this._renderer.sharedMaterial && this._renderer.sharedMaterial.HasProperty(this.floatPropertyName5))
            {
                this.animateFloat5 = true;
            }

            // In edit mode a fully zero color counts as unset and is replaced by the material's
            // color.
            if (this.animateColor && !Application.isPlaying && this.colorValue.r == 0f && this.colorValue.g == 0f && this.colorValue.b == 0f && this.colorValue.a == 0f)
            {
                this.colorValue = this._renderer.sharedMaterial.GetColor(this.colorPropertyName);
            }
            if ((this.animateFloat || this.animateFloat2 || this.animateFloat3 || this.animateFloat4 || this.animateFloat5))
            {
                // One shared flag gates seeding for all five slots, so only the slots enabled at
                // the first seeding get the material's values, and a slot enabled later keeps its
                // inspector value.
                if(!Application.isPlaying && !this.floatValueInitialized)
                {
                    if (this.animateFloat) { this.floatValue = this._renderer.sharedMaterial.GetFloat(this.floatPropertyName); }
                    if (this.animateFloat2) { this.floatValue2 = this._renderer.sharedMaterial.GetFloat(this.floatPropertyName2); }
                    if (this.animateFloat3) { this.floatValue3 = this._renderer.sharedMaterial.GetFloat(this.floatPropertyName3); }
                    if (this.animateFloat4) { this.floatValue4 = this._renderer.sharedMaterial.GetFloat(this.floatPropertyName4); }
                    if (this.animateFloat5) { this.floatValue5 = this._renderer.sharedMaterial.GetFloat(this.floatPropertyName5); }
                    this.floatValueInitialized = true;
                }
            }
            

            // The block is created on first use and then reused for every push.
            if (this._mpb == null)
            {
                this._mpb = new MaterialPropertyBlock();
            }
            // Fetching the block first keeps overrides that other code set on this renderer, and
            // if no slot is enabled the block is written back unchanged.
            this._renderer.GetPropertyBlock(this._mpb);
            if (this.animateFloat)
            {
                this._mpb.SetFloat(this.floatPropertyName, this.floatValue);
            }
            if (this.animateFloat2)
            {
                this._mpb.SetFloat(this.floatPropertyName2, this.floatValue2);
            }
            if (this.animateFloat3)
            {
                this._mpb.SetFloat(this.floatPropertyName3, this.floatValue3);
            }
            if (this.animateFloat4)
            {
                this._mpb.SetFloat(this.floatPropertyName4, this.floatValue4);
            }
            if (this.animateFloat5)
            {
                this._mpb.SetFloat(this.floatPropertyName5, this.floatValue5);
            }
            if (this.animateColor)
            {
                this._mpb.SetColor(this.colorPropertyName, this.colorValue);
            }
            this._renderer.SetPropertyBlock(this._mpb);
        }
    }

    public bool animateColor;

    public string colorPropertyName;

    public Color colorValue;

    public bool debugBREAK;

    public string floatPropertyName;

    public float floatValue;

    private bool floatValueInitialized;

    public string floatPropertyName2;

    public float floatValue2;

    public string floatPropertyName3;

    public float floatValue3;

    public string floatPropertyName4;

    public float floatValue4;

    public string floatPropertyName5;

    public float floatValue5;

    /// <summary>
    /// These flags are derived from the material in UpdateShader rather than set in the inspector,
    /// and Unity does not serialize them because they are private.
    /// </summary>
    private bool animateFloat;

    private bool animateFloat2;

    private bool animateFloat3;

    private bool animateFloat4;

    private bool animateFloat5;

    /// <summary>
    /// Kept by Awake and restored by OnEnable.
    /// </summary>
    private Color defaultColor;

    private float defaultFloat1;

    private float defaultFloat2;

    private float defaultFloat3;

    private float defaultFloat4;

    private float defaultFloat5;

    private Renderer _renderer;

    /// <summary>
    /// The color last pushed from Update; the float slots have no such copy.
    /// </summary>
    private Color _lastColorValue;

    private MaterialPropertyBlock _mpb;
}
