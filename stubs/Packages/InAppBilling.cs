// Stand-in for Plugin.InAppBilling (billing service): a store account that has not paid.
// It connects, lists the products asked for, owns no purchases and has no history; a purchase
// attempt fails with PaymentNotAllowed, as a store answers for an account that cannot pay, and
// there is nothing to finalize. Each call prints "billing: <what>".
namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        Subscription
    }

    /// <summary>
    /// No members here, so a purchase's State is always the default 0; the library's enum names the
    /// actual purchase states.
    /// </summary>
    public enum PurchaseState
    {
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string TransactionIdentifier { get; set; }
        public string OriginalTransactionIdentifier { get; set; }
        public string PurchaseToken { get; set; }
        public string Payload { get; set; }
        public bool AutoRenewing { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public bool? IsAcknowledged { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public static class CrossInAppBilling
    {
        /// <summary>
        /// Fixed true here; in the library, this depends on the platform.
        /// </summary>
        public static bool IsSupported => true;

        public static InAppBillingStandIn Current { get; } = new InAppBillingStandIn();
    }

    public class InAppBillingStandIn
    {
        public bool IsConnected { get; private set; }

        // As the store's service binding, the connection completes later, not within the call.
        public async Task<bool> ConnectAsync()
        {
            Console.WriteLine("billing: connect");
            await Task.Yield();
            IsConnected = true;
            return true;
        }

        public Task DisconnectAsync()
        {
            Console.WriteLine("billing: disconnect");
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            Console.WriteLine($"billing: products {string.Join(",", productIds)}");
            // Each product carries only the ProductId that was asked for; the library's products
            // also have store data such as a name and a price.
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(productIds.Select(id => new InAppBillingProduct { ProductId = id }).ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            Console.WriteLine($"billing: purchase {productId} not allowed");
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed, "This account cannot make payments."));
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifiers)
        {
            Console.WriteLine($"billing: finalize {string.Join(",", transactionIdentifiers)}");
            return Task.FromResult(transactionIdentifiers.Select(id => (id, false)));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult(Owned("purchases"));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesHistoryAsync(ItemType itemType)
        {
            return Task.FromResult(Owned("history"));
        }

        static IEnumerable<InAppBillingPurchase> Owned(string what)
        {
            Console.WriteLine($"billing: {what} 0");
            return Enumerable.Empty<InAppBillingPurchase>();
        }
    }
}
