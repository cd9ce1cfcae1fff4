using UnityEngine;

/// <summary>
/// Holds the in-app purchase stores of the main scene (one child object per store, at most one
/// active) and hands out the active one. This build sells through Amazon's store, so the Amazon
/// store is added when the scene has none.
/// </summary>
public class IAPManager : MonoBehaviour
{
	private static IAPManager instance;
	private ColARInAppPurchase inAppPurchase;

	public static IAPManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<IAPManager>();
			}
			return instance;
		}
	}

	public ColARInAppPurchase InAppPurchase
	{
		get
		{
			if (inAppPurchase == null)
			{
				inAppPurchase = GetComponentInChildren<ColARInAppPurchase>();
				if (inAppPurchase == null)
				{
					inAppPurchase = gameObject.AddComponent<ColARInAppPurchaseAmazon>();
				}
				Logger.Log(this, "In-app purchase store: " + inAppPurchase.GetStoreName());
			}
			return inAppPurchase;
		}
	}

	/// <summary>
	/// True when the pack is given without a purchase: the test setting that unlocks every pack, or
	/// the pack listed as unlocked in the settings.
	/// </summary>
	public bool BypassPurchaseForPack(PagePack pack)
	{
		return AppSettings.Instance.allPagePacksUnlockedForTesting || AppSettings.Instance.individualPagePacksUnlocked.Contains(pack.code);
	}
}
