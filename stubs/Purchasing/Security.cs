// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): parses the billing stand-in's own receipts; tangles hold no keys.
using System;
using System.Text.Json.Nodes;

namespace UnityEngine.Purchasing.Security
{
    public enum GooglePurchaseState { Purchased }

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public string purchaseToken { get; private set; }
        public GooglePurchaseState purchaseState { get; private set; }

        internal GooglePlayReceipt(string productID, string purchaseToken, GooglePurchaseState purchaseState)
        {
            this.productID = productID; this.purchaseToken = purchaseToken; this.purchaseState = purchaseState;
        }
    }

    // Apple's store is not played here: no such receipt is made.
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; }
        public string originalTransactionIdentifier { get; }
        public DateTime cancellationDate { get; }
        public int quantity { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public static class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }
    public static class AppleTangle { public static byte[] Data() { return new byte[0]; } }

    /// <summary>The receipt the billing stand-in writes:
    /// {"Store":"GooglePlay","Payload":{"productId":…,"purchaseToken":…,"purchaseState":0}}.</summary>
    static class StandInReceipt
    {
        internal static string Make(string storeProductId)
        {
            var payload = new JsonObject
            {
                ["productId"] = storeProductId,
                ["purchaseToken"] = Guid.NewGuid().ToString("N"),
                ["purchaseState"] = (int)GooglePurchaseState.Purchased
            };
            return new JsonObject { ["Store"] = GooglePlay.Name, ["Payload"] = payload }.ToJsonString();
        }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored, and Validate below checks no signature, only that
        /// the text parses. Unity IAP's validator, unlike this, verifies Google Play receipts
        /// against the public key.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        /// <summary>Reads a receipt made by the billing stand-in; anything else throws IAPSecurityException.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            try
            {
                var payload = JsonNode.Parse(unityIAPReceipt)["Payload"].AsObject();
                var state = (GooglePurchaseState)(int)payload["purchaseState"];
                return new IPurchaseReceipt[] { new GooglePlayReceipt((string)payload["productId"], (string)payload["purchaseToken"], state) };
            }
            catch (Exception e) { throw new IAPSecurityException("Unreadable receipt: " + e.Message); }
        }
    }
}
