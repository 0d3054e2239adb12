/*
 * Tracks in-app purchasable items and runs the purchase flow for them. FInAppInfo holds one item's
 * store data and purchased flag, which it reads from FPlayerPrefs and can take from the complete
 * edition. FInAppItemHandler wraps a serialized copy and, in Setup, swaps it for the store's
 * registered object so that purchases update one shared instance. FInAppStore is a Unity singleton
 * set in Awake. It keeps purchasableItems, filled from bundles and the complete edition through
 * AddItem. A purchase runs PurchaseItem, then the confirmation panel, AcceptPurchase,
 * LocalPurchase, StorePurchaseAnswer and finally ItemPurchased or TransactionFailed, with
 * per-purchase callbacks held in fields between steps.
 */
using LorsaVex;
using System;
using System.Collections.Generic;
using UnityEngine;




[System.Serializable]
public class FInAppInfo {
	/// <summary>
	/// Inactive items count as available in IsAvailable, so only active ones need a purchase.
	/// </summary>
	public bool active;
	public string name;
	public string description;
	public bool purchased;
	/// <summary>
	/// Id sent to the platform store by AcceptPurchase; GetItem also matches on it.
	/// </summary>
	public string purchaseId;
	/// <summary>
	/// Key of the purchased flag in FPlayerPrefs, id recorded on the account, and duplicate key in
	/// AddItem; when empty, CheckPurchase does nothing.
	/// </summary>
	public string fPurchaseId;
	public string[] otherFPurchaseIds;

	public string localizedPrice;
	public string localizedCurrencySymbol;

	public bool isBundle;

    /// <summary>
    /// When true, CheckPurchase does not fall back to the complete edition; Awake sets it on the
    /// complete edition itself.
    /// </summary>
    public bool dontUseCompleteEditions = false;


	public FInAppInfo(){}

	/// <summary>
	/// Field-by-field copy used by FInAppItemHandler's copy constructor, so each handler starts
	/// with its own object.
	/// </summary>
	public FInAppInfo(FInAppInfo or) {
		active = or.active;
		name = or.name;
		description = or.description;
		purchased = or.purchased;
		purchaseId = or.purchaseId;
		fPurchaseId = or.fPurchaseId;
		localizedPrice = or.localizedPrice;
		localizedCurrencySymbol = or.localizedCurrencySymbol;
		isBundle = or.isBundle;
	}

	public virtual void Setup() {}

    /// <summary>
    /// A false flag from prefs is overridden by the complete edition's purchased state if a store
    /// instance exists and this item does not opt out.
    /// </summary>
    public virtual void CheckPurchase() {
		if(!string.IsNullOrEmpty(fPurchaseId))  {
			purchased = FPlayerPrefs.GetBool(fPurchaseId, true);

			// Only logs; the result read above is kept either way.
			if(!purchased && !FAccountsManager.sharedManager.CurrentAccount.CanGet) {
				Debug.LogError("CheckPurchase  ERROR account not ready !!! ");
			}

			if(!purchased && !dontUseCompleteEditions && FInAppStore.instance) {
				purchased = FInAppStore.instance.CheckCompleteEdition();
			}
		}

	}

	/// <summary>
	/// Rechecks only while not purchased, since nothing here resets purchased. Example: active
	/// item, prefs flag false, complete edition bought: CheckPurchase sets purchased true, so this
	/// returns true.
	/// </summary>
	public bool IsAvailable() {
		
		if(!purchased) {
			CheckPurchase();
		}
		
		if(!active || purchased) {
			return true;
		}
		
		
		
		return false;
	}
	
	public virtual void Purchased() {
		purchased = true;
	}

}

[System.Serializable]
public class FInAppInfo_gameItem : FInAppInfo {

	public FGameItemBase item;

	public FInAppInfo_gameItem() {
		
	}
	
	/// <summary>
	/// Stores the game item, then runs the base Setup, which does nothing.
	/// </summary>
	public void Setup(FGameItemBase itm) {
		item = itm;
		base.Setup();	
	}

	public override void CheckPurchase() {
		base.CheckPurchase();
	}
	
	public override void Purchased() {
		base.Purchased();
	}
}


[System.Serializable]
public class FInAppItemHandler {
	
	public bool isBundle;
	public FInAppInfo item;
	
	/// <summary>
	/// Excluded from serialization; assigned at runtime by Setup(FGameItemBase).
	/// </summary>
	[NonSerialized]
	public FGameItemBase gameItem;
	
