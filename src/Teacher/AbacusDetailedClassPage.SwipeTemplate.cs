using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    public partial class AbacusDetailedClassPage : ContentPage
    {
        /// <summary>
        /// Builds one row of the class list. The returned grid has no row or column definitions, so
        /// both buttons fill the same cell and only visibility decides which one shows.
        /// </summary>
        internal object LoadDataTemplate()
        {
            Grid grid = new Grid
            {
                ColumnSpacing = 0f,
                Margin = new Thickness(0, 3),
            };

            AnimateGridButton animateGridButton_delete = new AnimateGridButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,

                RowSpacing = 0,
                BackgroundColor = new Color(220 / 255d, 89 / 255d, 95 / 255d),
            };

            // The row's own binding context is the list item, so page-level values are reached
            // through the element named "_page" and its BindingContext.
            animateGridButton_delete.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                            "BindingContext.CanEdit",
                            source: _page));

            animateGridButton_delete.SetBinding(AnimateGridButton.CommandProperty, new Binding(
                "BindingContext.DeleteCommand",
                BindingMode.Default,
                null,
                null,
                null,
                _page));

            // The delete command receives the whole row object, while the transfer command below
            // receives only its Id.
            animateGridButton_delete.SetBinding(AnimateGridButton.CommandParameterProperty, new Binding("."));

            animateGridButton_delete.Tapped += Ring_Tapped;


            var delete_icon = new Label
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

            animateGridButton_delete.Children.Add(delete_icon);

            grid.Children.Add(animateGridButton_delete);


            // Hidden by default; the data trigger below is the only thing that makes it visible,
            // so it shows exactly when the page's CanEdit is false.
            AnimateGridButton animateGridButton_complete = new AnimateGridButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,

                RowSpacing = 0,
                BackgroundColor = new Color(0, 158 / 255d, 218 / 255d),
                IsVisible = false,
            };

            animateGridButton_complete.SetBinding(AnimateGridButton.CommandProperty, new Binding(
                "BindingContext.StudentTransferCommand",
                BindingMode.Default,
                null,
                null,
                null,
                _page));

            animateGridButton_complete.SetBinding(AnimateGridButton.CommandParameterProperty, new Binding("Id"));

            animateGridButton_complete.Tapped += Ring_Tapped;
            // Value is the string "False", which the trigger compares against the bound CanEdit
            // value; when the trigger stops matching, IsVisible reverts to false.
            animateGridButton_complete.Triggers.Add(
                new DataTrigger(typeof(AnimateGridButton))
                {
                    Binding = new Binding(
                        "BindingContext.CanEdit",
                        source: _page),
                    Value = "False",
                    Setters =
                        {
                            new Setter
                            {
                                // The converter turns the text "True" into the boolean the setter
                                // applies.
                                Property = VisualElement.IsVisibleProperty,
                                Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("True")
                            }
                        },

                });

            var complete_icon = new Label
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

            animateGridButton_complete.Children.Add(complete_icon);

            grid.Children.Add(animateGridButton_complete);

            return grid;
        }
    }
}
