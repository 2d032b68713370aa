/// <summary>
/// How FlyEffectManager moves an effect each frame: pulled by a FlyAttractor upward or downward, in a
/// straight line, by tweens configured from a curve, or by tweens on a copy of an attached object.
/// </summary>
public enum EffectCase
{
    Attractor,
    AttractorReverse,
    Straight,
    TweenerFly,
    TweenerAttach,
}
