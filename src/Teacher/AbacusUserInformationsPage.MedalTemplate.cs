/*
 * Builds the view for each medal item: a grid with a margin whose opacity follows the item's
 * MedalOpacity, holding a centred, aspect-fitted cached image bound to MedalImage.
 */
using FFImageLoading.Forms;
using FreshMvvm;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusUserInformationsPage : Shared.Control.CustomPopupPage
    {
        /// <summary>
        /// Expression-bodied, so every read returns a new DataTemplate, and its lambda runs once
        /// for each item view created.
        /// </summary>
        private DataTemplate MedalItemTemplate => new DataTemplate(() =>
        {
            var grid = new Grid
            {
                Margin = new Thickness(5)
            };
            // Binding paths resolve against each item's BindingContext, so item objects must
            // expose these exact property names.
            grid.SetBinding(VisualElement.OpacityProperty, "MedalOpacity");

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center
            };
            image.SetBinding(CachedImage.SourceProperty, "MedalImage");

            grid.Children.Add(image);
            return grid;
        });
    }
}
