// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): parses the billing stand-in's own receipts; tangles hold no keys.
using System;
using System.Text.Json.Nodes;

namespace UnityEngine.Purchasing.Security
{
    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public string transactionID { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public string purchaseToken { get; private set; }
        public GooglePurchaseState purchaseState { get; private set; }

        public GooglePlayReceipt(string productID, string transactionID, string purchaseToken, DateTime purchaseDate, GooglePurchaseState purchaseState)
        {
            this.productID = productID; this.transactionID = transactionID; this.purchaseToken = purchaseToken;
            this.purchaseDate = purchaseDate; this.purchaseState = purchaseState;
        }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; set; }
        public string transactionID { get; set; }
        public DateTime purchaseDate { get; set; }
        public string originalTransactionIdentifier { get; set; }
        public DateTime cancellationDate { get; set; }
        public int quantity { get; set; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }

    public static class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }
    public static class AppleTangle { public static byte[] Data() { return new byte[0]; } }

    /// <summary>The receipt the billing stand-in writes:
    /// {"Store":"GooglePlay","TransactionID":…,"Payload":{"productId":…,"purchaseToken":…,"purchaseTime":ms,"purchaseState":0}}.</summary>
    static class StandInReceipt
    {
        internal static string Make(string storeProductId, string transactionId)
        {
            var payload = new JsonObject
            {
                ["productId"] = storeProductId,
                ["purchaseToken"] = Guid.NewGuid().ToString("N"),
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = (int)GooglePurchaseState.Purchased
            };
            return new JsonObject { ["Store"] = GooglePlay.Name, ["TransactionID"] = transactionId, ["Payload"] = payload }.ToJsonString();
        }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey, appleRootCert;
        readonly string appBundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            this.googlePublicKey = googlePublicKey; this.appleRootCert = appleRootCert; this.appBundleId = appBundleId;
        }

        /// <summary>Reads a Google Play receipt made by the billing stand-in; anything else throws IAPSecurityException.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (string.IsNullOrEmpty(unityIAPReceipt)) throw new IAPSecurityException("Empty receipt");
            try
            {
                var root = JsonNode.Parse(unityIAPReceipt).AsObject();
                if ((string)root["Store"] != GooglePlay.Name) throw new IAPSecurityException("Unknown store in receipt");
                var payload = root["Payload"].AsObject();
                string transactionId = (string)root["TransactionID"];
                string productId = (string)payload["productId"];
                string token = (string)payload["purchaseToken"];
                if (string.IsNullOrEmpty(transactionId) || string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(token))
                    throw new IAPSecurityException("Incomplete receipt");
                var date = DateTimeOffset.FromUnixTimeMilliseconds((long)payload["purchaseTime"]).UtcDateTime;
                var state = (GooglePurchaseState)(int)payload["purchaseState"];
                return new IPurchaseReceipt[] { new GooglePlayReceipt(productId, transactionId, token, date, state) };
            }
            catch (IAPSecurityException) { throw; }
            catch (Exception e) { throw new IAPSecurityException("Unreadable receipt: " + e.Message); }
        }
    }
}