	/// <summary>
	/// Deep-copies item; gameItem is not carried over.
	/// </summary>
	public FInAppItemHandler(FInAppItemHandler or) {
		isBundle = or.isBundle;
		item = new FInAppInfo(or.item);
	}

    public void Setup(FGameItemBase im){
        gameItem = im;
        Setup();
    }

	/// <summary>
	/// Swaps the serialized item for the store's registered instance: bundles through GetBundle,
	/// active non-bundles through GetItem, which may yield null. With no store instance the
	/// serialized copy stays.
	/// </summary>
	public void Setup() {
		if(item != null && !string.IsNullOrEmpty(item.fPurchaseId)) {
			if(isBundle) {
				if(FInAppStore.instance != null) {
					item = FInAppStore.instance.GetBundle(item.fPurchaseId);
				}

				if(item == null) {
					Debug.LogError("FInAppItemHandler  Setup item is null..... ");
				}
			} 


			// isBundle is tested first, so a null bundle result never reaches item.active.
			if(!isBundle && item.active && FInAppStore.instance != null) {
				item = FInAppStore.instance.GetItem(item.fPurchaseId);
			}
			
			CheckPurchase();
		}
	}
	
	/// <summary>
	/// Returns "--" when no item is bound, for example after a failed lookup in Setup.
	/// </summary>
	public string localizedPrice() {
		if(item != null) {
			return item.localizedPrice;
		}
		return "--";
	}
	
	public string currencySymbol() {
		if(item != null) {
			return item.localizedCurrencySymbol;
		}
		return "--";
	}
	
	public virtual void CheckPurchase() {
		if(item != null) {
			item.CheckPurchase();
		}
	}
	
	/// <summary>
	/// Same rule as FInAppInfo.IsAvailable, but a null item logs and returns false instead of
	/// throwing.
	/// </summary>
	public bool IsAvailable() {


		if(item == null) {
            Debug.LogError("FInAppItemHandler   IsAvailable() item is null..... ");
            return false;
        }
		
		if(!item.purchased) {
			CheckPurchase();
		}
		
		if(!item.active || item.purchased) {
			return true;
		}
		
		
		
		return false;
	}
	
	public virtual void Purchased() {
		item.Purchased();
	}
}

public class FInAppStore : MonoBehaviour {


	/// <summary>
	/// Set in Awake, so with several stores the last one to wake is the one every caller reaches.
	/// </summary>
	public static FInAppStore instance;

	public FInAppInfo_gameItem[] bundles;

	/// <summary>
	/// PurchaseItem refuses anything not in this list; GetItem and IdCheck search it.
	/// </summary>
	public List<FInAppInfo> purchasableItems;
	public FInAppInfo completeEdition;
	bool generalEventsRegistered = false;

	/// <summary>
	/// Callbacks held between the store call and its answer; success and fail are both cleared when
	/// either outcome arrives.
	/// </summary>
	System.Action tempSuccessCallback;
	System.Action<int> tempAcceptWindowCallback;
	System.Action tempFailCallback;

	FInAppInfo actualPurchaseItem;

	/// <summary>
	/// FPlayerPrefs keys set true by UpdateCompleteEdition once the complete edition counts as
	/// purchased.
	/// </summary>
	public string[] completeEditionKeyUnlocks;

    public event System.Action itemPurchased;
	public event System.Action itemPurchaseFailed;

	/// <summary>
	/// instance is set before RegisterBundles because each bundle's CheckPurchase reads
	/// FInAppStore.instance; completeEdition must be assigned.
	/// </summary>
	public virtual void Awake() {
		instance = this;
		RegisterGeneralEvents();

        // Keeps the complete edition's own CheckPurchase from calling CheckCompleteEdition, which
        // only reads its own flag.
        completeEdition.dontUseCompleteEditions = true;

		RegisterBundles();
	}

	public virtual void OnDestroy() {
		DeRegisterGeneralEvents();

	    itemPurchased = null;
	    itemPurchaseFailed = null;
	}


	/// <summary>
	/// Since IsAvailable is true for inactive entries, a single inactive registered item makes this
	/// true even when nothing was bought.
	/// </summary>
	public virtual bool HasPurchasedOneItem(){
		for(int i=0; i < purchasableItems.Count; i++) {
			if(purchasableItems[i].IsAvailable()) {
				return true;
			}
		}
		
		if(completeEdition.IsAvailable()) {
			return true;
		}
		
		return false;
	}


