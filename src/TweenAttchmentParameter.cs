using UnityEngine;

/// <summary>
/// A named attach animation, set up in the editor on the CurvesManager prefab; FlyEffectManager indexes
/// these by attachName (lower case) and AddTweenerAnim plays the chosen tweens on a copy of, or a
/// sprite over, the attached object. Position is an offset from the object, scale a multiple of its
/// scale, rotation an offset to its angles. A totalTime above 0 sets the effect's length; else it is
/// the longest delay plus the longest duration.
/// </summary>
public class TweenAttchmentParameter : MonoBehaviour
{
    public string attachName = string.Empty;

    /// <summary>
    /// Hides the attached object while the animation plays.
    /// </summary>
    public bool hideSelfOnPlay;

    public float callbackTime;

    public float totalTime;

    /// <summary>
    /// A particle made on the copy at particlePos, shown from particleTime.
    /// </summary>
    public GameObject particle;

    public Vector3 particlePos = Vector3.zero;

    public float particleTime;

    public bool usePos;

    public AnimationCurve posCure = Linear();

    public float posDuration = 0.5f;

    public float posDely;

    public Vector3 posMoveOffset = Vector3.zero;

    /// <summary>
    /// Moves from the offset back to the object instead of from the object to the offset.
    /// </summary>
    public bool posReverse;

    public UITweener.Style posType = UITweener.Style.Once;

    public bool useScale;

    public AnimationCurve scaleCure = Linear();

    public float scaleDuration = 0.5f;

    public float scaleDely;

    public Vector3 scaleFrom = Vector3.one;

    public Vector3 scaleTo = Vector3.one;

    public UITweener.Style scaleType = UITweener.Style.Once;

    public bool useRotation;

    public AnimationCurve rotationCure = Linear();

    public float rotationDuration = 0.5f;

    public float rotationDely;

    public Vector3 rotationFrom = Vector3.zero;

    public Vector3 rotationTo = Vector3.zero;

    public UITweener.Style rotationType = UITweener.Style.Once;

    public bool useAlpha;

    public AnimationCurve alphaCure = Linear();

    public float alphaDuration = 0.5f;

    public float alphaDely;

    public float alphaFrom = 1f;

    public float alphaTo = 1f;

    public UITweener.Style alphaType = UITweener.Style.Once;

    private static AnimationCurve Linear()
    {
        return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    }
}
