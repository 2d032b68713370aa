// Stands in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): only receipts the stand-in store issued verify.
using System;
using System.Collections.Generic;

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

    /// <summary>An in-app purchase receipt; the stand-in issues them for consumables: one item, no subscription dates.</summary>
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        internal AppleInAppPurchaseReceipt(string productID, DateTime purchaseDate, string transactionID)
        {
            this.productID = productID;
            this.purchaseDate = purchaseDate;
            this.transactionID = transactionID;
            originalTransactionIdentifier = transactionID;
            quantity = 1;
        }

        public string productID { get; private set; }

        public DateTime purchaseDate { get; private set; }

        public string transactionID { get; private set; }

        public string originalTransactionIdentifier { get; private set; }

        public int quantity { get; private set; }

        public DateTime subscriptionExpirationDate { get; private set; }

        public DateTime cancellationDate { get; private set; }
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
    /// Verifies receipts. Without store keys no real receipt can be verified: Validate accepts only
    /// the receipts the stand-in store issued (when a test paid), and throws for any other.
    /// </summary>
    public class CrossPlatformValidator
    {
        private static readonly Dictionary<string, IPurchaseReceipt> s_issued = new Dictionary<string, IPurchaseReceipt>();

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        internal static void Register(string receipt, IPurchaseReceipt contents)
        {
            s_issued[receipt] = contents;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            IPurchaseReceipt contents;
            if (unityIAPReceipt == null || !s_issued.TryGetValue(unityIAPReceipt, out contents))
            {
                throw new IAPSecurityException("receipt not verified: the stand-in has no store keys");
            }
            return new IPurchaseReceipt[] { contents };
        }
    }
}
