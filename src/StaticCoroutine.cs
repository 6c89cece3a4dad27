using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Hosts routines that are not tied to any one object's lifetime. DoCoroutine and YieldDoCoroutine
/// need an instance already woken in the scene, or they throw on a null instance.
/// </summary>
public class StaticCoroutine : MonoBehaviour
{
    public static bool Initialized;

    /// <summary>
    ///     Static instance of the Mono behaviour used to perform tasks
    /// </summary>
    public static StaticCoroutine instance = null;

    private void Awake()
    {
        // The last instance to wake wins, so a second copy silently replaces the first as host.
        instance = this;
    }

    private IEnumerator Perform(IEnumerator coroutine, Action onComplete = null)
    {
        // Replaces a missing callback with a no-op so completion can be called without a null
        // check.
        onComplete = onComplete ?? (() => { });
        yield return StartCoroutine(coroutine);
        onComplete();
    }

    /// <summary>
    ///     Perform an enumerator operation asynchronously to the rest of the game engine.
    /// </summary>
    /// <param name="coroutine">The coroutine.</param>
    /// <param name="onComplete">[Optional] An action that is called on coroutine completion.</param>
    public static void DoCoroutine(IEnumerator coroutine, Action onComplete = null)
    {
        instance.StartCoroutine(instance.Perform(coroutine, onComplete));
    }

    /// <summary>
    /// Lets a caller yield on a routine that runs on the shared host, so the routine outlives the
    /// caller's own object.
    /// </summary>
    public static IEnumerator YieldDoCoroutine(IEnumerator coroutine)
    {
        yield return instance.StartCoroutine(coroutine);
    }
}
