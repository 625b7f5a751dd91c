/*
 * Runs a fade as a coroutine. The callback gets elapsed/seconds on each frame and then exactly 1;
 * with seconds zero or less it only gets 1.
 */
using System.Collections;
using UnityEngine;

public static class Util
{
    public static IEnumerator DoFade(float seconds, System.Action<float> callback)
    {
        for (float elapsed = 0; elapsed < seconds; elapsed += Time.deltaTime)
        {
            callback(elapsed / seconds);
            yield return null;
        }
        callback(1);
    }
}
