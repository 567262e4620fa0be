// Stand-in for Unibill (Unibiller, PurchasableItem, UnibillState, PurchaseFailedEvent, Unibill.PurchaseEvent): a billing
// service that knows the game's products and answers every purchase unpaid, unless a test marked the product paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Unibill {
	public class PurchaseEvent {
		public readonly PurchasableItem PurchasedItem;
		public readonly string Receipt, TransactionId;
		public PurchaseEvent(PurchasableItem item, string receipt, string transactionId) { PurchasedItem = item; Receipt = receipt; TransactionId = transactionId; }
	}
}

public enum UnibillState { SUCCESS, CRITICAL_ERROR }

public class PurchasableItem {
	public string Id, name, localizedTitle, localizedDescription = "", isoCurrencySymbol = "USD", localizedPriceString = "", receipt;
	public decimal priceInLocalCurrency;
	public bool AvailableToPurchase = true;
}

public class PurchaseFailedEvent {
	public readonly PurchasableItem PurchasedItem;
	public readonly string Reason;
	public PurchaseFailedEvent(PurchasableItem item, string reason) { PurchasedItem = item; Reason = reason; }
}

public static class Unibiller {
	// The inventory: every real-money pack (priceType 2) that the game's store sells, read from the server's store rows
	// as a real project lists them in Unibill's inventory file. A store pack is bought through the product of its packId.
	static string[] Inventory() => Parse.StandInServer.Rows("inAppStore").Where(r => r.Get<int>("priceType") == 2).Select(r => r.Get<string>("packId")).ToArray();

	public static PurchasableItem[] AllPurchasableItems { get; private set; } = new PurchasableItem[0];
	public static string[] Errors { get; } = new string[0];
	public static event Action<UnibillState> onBillerReady;
	public static event Action<Unibill.PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseDeferred, onPurchaseRefunded;
	public static event Action<bool> onTransactionsRestored;

	public static void Initialise(object runtimeProducts) {
		AllPurchasableItems = Array.ConvertAll(Inventory(), id => new PurchasableItem { Id = id, name = id, localizedTitle = id });
		onBillerReady?.Invoke(UnibillState.SUCCESS);
	}

	// Nothing to clear: the stand-in keeps no purchases.
	public static void clearTransactions() { }

	public static void initiatePurchase(PurchasableItem item, string developerPayload) {
		if (!StandInStore.TakePaid(item.Id)) {
			Debug.Log("Unibill: " + item.Id + " not paid");
			onPurchaseFailed?.Invoke(new PurchaseFailedEvent(item, "USER_CANCELLED"));
			return;
		}
		// A Google Play receipt, as the game reads it: {"json": order with the developer payload, "signature"}.
		string transactionId = Guid.NewGuid().ToString();
		string order = JsonSerializer.Serialize(new Dictionary<string, string> { { "orderId", transactionId }, { "productId", item.Id }, { "developerPayload", developerPayload } });
		item.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", order }, { "signature", "" } });
		Debug.Log("Unibill: " + item.Id + " paid");
		onPurchaseCompleteEvent?.Invoke(new Unibill.PurchaseEvent(item, item.receipt, transactionId));
	}
}

// Not part of Unibill: the only way a purchase can succeed here, for a test to call.
public static class StandInStore {
	static readonly List<string> paid = new List<string>();

	// The next purchase of this product completes paid.
	public static void MarkPaid(string productId) { lock (paid) paid.Add(productId); }

	internal static bool TakePaid(string productId) { lock (paid) return paid.Remove(productId); }
}
