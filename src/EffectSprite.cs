/// <summary>
/// What a fly effect shows and on which camera: the game-element sprite templates (GameElemSprite is
/// the pooled one), a single sprite on the game camera, a single or board sprite on the UI camera, or a
/// particle.
/// </summary>
public enum EffectSprite
{
    GameElemSprite,
    GameElemSprite1,
    UISIngleSprite,
    UISingleSpriteOnUI,
    UIBoardSpriteOnUI,
    Particle,
}
