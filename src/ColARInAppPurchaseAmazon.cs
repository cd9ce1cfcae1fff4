using System;
using System.Collections.Generic;
using UnityEngine;
using com.amazon.device.iap.cpt;

/// <summary>
/// Amazon-specific behaviour for in-app 
/// </summary>
public class ColARInAppPurchaseAmazon : ColARInAppPurchase
{
    public override string GetStoreName()
    {
        return "Amazon";
    }

    public override bool CheckCanMakePayments()
    {
        Logger.Log(this, "ColARInAppPurchaseAmazon: CanMakePayments=" + canMakePayments);
        return this.canMakePayments;
    }

    /// <summary>
    /// firstCheck is set again so the next inventory result clears purchased flags before receipts
    /// are applied.
    /// </summary>
    public override void InAppPurchaseInitialize()
    {
        this.iapMethodName = "Amazon InApp Billing";
        Logger.Log(this, "ColARInAppPurchaseAmazon: Initialize");
        firstCheck = true;
        this.iapServer = AmazonIapV2Impl.Instance;
        this.AttachIABEventHandlers();
    }

    public override void InAppPurchaseShutdown()
    {
        this.DetachIABEventHandlers();
        this.iapServer = null;
    }

    public override void InAppPurchaseRefresh()
    {
        // Static, so the count is shared across instances and is used only in the log.
        ++refreshCount;
        Logger.Log(this, "Refreshing in-app purchases ["+refreshCount+"]");
        // Payments are assumed available here. billingSupportedEvent sets the flag and already
        // requeries, so each refresh sends two rounds of inventory queries.
        this.billingSupportedEvent();
        this.CheckCanMakePayments();
        this.RequeryInventory();
    }

    /// <summary>
    /// Refreshes the list of purchased items. Must be called after every purchase
    /// to work around issue where Amazon doesn't tell us about new purchases.
    /// </summary>
    private void RequeryInventory()
    {
        if (this.canMakePayments)
        {
            List<string> skuList = new List<string>();
            foreach (var product in this.products.Values)
            {
                skuList.Add(product.productIdentifier);
            }
            SkusInput skusInput = new SkusInput();
            skusInput.Skus = skuList;
            this.iapServer.GetProductData(skusInput);
            ResetInput resetInput = new ResetInput();
            resetInput.Reset = true;
            this.iapServer.GetPurchaseUpdates(resetInput);
        }
    }

    /// <summary>
    /// Purchases only a product that is known, valid (store data received) and not already
    /// unlocked; otherwise it logs and returns.
    /// </summary>
    public override void PurchaseProduct(string iapCode)
    {
        Product product = GetProduct(iapCode);
        if (product == null)
        {
            Logger.Log(this, "Cannot purchase product "+iapCode+", product not found");
            return;
        }
        else if (!product.valid)
        {
            Logger.Log(this, "Cannot purchase product "+product.productIdentifier+", product info hasn't been successfully retrieved yet");
            return;
        }
        else if (product.purchased)
        {
            Logger.Log(this, "Product " + product.productIdentifier + " is already unlocked, won't purchase again");
            return;
        }
        SkuInput skuInput = new SkuInput();
        skuInput.Sku = product.productIdentifier;
        this.iapServer.Purchase(skuInput);
    }

    // Restore purcahses functionality handled in purchase event handlers below,
    // since Amazon API enumerates the purchases instead of sending a restore message.
    public override void RestorePurchases()
    {
        // RestoringPurchases is set only when payments are possible. Otherwise no query goes out
        // and RestorePurchasesWithResult stops waiting at once.
        this.RestorePurchasesSuccess = false;
        this.RestoringPurchases = this.canMakePayments;
        this.RequeryInventory();
    }

    #region private functions

    //initialize event handlers

    /// <summary>
    /// Attach event handlers to the Amazon billing service
    /// </summary>
    void AttachIABEventHandlers()
    {
        this.iapServer.AddGetProductDataResponseListener(this.ProductDataResponseListener);
        this.iapServer.AddGetPurchaseUpdatesResponseListener(this.PurchaseUpdatesResponseListener);
        this.iapServer.AddGetUserDataResponseListener(this.UserDataResponseListener);
        this.iapServer.AddPurchaseResponseListener(this.PurchaseResponseListener);
    }

