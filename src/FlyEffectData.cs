using System;
using UnityEngine;

/// <summary>
/// One live or pooled fly effect of FlyEffectManager: its object, the tweens on it, how it moves
/// (effectCase) and its timing. Times are seconds; startTime is on the clock Update picks for the
/// effectSprite kind, and the other times count from it.
/// </summary>
public class FlyEffectData
{
    public EffectCase effectCase;

    public EffectSprite effectSprite;

    /// <summary>
    /// The moving object: the sprite's container, the copy of an attached object, or the particle.
    /// </summary>
    public Transform trans;

    public UISprite sprite;

    public UISprite shadow;

    public ParticleSystem particle;

    /// <summary>
    /// The pool name of particle.
    /// </summary>
    public string partileName;

    public TweenPosition posTweener;

    /// <summary>
    /// The position tween of the sprite inside trans, for the extra curve of a curve fly.
    /// </summary>
    public TweenPosition curvePosTweener;

    public TweenScale scaleTweener;

    public TweenAlpha alphaTweener;

    public TweenRotation rotationTweener;

    public TweenScale shadowScaleTweener;

    /// <summary>
    /// The trail object made under the sprite, destroyed with the effect.
    /// </summary>
    public Transform trailing;

    /// <summary>
    /// The original object a TweenerAttach effect copies; it is hidden while the copy plays.
    /// </summary>
    public Transform tweenAttachTrans;

    public GameObject tweenParticle;

    public float tweenParticleTime;

    /// <summary>
    /// The pull of an Attractor or AttractorReverse effect, and its current speed.
    /// </summary>
    public FlyAttractor attractor;

    public Vector2 curSpeed;

    /// <summary>
    /// The ends and duration of a Straight effect.
    /// </summary>
    public Vector3 start;

    public Vector3 end;

    public float duration;

    public float startTime;

    public float lifeTime;

    /// <summary>
    /// Extra time after lifeTime (or after arrival) before removal, for trails and particles to fade.
    /// </summary>
    public float effectWaitTime;

    public float displayDelyTime;

    public float callbackTime;

    public float finishedTweenerLifeTime;

    public string audioName;

    public float audioTime;

    /// <summary>
    /// Called once, at callbackTime or when the effect is removed.
    /// </summary>
    public Action action;
}
