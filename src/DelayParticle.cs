using UnityEngine;

/// <summary>
/// A particle started by FlyEffectManager.AddPartile: waiting to start at startTime (game time), or
/// playing once startTime is 0, until it is returned to the free list of its name.
/// </summary>
public class DelayParticle
{
    public string name;

    public ParticleSystem par;

    public float startTime;

    /// <summary>
    /// The sound played when a delayed particle starts.
    /// </summary>
    public string audio;
}
