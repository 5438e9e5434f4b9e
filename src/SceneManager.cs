/*
 * Passes an object to the next scene through a static field that the loaded scene reads with
 * Arguments<T>. The async load turns off scene activation and returns an observable that emits the
 * AsyncOperation once the coroutine waiting on it ends.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

public static class SceneManager
{
    public static System.Object arguments = null;

    public static void LoadLevel(string level, System.Object args = null)
    {
        arguments = args;
        Application.LoadLevel(level);
    }

    public static IObservable<AsyncOperation> LoadLevelAsync(string level, System.Object args = null)
    {
        arguments = args;
        var status = Application.LoadLevelAsync(level);
        status.allowSceneActivation = false;
        return loadScene(status).ToObservable(true).Take(1).Select(_ => status);
    }

    private static IEnumerator loadScene(AsyncOperation status)
    {
        yield return status;
        Debug.Log("Loading complete");
    }

    public static T Arguments<T>(Func<T> defaultArguments)
    {
        try
        {
            // A stored value of the wrong type throws InvalidCastException and falls back to the
            // default; the field is never cleared, so later calls read the same value.
            return (arguments != null ? (T)arguments : defaultArguments());
        }
        catch (Exception)
        {
            return defaultArguments();
        }
    }
}
