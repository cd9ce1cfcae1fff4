/*
 * Holds per-page settings edited in the inspector: codes, masking, audio, tracking, UI prefab and
 * localization CSV.
 */
using UnityEngine;

public class PageInfo : MonoBehaviour
{
  public string pagePackCode;
  public string pageCode;
  public bool pageNeedsMask;
  public AudioClip musicTrack;
  public bool playPopupSound = true;
  public AudioClip popupSound;
  public bool UsesExtendedTracking = false;
  public GameObject uiPrefabGO;
  public bool uiFixedInPlace;

  public TextAsset LocalizationCSV;
}