	/// <summary>
	/// Only flips the flag; no event is subscribed here.
	/// </summary>
	void RegisterGeneralEvents() {
		if(generalEventsRegistered) {
        	return;
		}
		
		generalEventsRegistered = true;
	}
	
	void DeRegisterGeneralEvents() {
		if(!generalEventsRegistered) {
			return;
		}
		
		generalEventsRegistered = false;
	}

	/// <summary>
	/// Reads each bundle's state first; only active bundles are marked and registered, and AddItem
	/// drops repeated fPurchaseIds, so a second call adds nothing.
	/// </summary>
	public virtual void RegisterBundles() {
		if(bundles == null) {
			return;
		}

		for(int i=0; i < bundles.Length; i++) {
			bundles[i].CheckPurchase();
			if(bundles[i].active) {
				bundles[i].isBundle = true;
				AddItem(bundles[i]);
			}
		}
	}

	/// <summary>
	/// Rebuilds the list from bundles only; the complete edition returns only when
	/// UpdateCompleteEdition runs again.
	/// </summary>
	public virtual void ClearData(){
		Debug.LogError("FInAppStore ClearData() called, it should not be");

		purchasableItems = null;
		RegisterBundles();
	}

	/// <summary>
	/// Does nothing while the complete edition is inactive.
	/// </summary>
	public virtual void UpdateCompleteEdition() {
		if(completeEdition.active) {
			completeEdition.CheckPurchase();

			AddItem(completeEdition);

			if(completeEdition.IsAvailable() && completeEditionKeyUnlocks != null) {
                    for(int j=0; j < completeEditionKeyUnlocks.Length; j++) {
                        FPlayerPrefs.SetBool(completeEditionKeyUnlocks[j], true);
                    }
                }

		}


	}

	/// <summary>
	/// Linear search by fPurchaseId; logs and returns null when bundles is null or nothing matches.
	/// </summary>
	public virtual FInAppInfo GetBundle(string id){
		
		if(bundles != null) {
			for(int i=0; i < bundles.Length; i++) {
				if(bundles[i].fPurchaseId == id) {
					return  bundles[i];
				}
			}
		}
	
		Debug.Log("ERROR Could not find bundle with id "+ id);
		return null;
	}

	/// <summary>
	/// Creates the list lazily; an item whose fPurchaseId is already registered is skipped, so the
	/// first registration for an id wins.
	/// </summary>
	public virtual void AddItem(FInAppInfo itm){
		if(purchasableItems == null) {
			purchasableItems = new List<FInAppInfo>();
		}

		for(int i=0; i < purchasableItems.Count; i++) {
			if(purchasableItems[i].fPurchaseId == itm.fPurchaseId || string.IsNullOrEmpty(itm.fPurchaseId)) {
				return;
			}
		}

        

		if(!purchasableItems.Contains(itm)) {
			purchasableItems.Add(itm);
		}
		else {
			Debug.LogError("FInAppStore  AddItem, ERROR should not be here");
		}

	}

	/// <summary>
	/// Matches on purchaseId only, unlike GetItem.
	/// </summary>
	public virtual FInAppInfo IdCheck(FInAppInfo itm){
		if(purchasableItems != null && purchasableItems.Count> 0) {
			for(int i=0; i < purchasableItems.Count; i++) {
				if(purchasableItems[i].purchaseId == itm.purchaseId) {
					return purchasableItems[i];
				}
			}
		}
		return null;
	}

    public virtual void UdpateInAppInfo() {
		
	}
	
	/// <summary>
	/// Stores the fail and confirmation-window callbacks first; PurchaseItem stores only the
	/// success one.
	/// </summary>
	public void PurchaseItemCompleteCallback(FInAppItemHandler itm, System.Action succCallback = null, System.Action failCb = null, System.Action<int> winCb = null) {
		tempFailCallback = failCb;
		tempAcceptWindowCallback = winCb;
		PurchaseItem(itm.item, succCallback);
	}
	
	public void PurchaseItem(FInAppItemHandler itm, System.Action succCallback = null) {
		PurchaseItem(itm.item, succCallback);
	}

    public void PurchaseItem(FInAppInfo itm, System.Action succCallback = null) {
		
		tempSuccessCallback = succCallback;
		
		// Reference check, since FInAppInfo does not override Equals; handlers get the store's own
		// instance from Setup for this reason.
		if(!purchasableItems.Contains(itm)) {
			Debug.LogError("FInAppStore ERROR!; trying to purcahse an item i know nothing about.... ");
			return;
		}
		
		actualPurchaseItem = itm;
		

		MainController.persistantGUI.ShowPurchasePanel(AcceptPurchase, itm);

	}

