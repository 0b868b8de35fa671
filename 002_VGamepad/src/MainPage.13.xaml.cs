/*
 * Builds the data template for a list of purchases, showing one entry per item. Each entry is a
 * horizontal row of three small light-gray labels bound to the item's State, ProductId and
 * TransactionDateUtc. The row sits in a transparent rounded frame, and a one-unit light-gray line
 * is stacked under it.
 */
using VGamepad.Infra;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Graphics;
using System.Timers;
using System.Dynamic;
using VGamepad.Ui;
using Microsoft.Maui.Controls.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Static and stateless, so every call returns a separate template.
        /// </summary>
        private static DataTemplate CreatePurchaseTemplate()
        {
            // The factory lambda runs once for each item view the list creates, so no label or
            // layout is ever shared between two entries.
            return new DataTemplate(() =>
            {
                var stateLabel = new Label
                {
                    TextColor = Colors.LightGray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.None,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // Bindings use string paths resolved against each item's binding context at run
                // time, so a misspelled or absent property leaves the label blank rather than
                // failing to build.
                stateLabel.SetBinding(Label.TextProperty, "State");

                var productLabel = new Label
                {
                    TextColor = Colors.LightGray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.None,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                productLabel.SetBinding(Label.TextProperty, "ProductId");

                var dateLabel = new Label
                {
                    TextColor = Colors.LightGray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.None,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // No converter or string format is set, so the date shows in the value's default
                // string form.
                dateLabel.SetBinding(Label.TextProperty, "TransactionDateUtc");

                // Horizontal with 15 units between labels and 3 units of padding, so the three
                // fields read left to right as state, product and date.
                var row = new StackLayout
                {
                    Padding = new Thickness(3),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 15
                };
                row.Children.Add(stateLabel);
                row.Children.Add(productLabel);
                row.Children.Add(dateLabel);

                // Transparent fill, border and zero padding mean the frame adds no visible box or
                // inset around the row.
                var current = new Frame
                {
                    StyleId = "Current",
                    HasShadow = false,
                    BackgroundColor = Colors.Transparent,
                    BorderColor = Colors.Transparent,
                    CornerRadius = 10f,
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = row
                };

                var divider = new BoxView
                {
                    BackgroundColor = Colors.LightGray,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var root = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The frame is added before the divider, so a line follows every entry, including
                // the last one.
                root.Children.Add(current);
                root.Children.Add(divider);
                return root;
            });
        }
    }
}
