// Stand-in for the camera image effects (Unity's standard Bloom, GlowEffect and MotionBlur, and
// the CC_* colour effects): components that keep their settings; nothing is drawn.
using UnityEngine;

public class Bloom : MonoBehaviour { }

public class GlowEffect : MonoBehaviour { }

public class MotionBlur : MonoBehaviour
{
    public float blurAmount;
}

public class CC_RadialBlur : MonoBehaviour
{
    public float amount;
}

public class CC_BrightnessContrastGamma : MonoBehaviour
{
    public float brightness;
}

public class CC_AnalogTV : MonoBehaviour
{
    public float distortion;
    public float cubicDistortion;
}
