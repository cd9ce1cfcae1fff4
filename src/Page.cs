/*
 * Holds one page's metadata, resources, scene objects and localization, plus a view count stored
 * in PlayerPrefs under the page code.
 */
using UnityEngine;
using System.Collections.Generic;

public class Page
{
    public PagePack ownerPack;
    public string code;
    public string name;
    public int orderWithinPack;
    public string description;

    public Resource thumbnail;
    public Resource preview;
    public Resource printablePage;

    public GameObject pageGO;
    public Vuforia.TrackableBehaviour trackableBehaviour;

    public float targetWidth;
    public float targetHeight;

    public GameObject sceneGO;
    public GameObject contentGO;

    public Dictionary<string, string> names = new Dictionary<string, string>();
    public Dictionary<string, string> descriptions = new Dictionary<string, string>();

    public ColARPageLocalizationManager localizationManager;

    PageInfo pi;

    public Page()
    {
    }

    public PageInfo pageInfo {
        get {
            return pi;
        }
        set {
            pi = value;

        }
    }

    ~Page()
    {

    }

    /// <summary>
    /// -1 marks the count as not yet read, so the first get loads it from PlayerPrefs only once.
    /// </summary>
    int timesViewed = -1;

    public int TimesViewed
    {
        get
        {


            if (timesViewed == -1)
            {
               // The key is "PageViewed_" plus the code; for example, code "p1" reads
               // "PageViewed_p1". A missing key yields 0.
               timesViewed = PlayerPrefs.GetInt("PageViewed_" + code, 0);
                
            }
            
            return timesViewed;
        }
        set
        {
            // Updates the cached count and saves PlayerPrefs immediately so the count persists.
            timesViewed = value;
            PlayerPrefs.SetInt("PageViewed_" + code, timesViewed);
            PlayerPrefs.Save();
        }
    }

   

}