    /// <summary>
    /// Detach event handlers from the billing service
    /// </summary>
    void DetachIABEventHandlers()
    {
        iapServer.RemoveGetProductDataResponseListener(this.ProductDataResponseListener);
        iapServer.RemoveGetPurchaseUpdatesResponseListener(this.PurchaseUpdatesResponseListener);
        iapServer.RemoveGetUserDataResponseListener(this.UserDataResponseListener);
        this.iapServer.RemovePurchaseResponseListener(this.PurchaseResponseListener);
    }

    /// <summary>
    /// Handler for the service supported event.
    /// </summary>
    void billingSupportedEvent()
    {
        canMakePayments = true;
        this.CanMakePaymentsChanged();
        RequeryInventory();
    }

    /// <summary>
    /// Handler for the billing not supported event
    /// </summary>
    void billingNotSupportedEvent(string error)
    {
        canMakePayments = false;
        this.CanMakePaymentsChanged();
    }

    //ProductData
    void ProductDataResponseListener(GetProductDataResponse args)
    {
        if (args.Status == "SUCCESSFUL")
        {
            this.queryProductDataSucceededEvent(args.ProductDataMap);
        }
        else
        {
            this.queryProductDataFailedEvent(args.Status);
        }
    }

    //PurchaseUpdates
    void PurchaseUpdatesResponseListener(GetPurchaseUpdatesResponse args)
    {
        // A failed purchase-updates query also ends a pending restore, because
        // queryProductDataFailedEvent clears RestoringPurchases.
        if (args.Status == "SUCCESSFUL")
        {
            this.queryPurchaseUpdateSucceededEvent(args.Receipts);
        }
        else
        {
            this.queryProductDataFailedEvent(args.Status);
        }
    }

    //UserData
    void UserDataResponseListener(GetUserDataResponse args)
    {
        // can ignore result - this setting is only used on Kindle Fire and can't control
        // whether our app can be installed by this means.
    }

    //Purchase
    void PurchaseResponseListener(PurchaseResponse args)
    {
        if (args.Status == "SUCCESSFUL")
        {
            this.purchaseSucceededEvent(args.PurchaseReceipt);
        }
        else
        {
            this.purchaseFailedEvent(args.Status);
        }
    }

    /// <summary>
    /// Callback for when the product data has been retrieved from the store.
    /// </summary>
    /// <param name="ProductDataMap"></param>
    void queryProductDataSucceededEvent (Dictionary<string,ProductData> ProductDataMap)
    {
        Logger.Log(this, "queryProductDataSucceededEvent");
        this.storedProductDataMap = ProductDataMap;
        if (this.storedPurchases != null)
        {
            this.queryInventorySucceeded(this.storedPurchases, this.storedProductDataMap);
            this.storedPurchases = null;
            this.storedProductDataMap = null;
        }
    }

    /// <summary>
    /// Callback for when a query of the store failed.
    /// </summary>
    /// <param name="error">Error.</param>
    void queryProductDataFailedEvent (string error)
    {
        Logger.Log(this, "queryProductDataFailedEvent: " + error);
        this.RestoringPurchases = false;
    }

    void queryPurchaseUpdateSucceededEvent(List<PurchaseReceipt> purchases)
    {
        Logger.Log(this, "queryPurchaseUpdateSucceededEvent");
        this.storedPurchases = purchases;
        if (this.storedProductDataMap != null)
        {
            this.queryInventorySucceeded(this.storedPurchases, this.storedProductDataMap);
            this.storedPurchases = null;
            this.storedProductDataMap = null;
        }
    }

    /// <summary>
    /// Callback for when the purchase update query failed.
    /// </summary>
    void queryPurchaseUpdateFailedEvent (string error)
    {
        Logger.Log(this, "queryPurchaseUpdateFailedEvent: " + error);
    }

