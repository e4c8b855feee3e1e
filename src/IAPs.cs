/*
 * Sells in-app products through Unity IAP and applies what each one grants. Start reuses a store
 * controller kept in static fields, or opening the panel starts InitializePurchasing.
 * OnInitialized then sorts the store's products into category lists by substrings of their ids and
 * builds the button list. A purchase runs BuyProductID, then ProcessPurchase, which sends the
 * receipt to the server and leaves the transaction Pending. When the server replies,
 * handleTransaction calls processPurchase, which confirms the transaction and grants the reward. A
 * rewarded video can also switch ads off for the current session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

public class IAPs : MonoBehaviour, IStoreListener
{
    //--------------------------//
    // SETTINGS
    //--------------------------//

    public static readonly string[] productIds = new string[] {
        "com.meldaro.ludoone.coins.10k",
        "com.meldaro.ludoone.coins.100k",
        "com.meldaro.ludoone.coins.500k",
        "com.meldaro.ludoone.coins.2.5m",
        "com.meldaro.ludoone.coins.6m",
        "com.meldaro.ludoone.coins.10m",
        "com.meldaro.ludoone.buddies.10",
        "com.meldaro.ludoone.buddies.25",

        "com.meldaro.ludoone.noads",
        "com.meldaro.ludoone.2xcoins"
    };
    /// <summary>
    /// Indices into productIds that BuyProductID uses to recognise buddy packs for the slot-cap
    /// check.
    /// </summary>
    public static readonly int tenBuddiesProductIndex = 6;
    public static readonly int twentyFiveBuddiesProductIndex = 7;

    /// <summary>
    /// Both properties depend on position, so appending an id after these two would change which
    /// product they return.
    /// </summary>
    public static string noadsProductId { get => productIds[productIds.Length - 2]; }
    public static string twoXCoinsProductId { get => productIds[productIds.Length - 1]; }

    public Transform listParent;
    public Text titlePrefab;
    public Transform buttonPrefab;

    public GameObject settingRestorePurchase;

    //--------------------------//

    public GameObject menuRemoveAdsBtn;
    /// <summary>
    /// Assigned when the MISC section is built and hidden by HandleShowResult once the rewarded ad
    /// has finished.
    /// </summary>
    private GameObject iapRemoveAdsBtn;

    /// <summary>
    /// Holds the store's products in controller order, filled by OnInitialized; productForId and
    /// processPurchase search it.
    /// </summary>
    public Product[] allIAPs;

    /// <summary>
    /// OnInitialized appends to these lists and generateAll turns them into sections; powerupIAPs
    /// is filled but no section is built from it.
    /// </summary>
    public List<Product> miscIAPs = new List<Product>();
    public List<Product> coinIAPs = new List<Product>();
    public List<Product> powerupIAPs = new List<Product>();
    public List<Product> buddyIAPs = new List<Product>();

    /// <summary>
    /// Static, so a controller set up by one instance is reused by later instances through Start
    /// and IsInitialized.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    private PurchaseEventArgs _e;

    // Start is called before the first frame update
    void Start()
    {
        // If another instance already finished initialising, the category lists and UI are rebuilt
        // straight from the stored controller without starting the store again.
        if (IsInitialized())
            OnInitialized(m_StoreController, m_StoreExtensionProvider);

        // Each time the panel is about to open, purchasing is initialised if it has not been
        // already.
        transform.Find("InAppPanel").GetComponent<UIAnimator>().willOpenCallback = refreshIAPStatus;

        // Server responses tagged "transaction", the replies to the packets sent in
        // ProcessPurchase, are routed to handleTransaction.
        LBClient.universal.mapResponseFor("transaction", handleTransaction);

        // The completion of the "removead_rewarded" ad switches ads off for the session through
        // HandleShowResult.
        UniAds.shared.getAdObject("removead_rewarded").onCompletion = HandleShowResult;
    }

    public void refreshIAPStatus()
    {
        if (!IsInitialized())
            InitializePurchasing();
    }

    //--------------------------//
    // GENERATE TABLE
    //--------------------------//

    private void generateAll()
    {
        // Scene build index 0 counts as the menu: the WatchAnAd element, four parents above
        // listParent, is shown there and the note element is shown everywhere else.
        bool _inMenu = (SceneManager.GetActiveScene().buildIndex == 0);
        listParent.parent.parent.parent.Find("WatchAnAd").gameObject.SetActive(_inMenu);
        listParent.parent.parent.parent.Find("note").gameObject.SetActive(!_inMenu);

        Transform _tempTransform = transform.Find("AdScreen");
        // Both promo buttons show the last entry of allIAPs, which follows the store's product
        // order, not necessarily productIds.
        if (_tempTransform != null)
            _tempTransform.Find("AdPopUp").Find("IAPBtn").Find("Text").GetComponent<Text>().text = displayTextForGeneralIAP(allIAPs[allIAPs.Length - 1], "~~ GET ");

        _tempTransform = transform.Find("SpinnerScreen");
        if(_tempTransform != null)
            _tempTransform.Find("IAPButton").Find("Text").GetComponent<Text>().text = displayTextForGeneralIAP(allIAPs[allIAPs.Length - 1], "~~ GET ");

        generateSection("MISC", miscIAPs, displayTextForGeneralIAP);
        generateSection("~~ BUY COINS", coinIAPs, displayTextForCoinIAP);
        generateSection("BUY BUDDIES", buddyIAPs, displayTextForGeneralIAP);

        generateRestorePurchase();
    }

    private void generateSection(string title, List<Product> data, DisplayTextForProduct func)
    {
        // A section title is added only for a non-empty list, but the watch-ad row below depends
        // only on which list was passed.
        if(data.Count > 0)
        {
            Text _nt = Instantiate(titlePrefab, listParent);
            _nt.text = title;
            _nt.gameObject.SetActive(true);
        }

        //Remove Ads
        if(data == miscIAPs)
        {
            // Reference comparison, so the extra watch-ad row appears only in the section built
            // from miscIAPs, placed before its products.
            Transform _bt = Instantiate(buttonPrefab, listParent);
            _bt.transform.Find("BuyBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                Debug.Log("watch ad to remove ad");
                showAd();
            });
            _bt.transform.Find("BuyBtn").GetChild(0).GetComponent<Text>().text = "WATCH";
            _bt.GetChild(0).GetComponent<Text>().text = "Watch Video & Remove Ads For This Session";
            _bt.gameObject.SetActive(true);

            iapRemoveAdsBtn = _bt.gameObject;
        }

        //Iterate through IAPs
        foreach (var item in data)
        {
            // Each iteration's lambda captures its own item, so every button buys the product it
            // displays.
            Transform _bt = Instantiate(buttonPrefab, listParent);
            _bt.transform.Find("BuyBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                Debug.Log("Purchasing " + item.definition.storeSpecificId);
                BuyProductID(item.definition.storeSpecificId);
            });
            _bt.GetChild(0).GetComponent<Text>().text = func(item);
            _bt.gameObject.SetActive(true);
        }
    }

    private void generateRestorePurchase()
    {
    }

    //--------------------------//
    // UNITY IAP
    //--------------------------//

    public void InitializePurchasing()
    {
        // Guards against building a second configuration while a controller already exists.
        if (IsInitialized()) { return; }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        for (int i = 0; i < productIds.Length; i++)
        {
            string _pId = productIds[i];

            // With ten ids, indices 8 and 9 (no-ads and 2x coins) are NonConsumable and every
            // other id is Consumable.
            ProductType _p = (i >= productIds.Length - 2) ? ProductType.NonConsumable : ProductType.Consumable;
            // The same id is registered for both the Apple and Google stores.
            builder.AddProduct(_pId, _p, new IDs(){
                { _pId, AppleAppStore.Name },
                { _pId, GooglePlay.Name }
            });
        }

        // Initialisation is asynchronous: Unity IAP later calls OnInitialized or
        // OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        Debug.Log("OnInitialized called");

        // Products are copied in the controller's order and routed by the first matching rule, so
        // an id is never in two lists.
        var allProducts = controller.products.all;
        allIAPs = new Product[allProducts.Length];

        for (int i = 0; i < allIAPs.Length; i++)
        {
            allIAPs[i] = allProducts[i];

            string localId = allIAPs[i].definition.id;
            if (localId == noadsProductId || localId == twoXCoinsProductId)
            {
                // A receipt on the no-ads product at startup switches ads off for returning buyers
                // without a new purchase.
                if (localId == noadsProductId && allProducts[i].hasReceipt)
                {
                    MiscPlayerData.adsEnabled = false;
                    UniAds.shared.adsEnabled = false;
                }

                miscIAPs.Add(allIAPs[i]);
            }
            else if (localId.Contains(".coins"))
                coinIAPs.Add(allIAPs[i]);
            else if (localId.Contains(".boosts") || localId.Contains(".shields"))
                powerupIAPs.Add(allIAPs[i]);
            else if (localId.Contains(".buddies"))
                buddyIAPs.Add(allIAPs[i]);
        }

        // Builds the button list only after the category lists are filled.
        generateAll();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP Initialisation failed: " + error);

        // The error alert appears only when a working screen is visible, as after BuyProductID
        // triggered initialisation.
        if (WorkingScreen.instance.gameObject.activeSelf)
        {
            WorkingScreen.instance.hide();
            AlertPopup.showErrorAlert("SORRY", "There was an error initialising the purchase list, please restart the app and try again.", null);
        }
    }

    public void OnPurchaseFailed (Product i, PurchaseFailureReason p)
    {
        // User cancellation and unavailable purchasing fail silently; every other reason is shown
        // by name.
        if (p != PurchaseFailureReason.UserCancelled && p != PurchaseFailureReason.PurchasingUnavailable)
        {
            AlertPopup.showErrorAlert("PURCHASE FAILED", p.ToString(), null);
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        _e = e;
        string prodId = e.purchasedProduct.definition.id;

        // A 2x-coins purchase that is already active is completed at once, without contacting the
        // server or granting anything again.
        if (prodId == productIds[productIds.Length - 1] && MiscPlayerData.is2xCoinEnabled)
        {
            Debug.Log("2x coins already enabled");
            return PurchaseProcessingResult.Complete;
        }
        else if (prodId == productIds[productIds.Length - 2])
        {
            // No-ads is granted locally without the server; returning Complete ends the
            // transaction, so processPurchase is told not to confirm it again.
            processPurchase(prodId, false);
            return PurchaseProcessingResult.Complete;
        }

        // Everything else goes to the server as the product id plus the store receipt.
        Dictionary<string, object> _packet = new Dictionary<string, object>();
        _packet["id"] = prodId;
        _packet["reciept"] = e.purchasedProduct.receipt;

        LBClient.universal.setCustomErrorHandles();
        LBClient.universal.sendData("transaction", _packet);

        Debug.Log("PURCHASE sent request to server" + prodId);

        if (transform.Find("InAppPanel").gameObject.activeSelf)
            WorkingScreen.instance.show("WORKING...");

        // Pending keeps the transaction open until processPurchase calls ConfirmPendingPurchase;
        // Unity IAP delivers unconfirmed purchases to ProcessPurchase again on a later
        // initialisation.
        return PurchaseProcessingResult.Pending;
    }

    private void handleTransaction(LBClientResult result, JObject param)
    {
        // The reply is handled inside a task queued through Threading.addForegroundTask, not in
        // the network callback itself.
        Threading.threading.addForegroundTask(() =>
        {
            WorkingScreen.instance.hide();

            // On a non-OK result the working screen is hidden but the purchase stays pending, so
            // nothing is granted or confirmed.
            if (result != LBClientResult.LB_OK) return;

            // The product to grant comes from the server's reply, not from the stored _e.
            string id = param.GetValue("id").ToObject<string>();

            processPurchase(id);
        });
    }

    private void processPurchase(string id, bool completePurchase=true)
    {
        if (completePurchase)
        { 
            // Linear search of allIAPs; if no product matches the id, no confirmation is sent but
            // the reward below is still applied.
            foreach (Product item in allIAPs)
            {
                if (item.definition.id == id)
                {
                    m_StoreController.ConfirmPendingPurchase(item);
                    break;
                }
            }
        }

        // No-ads is persisted through MiscPlayerData, unlike the session-only path in
        // HandleShowResult.
        if (id == productIds[productIds.Length - 2])
        {
            UniAds.shared.disableAds();
            MiscPlayerData.adsEnabled = false;

            AlertPopup.showErrorAlert("SUCCESS!", "ALL ADS HAVE BEEN REMOVED", null);
        }
        else if (id == productIds[productIds.Length - 1])
        {
            MiscPlayerData.is2xCoinEnabled = true;

            AdsUI _as = GameObject.FindObjectOfType<AdsUI>();

            // AdsUI exists only in some scenes; when present, its text is refreshed and its
            // 2x-coins upsell button is hidden.
            if(_as != null)
            {
                _as.refreshInfoText();
                _as.adSuccessPopup.transform.Find("AdPopUp").Find("IAPBtn").gameObject.SetActive(false);

                GameObject.FindObjectOfType<SpinnerUI>().refresh(false);
            }

            AlertPopup.showErrorAlert("SUCCESS!", "YOU NOW HAVE 2X COINS!", null);
        }
        else
        {
            // The amount is parsed from the id, e.g. a coin id ending "100k" gives 100000.
            uint _val = valueForIAP(id);
            if (id.Contains(".coins"))
            {
                PlayerInfo.myInfo.coins += _val;
                AlertPopup.showErrorAlert("SUCCESS!", _val + " COINS HAVE BEEN ADDED TO YOUR ACCOUNT", null);
            }
            else if (id.Contains(".buddies"))
            {
                // Buddy packs raise the static slot limit and refresh the slots if a BuddiesUI
                // sits on this same object.
                BuddiesUI.maxBuddies += (int)_val;
                BuddiesUI _buddiesUI = GetComponent<BuddiesUI>();
                if(_buddiesUI != null)
                    _buddiesUI.UpdateBuddiesSlots();
                AlertPopup.showErrorAlert("SUCCESS!", "YOU CAN NOW HAVE " + _val + " MORE BUDDIES", null);
            }

            // Coin analytics are logged for every consumable grant, buddy packs included, with the
            // parsed amount.
            GAnalytics.coinAddAnalytics((int)_val, "IAP", id);
            MainUI _mainUI = FindObjectOfType<MainUI>();
            if(_mainUI != null)
            {
                _mainUI.setInfo();
            }
        }
    }

    public Product productForId(string id)
    {
        // Returns null when no product has that id; allIAPs must already be filled by
        // OnInitialized.
        for (int i = 0; i < allIAPs.Length; i++)
            if (allIAPs[i].definition.id == id)
                return allIAPs[i];

        return null;
    }

    public static string displayTextForGeneralIAP(Product p)
    {
        return displayTextForGeneralIAP(p, " ");
    }

    public static string displayTextForGeneralIAP(Product p, string startTxt)
    {
        // Builds prefix + localized description + " for " + localized price; the overloads below
        // differ only in the prefix.
        return startTxt + p.metadata.localizedDescription + " for " + p.metadata.localizedPriceString;
    }

    public static string displayTextForCoinIAP(Product p)
    {
        return displayTextForGeneralIAP(p, "~ ");
    }

    public static string displayTextForPowerupIAP(Product p)
    {
        return displayTextForGeneralIAP(p, "|` ");
    }

    public static string displayTextForShieldIAP(Product p)
    {
        return displayTextForGeneralIAP(p, "` ");
    }

    public void BuyProductID(string productId)
    {
        // Client-side checks run before the store is involved, so blocked purchases never reach
        // ProcessPurchase.
        if(productId == twoXCoinsProductId && MiscPlayerData.is2xCoinEnabled)
        {
            AlertPopup.showErrorAlert("ALREADY PURCHASED", "YOU ALREADY HAVE 2X COINS!", null);
            return;
        }
        else if (productId == productIds[tenBuddiesProductIndex] || productId == productIds[twentyFiveBuddiesProductIndex])
        {
            uint _val = valueForIAP(productId);
            // Free slots are 250 minus maxBuddies; a pack is refused when it is at least that
            // large, e.g. at 240 slots the 10-pack is refused (10 <= 10) and at 230 the 10-pack is
            // allowed.
            if ((250 - BuddiesUI.maxBuddies) <= _val)
            {
                AlertPopup.showErrorAlert("BUDDY SLOTS FULL", "YOU CAN'T BUY ANYMORE BUDDIES", null);
                return;
            }
        }

        // If Purchasing has been initialized then check if product is avaibable
        if (IsInitialized())
        { 
            Product product = m_StoreController.products.WithID(productId);
            // The product must exist in the controller and be available; otherwise a "PRODUCT NOT
            // FOUND" alert is shown.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product.
                m_StoreController.InitiatePurchase(product); //goes to==> PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            }
            else
            {
                AlertPopup.showErrorAlert("ERROR", "PRODUCT NOT FOUND", null);
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else  //not initialized yet
        {
            // The requested purchase is not queued; initialisation starts and the user has to
            // press buy again after it finishes.
            InitializePurchasing();
            Debug.Log("Not initialized, initialising...");
            WorkingScreen.instance.show("WORKING...");
        }
    }

    private bool IsInitialized()
    {
        // Both fields are set together in OnInitialized, so either being null means the store is
        // not ready.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases.
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... call restore:process:.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// Joins the id segments after the fourth and reads an optional k or m suffix, e.g. segments
    /// "2" and "5m" become "2.5m", then 2.5 × 1000000 = 2500000.
    /// </summary>
    private uint valueForIAP(string id)
    {
        string[] _c = id.ToLower().Split('.');
        string _v = "";

        for (int i = 4; i < _c.Length; i++)
            _v += _c[i] + (i == _c.Length - 1 ? "" : ".");

        int _multi = 1;
        switch (_v[_v.Length - 1])
        {
            case 'k':
                _multi = 1000;
                _v = _v.Remove(_v.Length - 1);
                break;
            case 'm':
                _multi = 1000000;
                _v = _v.Remove(_v.Length - 1);
                break;
        }

        // Invariant culture keeps "2.5" parsing with a dot on every device locale; the result is
        // made non-negative before the cast to uint.
        return (uint)Mathf.Abs(float.Parse(_v, CultureInfo.InvariantCulture) * _multi);
    }
    public void showAd()
    {
        // The choice is offered only when the ad is already loaded; otherwise an error is shown
        // and a new load is requested.
        if (UniAds.shared.isAdLoaded("removead_rewarded"))
        {
            List<string> options = new List<string>();
            List<OnAlertButtonPressed> optionDel = new List<OnAlertButtonPressed>();
            options.Add("Watch & Remove Ads");
            options.Add("CANCEL");
            optionDel.Add(() =>
            {
                UniAds.shared.showAd("removead_rewarded", AdShowParameters.None);
            });
            optionDel.Add(() =>
            {
            });
            AlertPopup.showAlertV("Remove Ads", "Watch Video & Remove Ads for this session!", options, optionDel);
        }
        else
        {
            AlertPopup.showErrorAlert("SORRY!", "THERE WAS AN ERROR RETRIEVING ADS, PLEASE TRY AGAIN IN A MINUTE");
            UniAds.shared.loadAd("removead_rewarded", true);
        }
    }

    /// <summary>
    /// Runs when the rewarded ad completes; ads stay off only for this session because
    /// MiscPlayerData.adsEnabled is left unchanged.
    /// </summary>
    private void HandleShowResult()
    {
        UniAds.shared.disableAds();
        UniAds.shared.adsEnabled = false;

        // iapRemoveAdsBtn is assigned only once the MISC section has been generated.
        iapRemoveAdsBtn.SetActive(false);
        menuRemoveAdsBtn.SetActive(false);

        AlertPopup.showErrorAlert("SUCCESS!", "ALL ADS HAVE BEEN REMOVED FOR THIS SESSION");

        Debug.Log("ad shown successfully");
    }
}
