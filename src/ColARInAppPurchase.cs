using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that wraps the platform-specific implementation of in-app purchase.
/// 
/// Attached to a GameObject in the scene. There should be two of these objects in the
/// GameObject iAP prefab in the primary scene - one for Google Play apps and one for Amazon
/// Appstore apps (AmazonIAP_Store and GooglePlay_Store). At most one of these objects may be
/// active at any given time.
/// 
/// To make modifications specific to Google Play or Amazon store, subclass this class.
/// App-specific modifications for Google Play are necessary, particularly for
/// the licensing check. Amazon should have no modifications for in-app purchase. See
/// "Handling available device features can help you reach more users" to optimize the
/// availability of your app in the Google Play store.
/// http://developer.android.com/google/play/filters.html#HandleFeatures
/// 
/// @see https://developer.android.com/google/play/licensing/index.html
/// @see http://developer.amazon.com/sdk/unity/Amazon-Unity-SDK-in-she-app.html
/// </summary>
public abstract class ColARInAppPurchase : MonoBehaviour 
{
	public delegate void InAppPurchaseProductListUpdated();
	public delegate void InAppPurchaseStatusChangedHandler();
	
	public event InAppPurchaseStatusChangedHandler changeHandler;
	public event InAppPurchaseProductListUpdated listUpdatedHandler;

    /// <summary>
    /// Get a product object in the <code>IAP.products</code> by productID.
    /// </summary>
    /// <returns>Product or <code>null</code></returns>
    public Product GetProduct(string productID)
    {
        if (products.ContainsKey(productID))
        {
            return products[productID];
        }

        return null;
    }

    /// <summary>
    /// Get a product object in the <code>IAP.products</code> by productID, creates one
    /// if product doesn't already exist.
    /// </summary>
    /// <returns>Product</returns>
    public Product GetOrAddProduct(string productID)
    {
        Product product = GetProduct(productID);
        if (product == null)
        {
            product = AddProduct(productID);
        }

        return product;
    }
    
    /// <summary>
    /// Add a product object in the <code>IAP.products</code>.
    /// </summary>
    /// <returns>Product</returns>
    public Product AddProduct(string productID)
    {
        // Returns the existing product for a known ID because Dictionary.Add would throw on a
        // duplicate key.
        Product product = GetProduct(productID);
        if (product != null)
        {
            return product;
        }

        product = new Product(productID);
        products.Add(productID, product);
        Debug.Log("Added IAP product: " + product.productIdentifier);
        return product;
    }

    public string InAppPurchaseMethod
    {
        get
        {
            return iapMethodName;
        }
    }

    public bool CanMakePayments
    {
        get
        {
            return this.canMakePayments;
        }
    }
    
	/// <summary>
	/// Keyed by product ID; AddProduct keeps at most one Product per ID.
	/// </summary>
	public Dictionary<string, Product> products = new Dictionary<string, Product>();               // List of products
    public abstract string GetStoreName();
    public abstract bool CheckCanMakePayments();
    public abstract void InAppPurchaseInitialize();
    public abstract void InAppPurchaseShutdown();
    public abstract void InAppPurchaseRefresh();
    public abstract void PurchaseProduct(string iapCode);
    public abstract void RestorePurchases();

    protected bool canMakePayments = false;
    protected string iapMethodName = "none";

    public class Product
    {
        public string productIdentifier;
        public string title;
        public string description;
        public string price;
        public string currencySymbol;
        public string currencyCode;
        public string formattedPrice;   // iOS only, not applicable to Google Play or Amazon
        public string type;

        public bool valid;
        public bool purchased;

        /// <summary>
        /// Loads the persisted purchased flag so unlocks survive restarts before the store answers;
        /// valid stays false until store data fills the product in.
        /// </summary>
        public Product(string id)
        {
            this.productIdentifier = id;
            this.valid = false;
            this.ReadPurchasedFlag();
        }

        public void ReadPurchasedFlag()
        {
            // The PlayerPrefs key is the product ID itself; a missing key reads as 0, and only
            // exactly 1 counts as purchased.
            int purchasedFlag = PlayerPrefs.GetInt(this.productIdentifier, 0);
            this.purchased = (purchasedFlag == 1);
        }

        public void WritePurchasedFlag()
        {
            PlayerPrefs.SetInt(this.productIdentifier, (this.purchased ? 1 : 0));
        }
    }

    /// <summary>
    /// Logs after initialising because InAppPurchaseInitialize is where subclasses set
    /// iapMethodName.
    /// </summary>
    private void Awake()
    {
        this.InAppPurchaseInitialize();
        Logger.Log(this, "InApp Purchase Method: " + this.iapMethodName);
    }

    /// <summary>
    /// Paired with Awake so store listeners are released when this object goes away.
    /// </summary>
    private void OnDestroy()
    {
        this.InAppPurchaseShutdown();
    }

    /// <summary>
    /// Update the product list, such as after login. Triggers the listeners
    /// for the product list change event. You shouldn't need to call this as normally
    /// it's also called automatically after querying the product list.
    /// </summary>
    public void UpdateProductList()
    {
        this.ProductListUpdated();
    }

    /// <summary>
	/// To be called after successfully querying the product list. Triggers the listeners
	/// for the product list change event.
	/// </summary>
	protected void ProductListUpdated()
    {
        if (this.changeHandler != null) this.changeHandler();
        if (this.listUpdatedHandler != null) this.listUpdatedHandler();
	}
    
    /// <summary>
    /// Call after a purchase is made, or the store said that a restore is now possible
    /// </summary>
    protected void CanMakePaymentsChanged()
    {
        if (this.changeHandler != null) this.changeHandler();
    }

    protected void UnlockStatusChanged()
    {
        if (this.changeHandler != null) this.changeHandler();
    }

    /// <summary>
    /// True if a call to RestorePurchases() has been made and the callback
    /// has not yet been called
    /// </summary>
    public bool RestoringPurchases { get; protected set; }

    /// <summary>
    /// True if the last call to RestorePurchases() succeeded and restored new purchases
    /// </summary>
    public bool RestorePurchasesSuccess { get; protected set; }
    
    /// <summary>
    /// Restore previously purchased products
    /// </summary>
    /// <param name="handler">Called with the result of the restore operation</param>
    public IEnumerator RestorePurchasesWithResult(Action<bool> handler)
    {
        this.RestorePurchases();
        yield return new WaitWhile(() => this.RestoringPurchases);
        if (handler != null) handler(this.RestorePurchasesSuccess);
    }
    
    /// <summary>
    /// Reset the unlock status of all items purchased via iAP on this device
    /// </summary>
    public void ForgetUnlocked()
    {
        Logger.Log(this, "Forget unlocked");
        foreach (var product in this.products.Values)
        {
            product.purchased = false;
            product.WritePurchasedFlag();
        }
        if (this.changeHandler != null) this.changeHandler();
        if (this.listUpdatedHandler != null) this.listUpdatedHandler();
    }
}
