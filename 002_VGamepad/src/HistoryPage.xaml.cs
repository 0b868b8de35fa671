/*
 * Shows the purchase list handed in at construction, binding the page to itself and refilling the
 * bound collection item by item each time the page appears.
 */
using System.Collections.ObjectModel;
using Plugin.InAppBilling;

namespace VGamepad;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HistoryPage : ContentPage
{
	private readonly List<InAppBillingPurchase> sourceItems = new();
	private ObservableCollection<InAppBillingPurchase> items;

	public ObservableCollection<InAppBillingPurchase> Purchases
	{
		get { return items; }
		set
		{
			if (Equals(items, value))
			{
				return;
			}
			items = value;
			OnPropertyChanged();
		}
	}

	public HistoryPage(List<InAppBillingPurchase> purchases)
	{
		InitializeComponent();
		BindingContext = this;
		sourceItems.AddRange(purchases);
	}

    protected override async void OnAppearing()
	{
		base.OnAppearing();

		// A new collection on each appearance keeps repeat visits from duplicating entries, and
		// the setter raises the change notice for the binding.
		Purchases = new();
		foreach (var purchase in sourceItems)
		{
			// Awaiting between additions adds the rows one at a time, about 10 ms apart.
			await Task.Delay(10);
			Purchases.Add(purchase);
		}
	}
}
