// Stand-in for MAUI's Android named font sizes (the IFontNamedSizeService behind Device.GetNamedSize and XAML's
// FontSize="Medium"): Android's sizes in DIPs, as MAUI's documentation lists them.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Phone
{
    class FontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16, NamedSize.Header => 96,
            NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
        };
    }
}
