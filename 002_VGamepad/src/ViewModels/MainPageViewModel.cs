using System.Collections.ObjectModel;
using Plugin.InAppBilling;

namespace VGamepad.ViewModels;

/// <summary>
/// MainPage's binding context: the subscription purchases the history button lists.
/// </summary>
public class MainPageViewModel
{
    public ObservableCollection<InAppBillingPurchase> Purchases { get; } = new();
}
