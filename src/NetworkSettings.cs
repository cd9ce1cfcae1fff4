/*
 * Provides one shared NetworkSettings component and reports Unity's internet reachability, either
 * as a return value or as a log line.
 */
using UnityEngine;

public class NetworkSettings : MonoBehaviour
{
    private static NetworkSettings instance = null;
    /// <summary>
    /// On first use, finds an existing NetworkSettings in the scene or else creates a GameObject to
    /// hold one, then caches it in instance.
    /// </summary>
    public static NetworkSettings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<NetworkSettings>();
                if (instance == null)
                {
                    instance = new GameObject("NetworkSettings").AddComponent<NetworkSettings>();
                }
            }
            return instance;
        }
    }

    public void LogProxySettings()
    {

    }

    public NetworkReachability GetNetworkReachability()
    {
        return Application.internetReachability;
    }

    public void LogNetworkConnection()
    {
        // Each known reachability state logs one line; any other value logs nothing.
        NetworkReachability reachabilty = Application.internetReachability;
        switch (reachabilty)
        {
            case NetworkReachability.NotReachable:
                Logger.Log(this, "No Network Connection");
                break;
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                Logger.Log(this, "Cellular Network Connection");
                break;
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                Logger.Log(this, "WIFI Network Connection");
                break;
            default:
                break;
        }
    }

}
