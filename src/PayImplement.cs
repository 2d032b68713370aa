/// <summary>
/// A payment channel (a store or a pay SDK) behind PaymentManager: it registers the products,
/// starts a purchase and reports back to PaymentManager (OnPurchased, OnPurchaseFailed, ...).
/// </summary>
public interface PayImplement
{
    /// <summary>Starts the channel's SDK with the products added so far.</summary>
    void InitPayment();

    PayImplementState GetInitState();

    void AddProduct(string productID);

    /// <summary>The price text the channel shows for the product.</summary>
    string GetProductPrice(string productID);

    /// <summary>Whether the game should show its wait window while the purchase runs.</summary>
    bool IsShowWaitUI();

    void Purchase(string productID, PurchaseMethod payType, string sdkPayType);

    void RestorePurchases();

    void RenewSubscriptions();
}

/// <summary>Where a payment channel's start-up is: PaymentManager retries a failed one before paying.</summary>
public enum PayImplementState
{
    Initing,
    InitSuccess,
    InitFailue,
}
