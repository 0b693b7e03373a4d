using UnityEngine;

/// <summary>
/// Graphic Settings Scene
/// </summary>
public class GraphicSettingsMenuView : BaseMenuView
{

    public UIOptionsButton[] _objectgroup;

    public UIOptionsButton   bloomMono;
    public UIOptionsButton   bloomOptimized;
    public UIOptionsButton   sunshaft ;
    /// <summary>
    /// Upper bound on lights treated per pixel.
    /// </summary>
    public UISelectableSlider pixelLightCount ;     // Force the engine to treat at most a certain number of lights per pixel;
    public UIOptionsButton   antialising;
    public UIOptionsButton   aniostropicFilt ;
    
    public UIOptionsButton   softParticles;
    public UIOptionsButton   rtreflectionPorbes;
    public UIOptionsButton   billboardFaceCamera;


    public UIOptionsButton   shadows;
    public UIOptionsButton   shadowRes ;
    public UIOptionsButton   shadowProjection; 
    /// <summary>
    /// Maximum distance from the camera at which shadows render.
    /// </summary>
    public UISelectableSlider shadowDist;   // Max shadow rendering distance from the camers
    public UISelectableSlider shadowNearPlane ;  // How close a shadows have to be to the caemra
    public UIOptionsButton   shadowCascade;  


    public UIOptionsButton   blendWight;
    public UIOptionsButton   vsync;
    public UIOptionsButton   fog;
    public UIOptionsButton   maxLOD;
    /// <summary>
    /// Level-of-detail bias: 1 is normal, 0.5 lowers detail.
    /// </summary>
    public UISelectableSlider  lodBias;   // bias of level of detail. 1 = as normal. 0.5 = lower standards 
    public UISelectableSlider particleRayCB;
    public UISelectableSlider asTimeSlice;
    public UISelectableSlider AsBufferSize;

    public UIOptionsButton fogPP;
    public UIOptionsButton antialisingPP;
    public UIOptionsButton AATypePP;
    public UIOptionsButton ambientOcclusionPP;
    public UIOptionsButton screenSpaceReflectionPP;
    public UIOptionsButton dethPP;
    public UIOptionsButton motionBlurPP;
    public UIOptionsButton bloomPP;
    public UIOptionsButton colorGradingPP;
    public UIOptionsButton chromaticAberrationPP;
    public UIOptionsButton grainPP;
    public UIOptionsButton vignettePP;
    public UIOptionsButton ditheringPP;

    #region Character Selection Specific Implementation
    /// <summary>
    /// Report back the active status to show if Option Menu is the current scene
    /// </summary>
    public override bool IsVisible()
    {
		return this.gameObject.activeSelf;
    }
    #endregion
}
