// Stand-in for the Amazon In-App Purchasing v2 plug-in: a store that answers unpaid unless a test says a SKU is paid.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace com.amazon.device.iap.cpt
{
	public class SkuInput { public string Sku; }
	public class SkusInput { public List<string> Skus; }
	public class ResetInput { public bool Reset; }
	public class NotifyFulfillmentInput { public string ReceiptId; public string FulfillmentResult; }

	public class ProductData { public string Sku; public string ProductType; public string Price; public string Title; public string Description; }
	public class PurchaseReceipt { public string ReceiptId; public string Sku; public string ProductType; }

	public class GetProductDataResponse { public string Status; public Dictionary<string, ProductData> ProductDataMap; }
	public class GetPurchaseUpdatesResponse { public string Status; public List<PurchaseReceipt> Receipts; }
	public class GetUserDataResponse { }
	public class PurchaseResponse { public string Status; public PurchaseReceipt PurchaseReceipt; }

	public delegate void GetProductDataResponseDelegate(GetProductDataResponse response);
	public delegate void GetPurchaseUpdatesResponseDelegate(GetPurchaseUpdatesResponse response);
	public delegate void GetUserDataResponseDelegate(GetUserDataResponse response);
	public delegate void PurchaseResponseDelegate(PurchaseResponse response);

	public interface IAmazonIapV2
	{
		void GetProductData(SkusInput input);
		void GetPurchaseUpdates(ResetInput input);
		void Purchase(SkuInput input);
		void NotifyFulfillment(NotifyFulfillmentInput input);
		void AddGetProductDataResponseListener(GetProductDataResponseDelegate listener);
		void RemoveGetProductDataResponseListener(GetProductDataResponseDelegate listener);
		void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate listener);
		void RemoveGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate listener);
		void AddGetUserDataResponseListener(GetUserDataResponseDelegate listener);
		void RemoveGetUserDataResponseListener(GetUserDataResponseDelegate listener);
		void AddPurchaseResponseListener(PurchaseResponseDelegate listener);
		void RemovePurchaseResponseListener(PurchaseResponseDelegate listener);
	}

	public sealed class AmazonIapV2Impl : IAmazonIapV2
	{
		const string Entitled = "ENTITLED";
		static readonly HashSet<string> paidSkus = new HashSet<string>();
		static List<System.Action> pending = new List<System.Action>();
		public static IAmazonIapV2 Instance { get; } = new AmazonIapV2Impl();

		GetProductDataResponseDelegate productDataListeners;
		GetPurchaseUpdatesResponseDelegate purchaseUpdatesListeners;
		GetUserDataResponseDelegate userDataListeners;
		PurchaseResponseDelegate purchaseListeners;

		/// <summary>
		/// Unlike the Amazon plug-in, whose answers come back from the native store, each answer
		/// here is queued and run at the next frame start, so it reaches whatever listeners are
		/// registered at that moment.
		/// </summary>
		static AmazonIapV2Impl()
		{
			Engine.FrameStarted += () =>
			{
				List<System.Action> due = pending;
				pending = new List<System.Action>();
				foreach (System.Action answer in due)
					answer();
			};
		}

		// For tests only: from now on the store answers that this SKU is paid for (or, with false, unpaid again).
		public static void StandInAnswerPaid(string sku, bool paid = true)
		{
			if (paid)
				paidSkus.Add(sku);
			else
				paidSkus.Remove(sku);
		}

		static PurchaseReceipt Receipt(string sku)
		{
			return new PurchaseReceipt { ReceiptId = "receipt-" + sku, Sku = sku, ProductType = Entitled };
		}

		/// <summary>
		/// Every SKU asked for comes back as an entitlement priced "0.99" and titled by its own
		/// name, while the Appstore answers from its catalog and lists unknown SKUs as unavailable.
		/// </summary>
		public void GetProductData(SkusInput input)
		{
			Dictionary<string, ProductData> map = new Dictionary<string, ProductData>();
			foreach (string sku in input.Skus)
				map[sku] = new ProductData { Sku = sku, ProductType = Entitled, Price = "0.99", Title = sku, Description = sku };
			pending.Add(() => productDataListeners?.Invoke(new GetProductDataResponse { Status = "SUCCESSFUL", ProductDataMap = map }));
		}

		/// <summary>
		/// The reset flag is ignored, so every SKU marked paid comes back on each call.
		/// </summary>
		public void GetPurchaseUpdates(ResetInput input)
		{
			List<PurchaseReceipt> receipts = new List<PurchaseReceipt>();
			foreach (string sku in paidSkus)
				receipts.Add(Receipt(sku));
			pending.Add(() => purchaseUpdatesListeners?.Invoke(new GetPurchaseUpdatesResponse { Status = "SUCCESSFUL", Receipts = receipts }));
		}

		/// <summary>
		/// No purchase screen opens as in the Appstore: a SKU marked paid succeeds and any other
		/// SKU fails.
		/// </summary>
		public void Purchase(SkuInput input)
		{
			PurchaseResponse response = paidSkus.Contains(input.Sku)
				? new PurchaseResponse { Status = "SUCCESSFUL", PurchaseReceipt = Receipt(input.Sku) }
				: new PurchaseResponse { Status = "FAILED" };
			pending.Add(() => purchaseListeners?.Invoke(response));
		}

		public void NotifyFulfillment(NotifyFulfillmentInput input) { }

		public void AddGetProductDataResponseListener(GetProductDataResponseDelegate listener) { productDataListeners += listener; }
		public void RemoveGetProductDataResponseListener(GetProductDataResponseDelegate listener) { productDataListeners -= listener; }
		public void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate listener) { purchaseUpdatesListeners += listener; }
		public void RemoveGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate listener) { purchaseUpdatesListeners -= listener; }
		public void AddGetUserDataResponseListener(GetUserDataResponseDelegate listener) { userDataListeners += listener; }
		public void RemoveGetUserDataResponseListener(GetUserDataResponseDelegate listener) { userDataListeners -= listener; }
		public void AddPurchaseResponseListener(PurchaseResponseDelegate listener) { purchaseListeners += listener; }
		public void RemovePurchaseResponseListener(PurchaseResponseDelegate listener) { purchaseListeners -= listener; }
	}
}
