using System;
using UnityEngine;

/// <summary>
/// The score and step panel of a stage in play, as GameHead and the end-of-game windows drive it.
/// </summary>
public interface IGameProgress
{
    UIWindow GetUIWindow();

    Transform GetScoreProgressBg();

    void OnChangeStep(int curStep);

    void PlayAddStepAnim(string spriteName, Action cb);

    void Reset();
}
