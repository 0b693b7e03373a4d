/// <summary>
/// Holds a set of Unity quality values for lights, shadows, soft particles and anti-aliasing.
/// Alongside it are two EventArgs subclasses, each carrying one read-only int or string that is set
/// only in its constructor.
/// </summary>
public class XBoxGraphicsSettingsCacheHACK {
    public int pixelLightCount = 3;
    public UnityEngine.ShadowQuality shadows = UnityEngine.ShadowQuality.All;
    public UnityEngine.ShadowResolution shadowResolution;
    public UnityEngine.ShadowProjection shadowProjection;
    public int shadowCascades = 2;
    public bool softParticles = true;
    public int antiAliasing;
}

public class IntEventArg : System.EventArgs {
    public int IntArg {
        get;
        private set;
    }

    public IntEventArg(int value) {
        IntArg = value;
    }
}
public class StringEventArg : System.EventArgs {
    public string StrArg {
        get;
        private set;
    }

    public StringEventArg(string value) {
        StrArg = value;
    }
}