    /// <summary>
    /// On the first result after initialising, purchased is cleared for every product the store
    /// describes, so receipts decide the unlock state. Later results only set purchased and never
    /// clear it. Products absent from ProductDataMap keep their persisted flag.
    /// </summary>
    void queryInventorySucceeded (List<PurchaseReceipt> purchases, Dictionary<string,ProductData> ProductDataMap)
    {
        Logger.Log(this, "queryInventorySucceeded. First Check:"+firstCheck);

        foreach(KeyValuePair<string,ProductData> entry in ProductDataMap)
        {
            ProductData productData = entry.Value;
            Product product = this.GetProduct(productData.Sku);
            if (product != null)
            {
                product.description = productData.Description;
                product.price = productData.Price;
                product.title = productData.Title;
                // Removes the "(colAR Mix)" suffix the store titles carry.
                product.title = product.title.Replace("(colAR Mix)", string.Empty);
                // This store gives no separate currency fields, so the raw price string also
                // serves as the formatted price.
                product.currencyCode = string.Empty;
                product.currencySymbol = string.Empty;
                product.formattedPrice = productData.Price;
                product.type = productData.ProductType;
                product.valid = true;
                if (firstCheck)
                {
                    product.purchased = false;
                }
            }
        }
        firstCheck = false;

        foreach (PurchaseReceipt purchase in purchases)
        {
            Product product = GetProduct(purchase.Sku);
            if (product != null)
            {
                Logger.Log(this, "Purchased: " + product.productIdentifier);
                product.purchased = true;
            }
        }

        // Writes every product, so flags cleared on the first check are persisted too.
        foreach (var product in this.products.Values)
        {
            product.WritePurchasedFlag();
        }
        
        // Becomes true once a pending restore completes and stays true until RestorePurchases
        // resets it.
        this.RestorePurchasesSuccess = this.RestorePurchasesSuccess || this.RestoringPurchases;
        this.RestoringPurchases = false;
        this.UnlockStatusChanged();
        this.ProductListUpdated();
    }

    void purchaseSucceededEvent (PurchaseReceipt purchase)
    {
        Logger.Log(this, "purchaseSucceededEvent: " + purchase);
        Product product = GetProduct(purchase.Sku);
        // Fulfillment is always reported: FULFILLED for a known SKU, UNAVAILABLE otherwise.
        NotifyFulfillmentInput notifyInput = new NotifyFulfillmentInput();
        notifyInput.ReceiptId = purchase.ReceiptId;
        if (product != null)
        {
            Logger.Log(this, "Purchased: " + product.productIdentifier);
            product.purchased = true;
            product.WritePurchasedFlag();
            this.UnlockStatusChanged();
            notifyInput.FulfillmentResult = "FULFILLED";
        }
        else
        {
            notifyInput.FulfillmentResult = "UNAVAILABLE";
        }
        this.iapServer.NotifyFulfillment(notifyInput);

        // Analytics are recorded only for SKUs that map to a page pack, using the pack code as the
        // label.
        PagePack pagePack = PagePackManager.Instance.GetPagePackForIAP(purchase.Sku);
        if (pagePack != null)
        {
            float price = 0.0f;
            if (product != null)
            {
                float.TryParse(product.price, out price);
            }
            string id = pagePack.code;
            
            AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PURCHASE,
                                                                 AnalyticsManager.GA_EV_PACKPUR,
                                                                 id,
                                                                 0);
        }

        // added 2017-03-27: query the receipt list again, as Amazon doesn't
        // return receipts for new purchases otherwise. We can't just add the new
        // purchased product to the list of purchased items because the list from
        // the store gives us information like the expiry date.
        this.RequeryInventory();
    }

    /// <summary>
    /// Callback for when a purchase failed.
    /// </summary>
    void purchaseFailedEvent (string error)
    {
        Logger.Log(this, "purchaseFailedEvent: " + error);
        this.RequeryInventory(); // query again since Amazon doesn't seem to send us the unlock receipt otherwise
    }

    private IAmazonIapV2 iapServer;
    List<PurchaseReceipt> storedPurchases;
    /// <summary>
    /// Each holds one half of a pending inventory pair until its counterpart arrives.
    /// </summary>
    Dictionary<string, ProductData> storedProductDataMap;
    bool firstCheck = true;
    static int refreshCount = 0;
    #endregion
}
