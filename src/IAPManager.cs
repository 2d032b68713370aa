/*
 * Connects the Unity IAP store to PaymentManager through the PayImplement interface. The
 * constructor creates the product builder and registers Unity IAP as the paying method. AddProduct
 * fills that builder, so it must be called before InitPayment hands the builder to
 * UnityPurchasing.Initialize with this object as listener. OnInitialized stores the controller and
 * extensions that Purchase and RestorePurchases need. Each purchase outcome then returns through
 * ProcessPurchase or OnPurchaseFailed, which validate Apple receipts locally and report success,
 * failure or cancellation to PaymentManager and the static verifyFailed hook.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;

public class IAPManager : IStoreListener, PayImplement
{
    public static Action<string, string, string> verifySuccess;
    /// <summary>
    /// Static, so subscribers are shared by every instance; it is raised after a failed receipt
    /// check and after any purchase failure other than a user cancel, and each raise is
    /// null-checked first.
    /// </summary>
    public static Action verifyFailed;

    /// <summary>
    /// Both stay null until OnInitialized runs; IsInitialized requires both, and Purchase and
    /// RestorePurchases do nothing but log until then.
    /// </summary>
    private IStoreController controller;
    private IExtensionProvider extensions;

    ConfigurationBuilder builder;

    string m_subscriptionReceipt;
    public IAPManager()
    {
        builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;
        // The flag is set before OnInitSucceed, so code reacting to that call already reads the
        // SDK as initialized.
        PaymentManager.GetInstance().InitPaymentSDKResult = true;
        PaymentManager.GetInstance().OnInitSucceed();
        Debug.Log("Init succeed with " + controller.products.all.Length + " products");
    }

    public void RenewSubscriptions()
    {
        // The success delegate parses the refreshed app receipt; the failure delegate is empty, so
        // a failed refresh updates no subscription data.
        extensions.GetExtension<IAppleExtensions>().RefreshAppReceipt(delegate(string receiptData) 
        {
            Console.WriteLine(receiptData);
            // The validator takes no Google key, only the Apple data and the bundle identifier, so
            // it checks Apple receipts only.
            var validator = new CrossPlatformValidator(null, AppleTangle.Data(), Application.bundleIdentifier);
            IPurchaseReceipt[] result = validator.Validate(receiptData);
            Debug.Log("Receipt is valid. Contents:");
            foreach (var purchaseReceipt in result)
            {
                Debug.Log(purchaseReceipt.productID);
                Debug.Log(purchaseReceipt.purchaseDate);
                Debug.Log(purchaseReceipt.transactionID);
                AppleInAppPurchaseReceipt apple = purchaseReceipt as AppleInAppPurchaseReceipt;
                if (apple != null)
                {
                    Debug.Log(apple.originalTransactionIdentifier);
                    Debug.Log(apple.subscriptionExpirationDate);
                    Debug.Log(apple.cancellationDate);
                    Debug.Log(apple.quantity);
                    // Only Apple receipts whose expiration year is after 2016 reach
                    // PaymentManager; a year of 2016 or earlier is dropped.
                    if (apple.subscriptionExpirationDate.Year > 2016)
                    {
                        PaymentManager.GetInstance().OnUpdateSubscriptionDate(apple.subscriptionExpirationDate, apple.cancellationDate);
                    }
                }



            }
        }, delegate 
        {
        });
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Init failed, reason = " + error.ToString());
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Starts as true, so on any platform other than iPhone or OSX no local check runs and
        // every purchase counts as valid.
        var validPurchase = true;

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            var validator = new CrossPlatformValidator(null, AppleTangle.Data(), Application.bundleIdentifier);
            try
            {
                IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
                // Reset to false so that success needs a receipt in the parsed set whose product
                // ID matches the purchased one; a receipt holding only other product IDs fails the
                // purchase.
                validPurchase = false;
                foreach (var purchaseReceipt in result)
                {
                    if (purchaseReceipt.productID == e.purchasedProduct.definition.id)
                    {
                        validPurchase = true;
                        break;
                    }
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Log("Invalid receipt, not unlocking content");
                validPurchase = false;
            }
        }

        if (validPurchase)
        {
            PaymentManager.GetInstance().OnPurchased(e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
        }
        else
        {
            PaymentManager.GetInstance().OnPurchaseFailed(e.purchasedProduct.definition.id);
            if (verifyFailed != null)
            {
                verifyFailed();
            }
        }

        // Complete is returned in both branches, so the store treats the transaction as finished
        // and does not deliver it again, even after a failed check.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log("Purchase failed " + p.ToString());
        // A user cancel goes to OnPurchaseCanceled without raising verifyFailed; every other
        // reason is a failure for that product ID and raises it.
        if (p == PurchaseFailureReason.UserCancelled)
        {
            PaymentManager.GetInstance().OnPurchaseCanceled();
        }
        else
        {
            PaymentManager.GetInstance().OnPurchaseFailed(i.definition.id);
            if (verifyFailed != null)
            {
                verifyFailed();
            }        
        }
    }

    private bool IsInitialized()
    {
        return controller != null && extensions != null;
    }

    #region PayImplement
    string PayImplement.GetProductPrice(string productID)
    {
        return controller.products.WithID(productID).metadata.localizedPriceString;
    }

    /// <summary>
    /// The wait UI is shown on every platform except Android.
    /// </summary>
    bool PayImplement.IsShowWaitUI()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            return false;
        }
        return true;
    }

    void PayImplement.AddProduct(string productID)
    {
        // Every product is registered as Consumable, whatever its ID.
        builder.AddProduct(productID, ProductType.Consumable);
    }

    void PayImplement.InitPayment()
    {
        // Initialization is asynchronous; the result arrives later in OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    void PayImplement.RenewSubscriptions()
    {
        RenewSubscriptions();
    }

    void PayImplement.Purchase(string productId, PurchaseMethod payType, string sdkPayType)
    {
        // Failures here are only logged; PaymentManager gets no callback when the store is not
        // ready or the product is missing or unavailable.
        if (IsInitialized())
        {
            Product product = controller.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // The result of this call comes back later through ProcessPurchase or
                // OnPurchaseFailed.
                controller.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    void PayImplement.RestorePurchases()
    {
        // If we haven't set up the Unity Purchasing reference
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = extensions.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
    #endregion
}
