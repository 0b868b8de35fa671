// Test-only phone: `PaidPhone <purchase date> [script]` gives the billing stand-in an auto-renewing, not yet
// acknowledged subscription bought at that UTC date (the test's own call), then runs the host stand-in in this process.
using System.Globalization;
using Plugin.InAppBilling;

InAppBillingStandIn.GivePurchase(new InAppBillingPurchase
{
    Id = "GPA.0001", ProductId = "vgamepad_monthly", TransactionIdentifier = "GPA.0001", PurchaseToken = "token-0001", AutoRenewing = true,
    IsAcknowledged = false, State = PurchaseState.Purchased, TransactionDateUtc = DateTime.Parse(args[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
});
System.Reflection.Assembly.Load("VGamepadHost").EntryPoint.Invoke(null, new object[] { args[1..] });
