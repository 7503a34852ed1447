/*
 * Builds the swipe actions for a student card in code: a delete button and a transfer button
 * stacked in one grid cell. The page's CanEdit value switches between them, showing delete when it
 * is true and transfer when it is false. Both buttons take their commands from the page's binding
 * context and use the same tap handler. Their parameters come from the card's own item.
 */
using RaldeVik.Shared.Control;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public partial class AbacusDetailedClassPage : ContentPage
    {
        /// <summary>
        /// Builds the right-swipe actions of a student card. The returned grid has no row or column
        /// definitions, so both buttons fill the same cell and only visibility decides which one
        /// shows.
        /// </summary>
        internal object CreateRightSwipeView()
        {
            // The 3-unit top and bottom margin insets the buttons from the card's edges. Zero
            // column spacing leaves no gap around the single cell.
            Grid grid = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(0, 3),
            };

            AnimateGridButton deleteButton = new AnimateGridButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,

                RowSpacing = 0,
                BackgroundColor = Color.FromRgb(220, 89, 95),
            };

            // The row's own binding context is the list item, so page-level values are reached
            // through the page's BindingContext.
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanEdit", source: this));

            deleteButton.SetBinding(AnimateGridButton.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));

            // "." passes the whole list item to DeleteCommand, while the transfer button passes
            // only the item's Id, so the two commands take different parameter types.
            deleteButton.SetBinding(AnimateGridButton.CommandParameterProperty, new Binding("."));

            // The handler runs alongside the bound command, and the transfer button uses the same
            // handler.
            deleteButton.Tapped += SwipeButton_Tapped;


            // The icon is one glyph from a symbol font. Android names the font by asset file plus
            // a "#family" suffix, while iOS uses only the family name.
            var deleteIcon = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "\uE74D",
                FontSize = 24,
                TextColor = Color.White,
                FontFamily = new OnPlatform<string>
                {
                    iOS = "Segoe MDL2 Assets",
                    Android = "Segoe MDL2 Assets.ttf#Segoe MDL2 Assets"
                },
            };

            deleteButton.Children.Add(deleteIcon);

            // The delete button is added first, so the transfer button sits above it in the same
            // cell. Visibility keeps them from showing together.
            grid.Children.Add(deleteButton);


            // The transfer button starts hidden, so it appears only while the trigger below
            // matches.
            AnimateGridButton transferButton = new AnimateGridButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,

                RowSpacing = 0,
                BackgroundColor = Color.FromRgb(0, 158, 218),
                IsVisible = false,
            };

            transferButton.SetBinding(AnimateGridButton.CommandProperty, new Binding("BindingContext.StudentTransferCommand", source: this));

            // Only the Id is sent, not the whole item as with delete.
            transferButton.SetBinding(AnimateGridButton.CommandParameterProperty, new Binding("Id"));

            transferButton.Tapped += SwipeButton_Tapped;
            // When the trigger stops matching, IsVisible reverts to false.
            transferButton.Triggers.Add(
                new DataTrigger(typeof(AnimateGridButton))
                {
                    Binding = new Binding("BindingContext.CanEdit", source: this),
                    Value = false,
                    Setters =
                        {
                            new Setter
                            {
                                // The trigger fires when CanEdit is false, the reverse of the
                                // delete button's direct binding.
                                Property = VisualElement.IsVisibleProperty,
                                Value = true
                            }
                        },

                });

            var transferIcon = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "\uE748",
                FontSize = 24,
                TextColor = Color.White,
                FontFamily = new OnPlatform<string>
                {
                    iOS = "Segoe MDL2 Assets",
                    Android = "Segoe MDL2 Assets.ttf#Segoe MDL2 Assets"
                },
            };

            transferButton.Children.Add(transferIcon);

            grid.Children.Add(transferButton);

            // The grid is returned as object, so callers must cast it to reach any Grid members.
            return grid;
        }
    }
}
