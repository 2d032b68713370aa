using UnityEngine;

/// <summary>
/// A named curve fly, set up in the editor on the CurvesManager prefab; FlyEffectManager indexes these
/// by curveName (lower case) and AddFlyEffect reads them. A duration of 0 on a moving channel means
/// "as long as flyDuration". The defaults fly the sprite straight over one second with nothing else.
/// </summary>
public class FlyEffectAnimationParameter : MonoBehaviour
{
    public string curveName = "default";

    public float flyDuration = 1f;

    public float flyDely;

    /// <summary>
    /// The sprite's size in flight; zero keeps its pixel size.
    /// </summary>
    public Vector2 flySize = Vector2.zero;

    public float callbackTime;

    public string audioName = string.Empty;

    public float audioTime;

    /// <summary>
    /// The sprite of the shadow under the flying sprite; empty for none.
    /// </summary>
    public string shadowImg = string.Empty;

    /// <summary>
    /// A trail made under the sprite, and how long it is left to fade after arrival (0 = 1 s).
    /// </summary>
    public GameObject trailing;

    public float trailingDuration;

    /// <summary>
    /// Shown under the sprite on arrival, kept for arrivedDuration.
    /// </summary>
    public GameObject arrivedEffect;

    public float arrivedDuration = 1f;

    // The flight: either the sprite moved by tweens (useMoving), or a prefab with its own tweens
    // (useMovingObj).
    public bool useMoving = true;

    public AnimationCurve movingPos = Linear();

    public bool withCurveFly;

    public CurveFlyCase curveFlyCase = CurveFlyCase.Clock;

    /// <summary>
    /// The extra curve; in Clock mode it runs from zero to curvePosTo and back.
    /// </summary>
    public AnimationCurve curvePos = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

    public Vector3 curvePosTo = new Vector3(0f, 100f, 0f);

    public bool useMovingObj;

    public GameObject movingObj;

    public bool useMovingScale;

    public AnimationCurve movingScale = Linear();

    public float movingScaleDuration;

    public Vector3 movingScaleFrom = Vector3.one;

    public Vector3 movingScaleTo = Vector3.one;

    public UITweener.Style movingScaleType = UITweener.Style.Once;

    public bool useMovingRatation;

    public AnimationCurve movingRatation = Linear();

    public float movingRotationDuration;

    public Vector3 movingRotationFrom = Vector3.zero;

    public Vector3 movingRotationTo = Vector3.zero;

    public UITweener.Style movingRotationType = UITweener.Style.Once;

    public bool useMovingAlpha;

    public AnimationCurve movingAlpha = Linear();

    public float movingAlphaDuration;

    public float movingAlphaFrom = 1f;

    public float movingAlphaTo = 1f;

    public UITweener.Style movingAlphaType = UITweener.Style.Once;

    // The tweens played on arrival.
    public bool useFinishedScale;

    public AnimationCurve finishedScale = Linear();

    public float finishedScaleDuration = 0.5f;

    public float finishedScaleDely;

    public Vector3 finishedScaleFrom = Vector3.one;

    public Vector3 finishedScaleTo = Vector3.one;

    public bool useFinishedRotation;

    public AnimationCurve finishedRotation = Linear();

    public float finishedRotationDuration = 0.5f;

    public float finishedRotationDely;

    public Vector3 finishedRotationFrom = Vector3.zero;

    public Vector3 finishedRotationTo = Vector3.zero;

    public bool useFinishedAlpha;

    public AnimationCurve finishedAlpha = Linear();

    public float finishedAlphaDuration = 0.5f;

    public float finishedAlphaDely;

    public float finishedAlphaFrom = 1f;

    public float finishedAlphaTo;

    private static AnimationCurve Linear()
    {
        return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    }
}
