/*
 * At Awake, removes Vuforia's non-public AttachVuforiaToMainCamera handler from
 * SceneManager.sceneLoaded, using reflection.
 */
using System;
using System.Reflection;
using Vuforia;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VuforiaCameraIssueFix : MonoBehaviour {

	void Awake()
    {
        // fix from
        // https://answers.unity.com/questions/1447327/vuforia-76122470-has-camera-rendering-issues-vufo.html
        try
        {
            var addSceneLoadedMethodInfo = typeof(SceneManager).GetEvent("sceneLoaded");
            var paramType = addSceneLoadedMethodInfo.EventHandlerType;
            var vuforiaRuntimeStaticMethodFlags = BindingFlags.Static | BindingFlags.NonPublic;

            MethodInfo mi = typeof(VuforiaRuntime).GetMethod("AttachVuforiaToMainCamera", vuforiaRuntimeStaticMethodFlags);
            // Delegate removal matches by method and target, so a freshly built delegate for the
            // same static method removes a matching subscription; if there is none, nothing
            // changes.
            Delegate del = Delegate.CreateDelegate(paramType, mi);

            SceneManager.sceneLoaded -= del as UnityEngine.Events.UnityAction<Scene, LoadSceneMode>;
        }
        catch (Exception exception)
        {
            // Reflection failures, such as a missing method making CreateDelegate throw, are
            // logged rather than rethrown.
            Debug.LogWarning("Cant remove the AttachVuforiaToMainCamera action: " + exception);
        }
	}
}
