using UnityEngine;

/// <summary>
/// The pull on an attractor fly effect: it starts at startSpeed and falls under gravity until
/// startTime + startAttractWaitTime (real time), then accelerates by attractorAcc toward attractor.
/// </summary>
public class FlyAttractor
{
    /// <summary>
    /// The target, in the local space of the flying object.
    /// </summary>
    public Vector2 attractor;

    public float attractorAcc;

    public float gravity;

    public Vector2 startSpeed;

    /// <summary>
    /// Time.realtimeSinceStartup when the effect starts.
    /// </summary>
    public float startTime;

    public float startAttractWaitTime;
}
