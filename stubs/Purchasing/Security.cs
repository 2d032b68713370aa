// Stands in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): without store keys no receipt verifies.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    /// <summary>An App Store purchase receipt, as a verified receipt would hold it.</summary>
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; }

        public DateTime purchaseDate { get; }

        public string transactionID { get; }

        public string originalTransactionIdentifier { get; }

        public int quantity { get; }

        public DateTime subscriptionExpirationDate { get; }

        public DateTime cancellationDate { get; }
    }

    /// <summary>The obfuscated Apple root certificate; the stand-in holds no store keys, so it is empty.</summary>
    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return Array.Empty<byte>();
        }
    }

    /// <summary>
    /// Verifies receipts. Without the store's keys no receipt can be verified: Validate throws.
    /// </summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("receipt not verified: the stand-in has no store keys");
        }
    }
}
