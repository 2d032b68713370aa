using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A reveal on a UI object (the login window's start board): shows the object and plays the tweens on
/// it and its active children from the beginning.
/// </summary>
public class ShowSimpleUIEffect : MonoBehaviour
{
    /// <summary>
    /// Plays the reveal; onFinished, if given, is called when the longest tween has ended.
    /// </summary>
    public void ShowEffect(Action onFinished)
    {
        gameObject.SetActive(true);
        float length = 0f;
        foreach (UITweener tween in GetComponentsInChildren<UITweener>())
        {
            tween.ResetToBeginning();
            tween.PlayForward();
            length = Mathf.Max(length, tween.delay + tween.duration);
        }
        if (onFinished != null)
        {
            StartCoroutine(CallAfter(length, onFinished));
        }
    }

    private IEnumerator CallAfter(float seconds, Action callback)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }
}