	/// <summary>
	/// Value 1 starts the store purchase; any value is passed to the window callback, which runs
	/// once and is cleared.
	/// </summary>
	public void AcceptPurchase(int vl){
		
		if(actualPurchaseItem != null && vl == 1) {
			LocalPurchase(actualPurchaseItem.purchaseId);
		} 
		
		if(tempAcceptWindowCallback != null) {
			tempAcceptWindowCallback(vl);
			tempAcceptWindowCallback = null;
		}
	}

    public virtual void LocalPurchase(string id){
        MainController.persistantGUI.ShowStatusPanel("Processing purchase", false, null);
        StoreStandIn.Purchase(id, StorePurchaseAnswer);
    }

    public virtual bool IsItemPurchased(string id){
        return StoreStandIn.IsPurchased(id);
    }

	/// <summary>
	/// The platform store's answer: with a receipt (paid) the purchase is recorded on the account
	/// under the item's fPurchaseId, which the server checks against the receipt, and the item is
	/// unlocked; without one (not paid) the purchase fails.
	/// </summary>
	void StorePurchaseAnswer(string id, string receipt) {
		// An id with no registered item is handled as a failure, just like an empty receipt.
		FInAppInfo itm = GetItem(id);
		if(string.IsNullOrEmpty(receipt) || itm == null) {
			MainController.persistantGUI.HideStatusPanel("Purchase not completed", 3f);
			TransactionFailed();
			return;
		}
		FAccountsManager.sharedManager.CurrentAccount.BuyItemOSX(itm.fPurchaseId, id, receipt);
		ItemPurchased(id);
	}

	/// <summary>
	/// Raises the event, then the stored fail callback, and clears both stored callbacks so the
	/// next purchase starts fresh.
	/// </summary>
	public virtual void TransactionFailed() {
        Debug.Log("Purchase failed !! handle message to user in platform override of this class");
	
		if(itemPurchaseFailed != null) {
        	itemPurchaseFailed();
		}

		if(tempFailCallback != null) {
			tempFailCallback();
		}

		tempFailCallback = null;
		tempSuccessCallback = null;
	}

	public void EditorItemPurchase(string id){
		ItemPurchased(id);
	}

	/// <summary>
	/// With a null lookup the status panel and success callbacks still run; only the flag update is
	/// skipped.
	/// </summary>
	public void ItemPurchased(string id){
		FInAppInfo itm = GetItem(id);
		MainController.persistantGUI.ShowStatusPanelForTime("Item purchased", 3);

		SetItemPurchased(itm);

		if(itemPurchased != null) {
        	itemPurchased();
		}

		if(tempSuccessCallback != null) {
			tempSuccessCallback();
		}

		tempFailCallback = null;
		tempSuccessCallback = null;
	}

	void SetItemPurchased(FInAppInfo itm) {
		if(itm != null) {

			itm.Purchased();
		}
	}

    /// <summary>
    /// Returns the first non-null entry whose purchaseId or fPurchaseId equals id.
    /// </summary>
    public FInAppInfo GetItem(string id) {
		if(purchasableItems != null) {
			for(int i=0; i < purchasableItems.Count; i++) {
				if(purchasableItems[i] != null) {
					if(purchasableItems[i].purchaseId == id || purchasableItems[i].fPurchaseId == id) {
                		return purchasableItems[i];
					}
            	}
        	}
		}
        
        return null;
    }

    /// <summary>
    /// Restored purchases return through StorePurchaseAnswer and follow the same record-and-unlock
    /// path.
    /// </summary>
    public virtual void RestoreTransactions(){
        StoreStandIn.RestoreTransactions(StorePurchaseAnswer);
    }

    public virtual void LocalStoreSetup(){}

	/// <summary>
	/// Consulted by each FInAppInfo.CheckPurchase that does not opt out, so buying the complete
	/// edition marks those items purchased.
	/// </summary>
	public virtual bool CheckCompleteEdition() {
		return completeEdition.purchased;
	}
	
	protected void ShowStoreDisabledMessage() {
		MainController.persistantGUI.ShowAcceptWindow("Store unavailable", "In-app purchases seem to be disabled on this device.", true);
	}
	
	protected void ShowStoreUnavailableMessage() {
		MainController.persistantGUI.ShowAcceptWindow("Store unavailable", "No in-app store is available on this platform.\nIf you buy on another platform all the items will be syncronized on your GarleDex account on all platforms.", true);
	}


}
