/*
 * Connects the game's backend with Google Play billing for in-app purchases. Start subscribes to
 * the billing plugin's events and initializes billing. Once the service layer is ready, it fetches
 * the backend price list and then asks the store for localized prices to fill the ItemPrice
 * entries. Buy asks the backend whether the purchase may start, then either re-sends an existing
 * Google purchase or opens a store purchase, and the store's verification event forwards the
 * signed receipt to the backend. Restore pushes every owned purchase to the backend and tracks the
 * outstanding ones in shared RestoreState, while Buy and Restore each reset the other's result
 * callback to a logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._GUI._Daikon.Menu.Shop;
using Assets._Manager;
using Galmetec.ServerEngine.Client;
using Galmetec.ServerEngine.Client.JsonFx;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using System.Text;
using Prime31;
using UnityEngine;
using Object = UnityEngine.Object;


/// <summary>
/// All store and backend results arrive through callbacks, so the private fields hold the context
/// of the latest Buy or Restore call and are read back when replies arrive.
/// </summary>
public class InAppPurchaseManager : PersistentSingleton<InAppPurchaseManager>
{
	/// <summary>
	/// Rebuilt from the backend DTOs in OnGetProducts; store price strings are filled in later by
	/// OnRequestProductData, so an entry can lack store prices until that reply. The Get* lookups
	/// below search this list by GameID.
	/// </summary>
	public List<ItemPrice> Prices;
	/// <summary>
	/// Source of the Google product IDs for every store price request, so OnGetProducts must have
	/// set it before RequestProductData or either RefreshProductData overload runs.
	/// </summary>
	private List<ItemPriceDTO> Products;
	/// <summary>
	/// Receives (remaining, total) after each restored transaction while others are still
	/// outstanding.
	/// </summary>
	private Action<int, int> onRestoreUpdate;
	/// <summary>
	/// Start replaces it with TransactionEndedCallback, and Buy replaces it with the caller's
	/// callback; the first argument is true for success-like outcomes and null for failures, and
	/// the second is a localized message.
	/// </summary>
	private Action<object, string> onTransactionEnded = (o, s) => { Debug.Log(s); };
	private Action<object, string> onRestoreEnded = (o, s) => { Debug.Log(s); };
	/// <summary>
	/// storeID, itemType and databaseID are set by Buy and read in IsPurchasePossibleCallback,
	/// which runs after the backend replies.
	/// </summary>
	private string storeID;
	private ProductType itemType;
	private string databaseID;

	/// <summary>
	/// Raised with the backend list as soon as the store price request has been sent, not when
	/// store prices have arrived.
	/// </summary>
	public static Action<List<ItemPriceDTO>> ProductsDownloaded;

	/// <summary>
	/// Invoked by the Inited setter on every assignment of true.
	/// </summary>
	public Action OnInAppManagerInited = () => { };

	public static Action GotNextPageProductId;
	/// <summary>
	/// Stays empty until the backend answers GetNextPageProductId.
	/// </summary>
	public string nextPageProductId = string.Empty;

	private bool inited;

	/// <summary>
	/// Ticket counter for DelayedInventoryRefresh; each ended transaction takes the next value, and
	/// only the coroutine holding the latest value performs the refresh.
	/// </summary>
	private int RefreshCounter;
	/// <summary>
	/// Time.time of the last retry, which limits RetryDownloading to one GetProducts call per 10
	/// seconds.
	/// </summary>
	private float lastPricesDownloadRequest;
	private bool billingMessageDisplayed;
	/// <summary>
	/// True while RequestProductData's store request is outstanding; the public RefreshProductData
	/// skips while it is set, but the private overload neither checks nor sets it.
	/// </summary>
	private bool downloadingProducts;

	/// <summary>
	/// Indicates if the items are already refreshed.
	/// </summary>
	private bool refreshed = true;

	#region Restore

	/// <summary>
	/// Reflects the RestoreState flag, which Restore sets and Buy, error paths and restore
	/// completion clear.
	/// </summary>
	public bool IsRestoringItems { get { return Restoring.isRestoring; } }

	/// <summary>
	/// Tracks the product IDs sent to the backend during a restore that have not yet been answered,
	/// plus the total to restore and whether any reply failed.
	/// </summary>
	private RestoreState Restoring = new RestoreState();
	/// <summary>
	/// True when the latest Buy was satisfied by re-sending an existing Google purchase instead of
	/// opening a new store purchase; each Buy clears it.
	/// </summary>
	private bool lastPurchaseRestored;

	#endregion

	#region Proporties

	/// <summary>
	/// Set by billingNotSupportedEvent and never cleared in this class; RetryDownloading reads it
	/// to decide whether to show the update dialog or re-initialize billing.
	/// </summary>
	public bool BillingNotSupported { get; private set; }

	/// <summary>
	/// Becomes true only after a successful store price response, and setting it to true runs
	/// OnInAppManagerInited.
	/// </summary>
	public bool Inited
	{
		get { return inited; }
		private set
		{
			inited = value;

			if (inited)
			{
				OnInAppManagerInited();
			}
		}
	}

	// read only
	public bool Refreshed { get { return refreshed; } private set { refreshed = value; } }

	/// <summary>
	/// True once the backend list is non-empty, whether or not store prices have arrived yet.
	/// </summary>
	public bool IsReagentPricesDownloaded { get { return Prices != null && Prices.Count > 0; } }

	public bool LastPurchaseRestored
	{
		get {
			return lastPurchaseRestored;
		}
	}

    #endregion

    /// <summary>
    /// Descriptions of downloaded store products. For debugging purpose
    /// </summary>
    public List<string> DownloadedProducts = new List<string>();

    public string InventoryPageHardcodedID = "InventoryExpander";


	/// <summary>
	/// Handlers are attached before billing is initialized so plugin events reach them. Signature
	/// auto-verification is switched off, and the signature is instead sent with the purchase data
	/// to the backend in purchaseCompleteAwaitingVerification.
	/// </summary>
	protected void Start()
	{
		onTransactionEnded = TransactionEndedCallback;

		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.purchaseSucceededEvent += androidPurchaseSucces;
		GoogleIABManager.purchaseFailedEvent += androidPurchaseFailed;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerification;

		InitAndroid();
		GoogleIAB.setAutoVerifySignatures(false);

		StartCoroutine(GetProducts());
	}

	/// <summary>
	/// Also called again by RetryDownloading once the user has seen the billing-not-supported
	/// dialog.
	/// </summary>
	private void InitAndroid()
	{
        Debug.Log("initing IAB");
		IAP.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
	}

	/// <summary>
	/// Refreshes only when o is true, waits 5 seconds and then gives up if RefreshCounter moved on.
	/// Example: transactions end at t=0 and t=2 with tickets 1 and 2; at t=5 ticket 1 sees counter
	/// 2 and exits, and at t=7 ticket 2 refreshes heroes and inventory once.
	/// </summary>
	private IEnumerator DelayedInventoryRefresh(object o, string s, int i)
	{
		Debug.Log(s);
		if (o == null || (!(bool) o))
			yield break;

		yield return new WaitForSeconds(5f);
		if (RefreshCounter != i)
			yield break;

		Debug.Log("Refreshing Heroes and Inventory");
		ServiceManager.OutGameUserProfile.RefreshHeroes();
		ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false, true);

	}

	/// <summary>
	/// When billing is unsupported, the first call shows the dialog, and both of its buttons set
	/// billingMessageDisplayed, so later calls re-initialize billing instead. Independently, while
	/// not Inited, prices are re-requested at most every 10 seconds: with the last request at 12, a
	/// call at 20 does nothing and a call at 22.5 restarts GetProducts.
	/// </summary>
	public void RetryDownloading()
	{
		if (BillingNotSupported)
		{
			if (!billingMessageDisplayed)
			{
				_GUI._Daikon.Popup.UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_OUTDATED_PLAY_GAMES), _GUI._Daikon.Popup.UIDialog.DialogType.OPEN_UPDATE_PLAY_GAMES,
					new _GUI._Daikon.Popup.UIDialog.OnButtonClick[]
					{
						() => billingMessageDisplayed = true, () =>
						{
							billingMessageDisplayed = true;
							Application.OpenURL("market://details?id=com.google.android.play.games");
						}
					}, true);
			}
			else
			{
				InitAndroid();
			}
		}

		if (!Inited && (Time.time > lastPricesDownloadRequest + 10))
		{
			lastPricesDownloadRequest = Time.time;
			StartCoroutine(GetProducts());
		}
	}

	/// <summary>
	/// Polls once per frame until ServiceManager is ready. In offline mode it stops without a
	/// retry, leaving RetryDownloading as the way to try again.
	/// </summary>
	private IEnumerator GetProducts()
	{
		while (!ServiceManager.IsInited)
		{
			yield return null;
		}

		if (NetworkManager.isOfflineMode)
		{
			Debug.LogWarning("NetworkManager is offline so will not get prices");
			yield break;
		}

		PersistentSingleton<ServiceManager>.instance.GetPrices(OnGetProducts);
	}

	/// <summary>
	/// A null result counts as failure and leaves Prices and Products unchanged. Otherwise both
	/// lists are rebuilt, the store price request is sent, the next-page product ID fetch is queued
	/// until login, and listeners are notified.
	/// </summary>
	private void OnGetProducts(object obj, AsyncTask task)
	{
		if (obj == null)
		{
			Debug.LogWarning("OnGetProducts failed!");
			return;
		}

        Prices = new List<ItemPrice>();
		Products = (List<ItemPriceDTO>)obj;
		foreach (var product in Products)
		{
			var p = new ItemPrice(product.GameId, product.GooglePlayStoreProductId, product.ReagentsPrice);
			Prices.Add(p);
		}

		RequestProductData();
		// false selects the Google Play store variant of the next-page product.
		StartCoroutine(WaitForLogin(() => GetNextPageProductId(false)));

		if (ProductsDownloaded != null)
			ProductsDownloaded(Products);
	}

    public void RefreshProductData()
    {
        if(!downloadingProducts)
            RequestProductData();
    }

	/// <summary>
	/// refreshed stays false until OnRequestProductData answers, whether that answer succeeds or
	/// fails.
	/// </summary>
	private void RequestProductData()
	{
        downloadingProducts = true;

		refreshed = false;
        var prds = GetGoogleProducts(Products);
        IAP.requestProductData(prds, prds, OnRequestProductData);
	}

	/// <summary>
	/// true queries the in-game store and false queries Google Play; both replies go to
	/// OnGetNextPageProductId.
	/// </summary>
	public void GetNextPageProductId(bool reagents)
	{
		if (reagents)
			PersistentSingleton<ServiceManager>.instance.GetNextPageProductId(Store.InGameStore, OnGetNextPageProductId);
		else 
			PersistentSingleton<ServiceManager>.instance.GetNextPageProductId(Store.GooglePlayStore, OnGetNextPageProductId);
	}

	private void OnGetNextPageProductId(object obj, AsyncTask task)
	{
		if (obj == null)
		{
			Debug.LogWarning("OnGetNextPageProductId failed!");
			return;
		}

		nextPageProductId = obj.ToString();
		Debug.Log("NextPageProductId: " + nextPageProductId);
		if (GotNextPageProductId != null)
			GotNextPageProductId();
	}

	/// <summary>
	/// Get product IDs for IOS, this is only valid for IOS
	/// </summary>
	/// <param name="products">List of IOS products</param>
	/// <returns>List of product IDs</returns>
	static string[] GetIOSProducts(List<ItemPriceDTO> products)
	{
	    // Products without an App Store ID are dropped, so the array can be shorter than the list.
	    var prds = products.Select(a => a.AppStoreProductId).Where(a => a != null).ToArray();
	    Debug.Log("Requesting IOS product data for: " + prds.Length + " products");
	    return prds;
	}

	/// <summary>
	/// Get product IDs for GOOGLE, this is only valid for Google
	/// </summary>
	/// <param name="products">List of Google products</param>
	/// <returns>List of product IDs</returns>
	static string[] GetGoogleProducts(List<ItemPriceDTO> products)
	{
	    // Products without a Google Play ID are dropped, so the array can be shorter than the
	    // list.
	    var prds = products.Select(a => a.GooglePlayStoreProductId).Where(a => a != null).ToArray();
        Debug.Log("Requesting Google product data for: " + prds.Length + " products");
	    return prds;
	}

	/// <summary>
	/// On failure, refreshed is set but Inited stays false, so RetryDownloading keeps retrying.
	/// Store products are matched to Prices by StoreID, which holds the GooglePlayStoreProductId;
	/// unmatched products are still logged, and DownloadedProducts grows with every response.
	/// </summary>
	private void OnRequestProductData(List<IAPProduct> obj)
	{
        downloadingProducts = false;

		if (obj == null)
		{
			Debug.Log("Request products from store failed!");
			Refreshed = true;
			return;
		}

		Debug.Log("Got " + obj.Count + " products!");

		foreach (var product in obj)
		{
            var price = Prices.FirstOrDefault(a => a.StoreID == product.productId);
            if (price != null)
			{
				price.SetStorePrice(product.price, product.currencyCode, product.priceValue);
			}

			DownloadedProducts.Add(Time.time + " \tTitle " + product.title +
			" \tProductID " + product.productId +
			" \tPrice " + product.price +
			"\tcurrencyCode: " + product.currencyCode +
			" \tDescription " + product.description);
		}

		Inited = true;
		Refreshed = true;
	}

	/// <summary>
	/// The null check sits in an iterator body, so it throws when the coroutine first steps rather
	/// than at the call. Afterwards it polls login every 0.1 seconds.
	/// </summary>
	private IEnumerator WaitForLogin(Action task)
	{
		if (task == null)
			throw new ArgumentNullException("task");

		while (!PlayerAccount.IsLoggedIn)
			yield return new WaitForSeconds(0.1f);

		task();
	}

	/// <summary>
	/// Stores the purchase context and replaces the transaction callback. It resets the restore
	/// callback to a logger and stops any restore, so backend replies from here on do not count
	/// toward a restore. The backend is then asked whether the purchase may start.
	/// </summary>
	public void Buy(Action<object, string> callback, string storeId, string databaseID, ProductType itemType)
	{
		Debug.Log(Time.time + "storeID " + storeId + " dbid " + databaseID);
		storeID = storeId;
		onTransactionEnded = callback;
		onRestoreEnded = (o, s) => { Debug.Log(s); };
		this.databaseID = databaseID;
		this.itemType = itemType;
		lastPurchaseRestored = false;
		Restoring.Stop();

		Debug.Log(Time.time + " Checking if purchase is possible");
		PersistentSingleton<ServiceManager>.instance.IsPurchasePossible(databaseID, itemType, Store.GooglePlayStore, IsPurchasePossibleCallback);
	}

	/// <summary>
	/// Starts the RestoreState before RestoreGoogleTransactions so its Add calls are recorded; the
	/// transaction callback is reset so replies report only through onRestoreEnded and
	/// onRestoreUpdate.
	/// </summary>
	public void Restore(Action<object, string> callback, Action<int, int> updateRestoring)
	{
		onRestoreEnded = callback;
		onTransactionEnded = (o, s) => { Debug.Log(s); };
		onRestoreUpdate = updateRestoring;

		Restoring.Start();
		RestoreGoogleTransactions();
	}

	private void RestoreTransactionsCallback(string productId)
	{
		Debug.Log("Transaction restore callback: " + productId);
	}

	/// <summary>
	/// The backend answers with a boxed int that is cast to StartPurchaseMessage. Every outcome
	/// except START_TRANSACTION_SUCCESS reports straight to onTransactionEnded;
	/// USER_ALREADY_OWNS_THAT_PRODUCT passes true, while every other failure passes null.
	/// </summary>
	private void IsPurchasePossibleCallback(object obj, AsyncTask task)
	{
		if (obj == null)
		{
			Debug.LogError("Failed purchase.");
			onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.TRANSACTION_FAILED));
			return;
		}


		var state = (StartPurchaseMessage)(int)obj;
		Debug.Log(Time.time + "After IsPurchasePossible, state: " + state);
		switch (state)
		{
			case StartPurchaseMessage.START_TRANSACTION_SUCCESS:
				Debug.Log("StartPurchaseMessage.START_TRANSACTION_SUCCESS in DB, proceeding...");
                
				// If Google already lists a purchased or refunded entry for this product, it is
				// re-sent to the backend instead of buying again. Otherwise the store purchase
				// starts, and its outcome arrives through the plugin events rather than this empty
				// lambda.
				if (!TryToRestoreGoogleTransaction(storeID))
                {
                    IAP.purchaseNonconsumableProduct(storeID, (success, error) => { });
				}
				break;

			case StartPurchaseMessage.INCORRECT_PRODUCT_TYPE:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.PRODUCT_TYPE_IS_INCORRECT));
				break;

			case StartPurchaseMessage.INCORRECT_USER_ID:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.TRANSACTION_FAILED_WRONG_USER));
				break;

			case StartPurchaseMessage.INSUFFICIENT_PLACE_IN_USER_INVENTORY:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.NOT_ENOUGH_SPACE_INVENTORY));
				break;

			case StartPurchaseMessage.USER_ALREADY_OWNS_THAT_PRODUCT:
				onTransactionEnded(true, LanguageManager.GetLocalizedString(LocalizationKey.ALREADY_OWN_THIS_PRODUCT));
				break;

			case StartPurchaseMessage.USER_REACHED_MAX_PAGES_NUMBER:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.YOU_HAVE_REACHED_MAX_INV));
				break;

			default:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.UNEXPECTED_ERROR));
				break;
		}
	}

	private void billingSupportedEvent()
	{
		Debug.Log("Billing Supported event");
	}

	/// <summary>
	/// Sets BillingNotSupported so that RetryDownloading shows the update dialog.
	/// </summary>
	private void billingNotSupportedEvent(string obj)
	{
		Debug.LogError("Billing Not Supported event: " + obj);
		BillingNotSupported = true;
	}

	/// <summary>
	/// Only logs; backend processing starts from purchaseCompleteAwaitingVerification.
	/// </summary>
	private void androidPurchaseSucces(GooglePurchase obj)
	{
		Debug.Log(Time.time + "IAB Purchase Success: " + obj.productId);
	}

	/// <summary>
	/// Keeps only the text before " (response: ", so "User canceled (response: 1)" is reported as
	/// "User canceled".
	/// </summary>
	private void androidPurchaseFailed(string obj, int responseId)
	{
		var split = obj.Split(new[] { " (response: " }, StringSplitOptions.None);
		onTransactionEnded(null, split[0]);
	}

	/// <summary>
	/// Both nested waits return at once when already logged in. The inner step merges the signature
	/// into the purchase JSON, encodes it as UTF-8 base64 and reads the product ID back from the
	/// unencoded JSON before sending everything to the backend.
	/// </summary>
	private void purchaseCompleteAwaitingVerification(string purchaseData, string signature)
	{
		StartCoroutine(WaitForLogin(() =>
		{
			Debug.Log(Time.time + "Google Purchase Awaiting");
			Debug.Log("purchase data received, length " + (purchaseData == null ? 0 : purchaseData.Length), this);
			Debug.Log("signature received, length " + (signature == null ? 0 : signature.Length), this);
			StartCoroutine(WaitForLogin(() =>
			{
				Debug.Log(Time.time + "Google Purchase Awaiting");
				var json = GetPurchaseDataWithSignatureJson(purchaseData, signature);
				Debug.Log("Json before base64, length " + json.Length);
				var encodedJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
				Debug.Log("Json after base64, length " + encodedJson.Length);
				AddPurchaseToDatabase(encodedJson, GetProductIDFromJson(json), Store.GooglePlayStore);
			}));

		}));
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException if the JSON has no productId.
	/// </summary>
	private string GetProductIDFromJson(string json)
	{
		var result = Json.decode<Dictionary<string, object>>(json);
		return result["productId"].ToString();
	}

	/// <summary>
	/// Dictionary.Add throws if the purchase data already has a signature key. Removing spaces also
	/// removes them inside string values.
	/// </summary>
	private string GetPurchaseDataWithSignatureJson(string purchaseData, string signature)
	{
		var fullPrchaseData = Json.decode<Dictionary<string, object>>(purchaseData);
		fullPrchaseData.Add("signature", signature);
		var sb = new StringBuilder();
		var settings = new JsonWriterSettings();
		settings.PrettyPrint = false;
		var writer = new JsonWriter(sb);
		writer.Write(fullPrchaseData);
		return sb.ToString().Replace(" ", string.Empty);
	}

	/// <summary>
	/// Only purchased or refunded entries are sent, and only when Restoring.Add accepts the ID. A
	/// conversion failure removes the ID again so the restore does not wait on it. If nothing was
	/// added, the restore ends at once with a no-transactions message; otherwise backend replies
	/// finish it in UpdateRestoreStatus.
	/// </summary>
	private void RestoreGoogleTransactions()
	{
		Debug.Log(Time.time + " Restoring Google transactions..");

		foreach (GooglePurchase transaction in IAP.androidPurchasedItems)
		{
			if ((transaction.purchaseState == GooglePurchase.GooglePurchaseState.Purchased) || (transaction.purchaseState == GooglePurchase.GooglePurchaseState.Refunded))
			{
				if (Restoring.Add(transaction.productId))
				{
					try
					{
						string json = GooglePurchaseToJson(transaction);
						string encodedTransaction = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

						AddPurchaseToDatabase(encodedTransaction, transaction.productId, Store.GooglePlayStore);
					}
					catch (Exception e)
					{
						Debug.LogError(e.Message);
						Debug.LogError("failed to covert transaction to json");
						Debug.LogError(transaction.ToString());
						Restoring.Remove(transaction.productId);
					}
				}
			}
			else
			{
				Debug.Log("NOT restoring: " + transaction.productId + " - " + transaction.productId);
			}
		}

		if (Restoring.toRestoreCount == 0)
		{
			onRestoreEnded(true, LanguageManager.GetLocalizedString(LocalizationKey.NO_TRANSACTIONS_TO_RESTORE));
			Restoring.Stop();
		}
	}

	/// <summary>
	/// Restores google transaction if there is one for given storeID
	/// </summary>
	/// <param name="storeID"></param>
	/// <returns>True if succeeded, False otherwise</returns>
	private bool TryToRestoreGoogleTransaction(string storeID)
	{
		// Takes the first entry whose productId matches.
		GooglePurchase transaction = IAP.androidPurchasedItems.Find(purchase => purchase.productId == storeID);

		if (transaction == null)
			return false;

		if ((transaction.purchaseState != GooglePurchase.GooglePurchaseState.Purchased) && ((transaction.purchaseState != GooglePurchase.GooglePurchaseState.Refunded)))
			return false;

		Debug.Log(Time.time + " Restoring Google transaction..");
		string json = GooglePurchaseToJson(transaction);
		string encodedTransaction = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

		AddPurchaseToDatabase(encodedTransaction, transaction.productId, Store.GooglePlayStore);
		
		// Set once the receipt is sent, before the backend has accepted it.
		lastPurchaseRestored = true;

		return true;
	}

	/// <summary>
	/// Copies the purchase fields, including its signature, into a dictionary and serializes it
	/// with all spaces removed, as GetPurchaseDataWithSignatureJson does.
	/// </summary>
	public string GooglePurchaseToJson(GooglePurchase purchase)
	{
		var fullPrchaseData = new Dictionary<string, object>();
		fullPrchaseData.Add("orderId", purchase.orderId);
		fullPrchaseData.Add("packageName", purchase.packageName);
		fullPrchaseData.Add("productId", purchase.productId);
		fullPrchaseData.Add("purchaseTime", purchase.purchaseTime);
		fullPrchaseData.Add("purchaseState", purchase.purchaseState);
		fullPrchaseData.Add("developerPayload", purchase.developerPayload);
		fullPrchaseData.Add("purchaseToken", purchase.purchaseToken);
		fullPrchaseData.Add("signature", purchase.signature);



		var sb = new StringBuilder();
		var settings = new JsonWriterSettings();
		settings.PrettyPrint = false;
		var writer = new JsonWriter(sb);
		writer.Write(fullPrchaseData);
		return sb.ToString().Replace(" ", string.Empty);
	}

	/// <summary>
	/// recipe is the base64 JSON payload; new purchases and restores all reply through
	/// AddPurchaseToDatabaseCallback.
	/// </summary>
	private void AddPurchaseToDatabase(string recipe, string productId, Store store)
	{
		Debug.Log(Time.time + " AddPurchaseToDatabase: " + productId);

		PersistentSingleton<ServiceManager>.instance.FinishPurchase(recipe, productId, store, AddPurchaseToDatabaseCallback);
	}

	/// <summary>
	/// A null reply reports a recovery failure through onRestoreEnded and stops any restore,
	/// without calling onTransactionEnded. Done first re-queries store data and reports success
	/// from OnRefreshProductData. Every non-null reply then goes to UpdateRestoreStatus, which
	/// returns early outside a restore.
	/// </summary>
	private void AddPurchaseToDatabaseCallback(object obj, AsyncTask task)
	{
		if (obj == null)
		{
			Debug.LogError("Fatal error - Transaction is NULL!");
			onRestoreEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.TRANSACTION_RECOVERY_FAILED));
			Restoring.Stop();
			return;
		}

		var transaction = ((Transaction)obj);

		switch (transaction.Status)
		{
			case StatusType.Done:

				RefreshProductData(OnRefreshProductData);
				break;

			case StatusType.Restored:
				onTransactionEnded(true, null);
				break;

			case StatusType.Start:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.TRANSACTION_AWAITING_CONFIRMATION));
				break;

			case StatusType.FailedPayment:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.PAYMENT_VERIFICATION_FAILED));
				break;

			case StatusType.FailedInsert:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.ERROR_FINISHING_TRANSACTION));
				break;

			case StatusType.Pending:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.CANT_CONNECT_TO_DB));
				break;

			default:
				onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.ERROR_FINISHING_TRANSACTION));
				break;
		}

		Debug.Log(Time.time + " Purchased product: " + transaction.ReceiptProductId + ", PurchaseId: " + transaction.PurchaseId + ", status: " + transaction.Status);
		UpdateRestoreStatus(transaction);
	}

	/// <summary>
	/// Unlike RequestProductData it leaves downloadingProducts, refreshed and Prices untouched;
	/// only the callback sees the response.
	/// </summary>
	private void RefreshProductData(Action<List<IAPProduct>> callback)
	{
        var prds = GetGoogleProducts(Products);
        IAP.requestProductData(prds, prds, callback);
	}

    /// <summary>
    /// A null response triggers one more request, and success is reported either way because the
    /// backend has already recorded the purchase.
    /// </summary>
    private void OnRefreshProductData(List<IAPProduct> obj)
    {
		if (obj == null)
		{
			RefreshProductData(a =>
			{//retry once
				if(a == null)
				{
					Debug.LogWarning("Cant refresh product data");
				}
					onTransactionEnded(true, null);
			});
		}
		else 
			onTransactionEnded(true, null);
	}

	/// <summary>
	/// Any status other than Done or Restored flags the restore as having errors. The reply's ID is
	/// removed, and when none remain, the restore ends with true plus a failure message only if
	/// errors occurred; otherwise progress is reported as (remaining, total).
	/// </summary>
	private void UpdateRestoreStatus(Transaction transaction)
	{
		if (!Restoring.isRestoring)
			return;

		if (transaction == null)
		{
			Debug.LogError("Fatal restore error - Transaction is NULL!");
			return;
		}

		if ((transaction.Status != StatusType.Done) && (transaction.Status != StatusType.Restored))
			Restoring.restoreHadErrors = true;

		var productId = transaction.ReceiptProductId;
		Restoring.Remove(productId);

		if (Restoring.Count == 0)
		{
			onRestoreEnded(true, Restoring.restoreHadErrors 
				                      ? LanguageManager.GetLocalizedString(LocalizationKey.TRANSACTION_RECOVERY_FAILED) 
				                      : null);
			Restoring.Stop();
		}
		else if (onRestoreUpdate != null)
		{
			onRestoreUpdate(Restoring.Count, Restoring.toRestoreCount);
		}
	}

	/// <summary>
	/// A null Prices or an unknown ID throws NullReferenceException, which is caught and yields
	/// "UNKNOWN", as does an empty list.
	/// </summary>
	public string GetCurrency(string ProductGameID)
	{
		try
		{
			if (Prices.Count > 0)
			{
				string result = Prices.FirstOrDefault(a => a.GameID == ProductGameID).Currency;

				return result;
			}
			else
			{
				return "UNKNOWN";
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Unknown currency in inAppManager. Error:\n" + ex);
			return "UNKNOWN";
		}
	}

	/// <summary>
	/// A null Prices or an unknown GameID throws inside the try and yields an empty string;
	/// GetPriceValue and GetStoreID behave the same way.
	/// </summary>
	public string GetPrice(string ProductGameID)
	{
		try
		{
			return Prices.FirstOrDefault(a => a.GameID == ProductGameID).GetFullPrice();
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

    public string GetPriceValue(string ProductGameID)
	{
		try
		{
			return Prices.FirstOrDefault(a => a.GameID == ProductGameID).PriceValue;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	public string GetStoreID(string ProductGameID)
	{
		try
		{
			return Prices.FirstOrDefault(a => a.GameID == ProductGameID).StoreID;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// A null ID returns early, before any lookup.
	/// </summary>
	public string GetReagents(string ProductGameID)
	{
		try
		{
			if (ProductGameID == null)
				return string.Empty;

			return Prices.FirstOrDefault(a => a.GameID == ProductGameID).Reagents;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// After 2 seconds it ends both the purchase and restore flows with a not-supported message and
	/// stops the restore.
	/// </summary>
	private IEnumerator NotSupportedPlatform()
	{
		yield return new WaitForSeconds(2f);
		onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.NOT_SUPPORTED_PLATFORM));
		onRestoreEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.NOT_SUPPORTED_PLATFORM));
		Restoring.Stop();
	}

	private IEnumerator NotImplementedPlatform()
	{
		yield return new WaitForSeconds(2f);
		onTransactionEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.NOT_IMPLEMENTED_PLATFORM));
		onRestoreEnded(null, LanguageManager.GetLocalizedString(LocalizationKey.NOT_SUPPORTED_PLATFORM));
		Restoring.Stop();
	}


	#region Callbacks

	/// <summary>
	/// Pre-increments so each delayed refresh holds a unique ticket. It serves as
	/// onTransactionEnded from Start until Buy or Restore replaces it.
	/// </summary>
	private void TransactionEndedCallback(object o, string s)
	{
		StartCoroutine(DelayedInventoryRefresh(o, s, ++RefreshCounter));
	}

    #endregion

}
