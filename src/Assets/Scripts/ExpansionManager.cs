/*
 * Wraps Unity IAP to sell expansions as non-consumable products and to answer whether each one is
 * owned. A single persistent instance, set in Awake, holds the expansion list filled in the
 * inspector and receives the store callbacks. Every static method reaches through that instance,
 * so Awake must run first. Initialize registers every expansion except the core game. Once
 * OnInitialized fires, the static initialized flag lets purchase, price and ownership queries use
 * the store controller, while results and failures are shown through StatusPanel and each
 * processed purchase is recorded in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Purchasing;

using System.Collections.Generic;

public class ExpansionManager : MonoBehaviour, IStoreListener {

	#region IAP implementation

    /// <summary>
    /// Static, so it outlives scene loads. Only the store callbacks set it, so it stays false
    /// between Initialize and OnInitialized and after a failed start, which lets a later Initialize
    /// call try again.
    /// </summary>
    private static bool initialized = false;

    public static bool Initialized {
        get { return initialized; }
    }

	protected IStoreController storeController;
	protected IExtensionProvider extensions;

	public const string GooglePlayKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    /// <summary>
    /// True while a restore runs, so ProcessPurchase skips the unlock message for restored
    /// products; PurchaseExpansion and OnTransactionsRestored set it back to false.
    /// </summary>
    static bool supressPurchaseMsgs = false;

    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions) {

		Debug.Log("IAP initalized");

		// Purchasing has succeeded initializing. Collect our Purchasing references.
		this.storeController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		this.extensions = extensions;

		// A deferred purchase only shows a notice here; nothing is recorded until ProcessPurchase
		// runs for that product.
		extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(OnPurchaseDeferred);

		// Set last, so the static queries never see the flag before storeController is assigned.
		initialized = true;
    }

    void IStoreListener.OnInitializeFailed(InitializationFailureReason error) {

		initialized = false;

		Debug.LogWarning("IAP Initilization error: " + error);

		string reason = string.Empty;
		// Only PurchasingUnavailable gets a specific message; every other reason falls to the
		// generic text.
		switch(error) {

		case InitializationFailureReason.PurchasingUnavailable:
			reason = "In App Purchases disabled in device settings";
			break;

		default:
			reason = "Unknow error in the IAP initialization";
			break;
		}

		StatusPanel.ShowMessage(reason, StatusMessageType.ERROR, 3);
    }

	PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e) {

		if(!supressPurchaseMsgs) {
			StatusPanel.ShowMessage("Congratulations! You've unlocked the " + e.purchasedProduct.metadata.localizedTitle + " expansion!");
		}

		// Ownership is cached under "receipt." plus the store-specific product id; HasExpansion
		// builds its key from unibillID, so it finds this entry only when the two ids are equal.
		PlayerPrefs.SetString("receipt." + e.purchasedProduct.definition.storeSpecificId, "true");

		// Complete tells Unity IAP the purchase is fully handled and need not be delivered again
		// as pending.
		return PurchaseProcessingResult.Complete;
	}

	void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p) {

		string reason = string.Empty;
		// Maps each failure reason to a player-facing message; any reason not listed gets the
		// generic one.
		switch(p) {

			case PurchaseFailureReason.PurchasingUnavailable:
				reason = "Billing unavailable in this device. Please check your settings.";
				break;

			case PurchaseFailureReason.ExistingPurchasePending:
				reason = "A purchase was already in progress, try restoring purchases";
				break;

			case PurchaseFailureReason.ProductUnavailable:
				reason = "Item no longer available for purchase. You must update your app.";
				break;

			case PurchaseFailureReason.SignatureInvalid:
				reason = "There was an error validating your receipt's signature, try restoring purchases.";
				break;

			case PurchaseFailureReason.UserCancelled:
				reason = "You cancelled the purchase, try again!";
				break;

			case PurchaseFailureReason.PaymentDeclined:
				reason = "Your payment method has been declined, please verify your app store account details.";
				break;

			default:
				reason = "There was an unknow error. Please, try again";
				break;
		}

		StatusPanel.ShowMessage(reason, StatusMessageType.ERROR, 3);
	}

	#endregion

	//--------------------------------------------------------------------------

	#region expansion stuff

	private static ExpansionManager instance;

	public List<Expansion> expansions = new List<Expansion>();

    /// <summary>
    /// Keeps the first ExpansionManager alive across scenes and destroys the GameObject of any
    /// later copy, so the static instance always refers to the first one.
    /// </summary>
    void Awake() {
		if(instance) {
			Destroy(gameObject);
		} else {
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

    public static void Initialize() {

        // Returns at once after a successful start; after a failure a fresh configuration is built
        // on each call.
        if(Initialized) { return; }

		var module = StandardPurchasingModule.Instance();
		var builder = ConfigurationBuilder.Instance(module);

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GooglePlayKey);

		foreach(Expansion e in instance.expansions) {
			// The core game is never registered as a store product.
			if(e.id == ExpansionID.CORE_GAME) { continue; }
			builder.AddProduct(e.unibillID, ProductType.NonConsumable);
		}

		bool canMakePurchases = builder.Configure<IAppleConfiguration>().canMakePayments;
		// A device that cannot make payments only gets a warning; initialization still goes ahead.
		if(!canMakePurchases) {

			StatusPanel.ShowMessage("Purchases are restricted in your device. Please check your settings!", StatusMessageType.ERROR, 5);
		}

		// The result comes back asynchronously through OnInitialized or OnInitializeFailed on
		// instance.
		UnityPurchasing.Initialize(instance, builder);
	}

    public static Expansion CoreGame {
        // Treats the first entry of expansions as the core game; an empty list throws here.
        get { return instance.expansions[0]; }
    }

	/// <summary>
	/// Builds a new list on each call holding the expansions whose Unlocked is true, in list order.
	/// </summary>
	public static List<Expansion> AvailableExpansions() {

		List<Expansion> available = new List<Expansion>();

		foreach(Expansion e in instance.expansions) {
			if(e.Unlocked) {
				available.Add(e);
			}
		}

		return available;
	}

    /// <summary>
    /// Linear search that returns the first match, or null when no expansion has this id.
    /// </summary>
    public static Expansion GetByID(ExpansionID id) {

        foreach(Expansion e in instance.expansions) {

            if(e.id == id) {
                return e;
            }
        }

        return null;
    }

    public static void PurchaseExpansion(Expansion e) {
        // Does nothing before initialization; the outcome arrives later through ProcessPurchase or
        // OnPurchaseFailed.
        if(!Initialized) { return; }

        supressPurchaseMsgs = false;
		instance.storeController.InitiatePurchase(e.unibillID);
    }

    public static string GetPrice(Expansion e) {
        // Returns the literal "ERROR" both before initialization and when no store product id
        // matches unibillID.
        if(!Initialized){ return "ERROR";}

        foreach(Product p in instance.storeController.products.all) {

            if(p.definition.id == e.unibillID) {
                return p.metadata.localizedPriceString;
            }
        }

        return "ERROR";
    }

    /// <summary>
    /// Checks the PlayerPrefs cache first, which needs no store; otherwise asks the store whether
    /// the matching product has a receipt. For example, with no cached key and the store not ready,
    /// the result is false.
    /// </summary>
    public static bool HasExpansion(Expansion e) {

		string key = "receipt." + e.unibillID;

		string receipt = PlayerPrefs.GetString(key, null);
		if(!string.IsNullOrEmpty(receipt)) { return true; }

        if(!Initialized){ return false;}

        foreach(Product p in instance.storeController.products.all) {

            if(p.definition.id == e.unibillID) {
                return p.hasReceipt;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the live list itself, so changes made by callers alter the manager's own list.
    /// </summary>
    public static List<Expansion> AllExpansions() {
        return instance.expansions;
    }

	/// <summary>
	/// Restoring goes only through the Apple extension; restored products reach ProcessPurchase
	/// with messages muted until OnTransactionsRestored.
	/// </summary>
	public static void RestoreTransactions() {

		if(!Initialized) { return; }

		supressPurchaseMsgs = true;
		if(instance && instance.extensions != null) {

			var apple = instance.extensions.GetExtension<IAppleExtensions>();
			// register a callback for completion
			apple.RestoreTransactions(OnTransactionsRestored);
		}
	}

	void OnPurchaseDeferred (Product product) {

		StatusPanel.ShowMessage("Your purchase is waiting authorization!");
	}

	/// <summary>
	/// Shows one summary message and turns purchase messages back on, whether or not the restore
	/// worked.
	/// </summary>
	static void OnTransactionsRestored(bool success) {
		if(!success) {

			StatusPanel.ShowMessage("There was an error restoring your purchases, please try again!", StatusMessageType.ERROR, 3);

		} else {

			StatusPanel.ShowMessage("Your purchases have been restored!", StatusMessageType.NORMAL, 3);
		}

		supressPurchaseMsgs = false;
	}

	#endregion
}
