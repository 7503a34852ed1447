/*
 * A teacher-facing page that shows a vertically snapping carousel of class cards bound to its view
 * model and sizes the card text from each card's measured size. The constructor builds the
 * carousel in code, binding its items to ClassList, its position two-way to Pos and its visibility
 * to NoClass, then asks the platform for permissions. Once a binding context is set, the page
 * keeps it as a typed view model, and UpdateClass and OnAppearing forward work to it. Size changes
 * on each card grid write that card's height back to its ClassInfo and update the shared font-size
 * properties.
 */
using System;
using FreshMvvm;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public partial class AbacusToClassPage : BaseContentPage
    {
        /// <summary>
        /// Typed copy of BindingContext, null until a context of this view model type is assigned,
        /// so calls through it are skipped until then.
        /// </summary>
        private AbacusToClassPageViewModel _vm;

        /// <summary>
        /// Each font-size setter returns early on an equal value, so PropertyChanged is raised only
        /// on a real change and repeated size events with the same height cause no extra
        /// notifications.
        /// </summary>
        public double ClassNameFontSize
        {
            get => _classNameFontSize;
            set
            {
                if (_classNameFontSize == value)
                    return;
                _classNameFontSize = value;
                OnPropertyChanged(nameof(ClassNameFontSize));
            }
        }

        public double ClassPointsFontSize
        {
            get => _classPointsFontSize;
            set
            {
                if (_classPointsFontSize == value)
                    return;
                _classPointsFontSize = value;
                OnPropertyChanged(nameof(ClassPointsFontSize));
            }
        }

        public double ClassSchoolFontSize
        {
            get => _classSchoolFontSize;
            set
            {
                if (_classSchoolFontSize == value)
                    return;
                _classSchoolFontSize = value;
                OnPropertyChanged(nameof(ClassSchoolFontSize));
            }
        }

        private double _classNameFontSize;
        private double _classPointsFontSize;
        private double _classSchoolFontSize;
        private CarouselView _carousel;

        public AbacusToClassPage()
        {
            InitializeComponent();

            // The top margin is the safe-area inset but never less than 15, so with an inset of 44
            // it is 44 and with 0 it is 15.
            _title.Margin = new Thickness(0, Math.Max(RaldeVikApp.SafeTopMargin, 15), 0, 15);

            NavigationPage.SetHasNavigationBar(this, false);

            // If the resource key is missing, itemTemplate stays null and the carousel gets no
            // item template.
            Resources.TryGetValue("AbacusClassItemTemplate", out var itemTemplate);

            if (_carousel == null)
            {
                _carousel = new CarouselView
                {
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { SnapPointsAlignment = SnapPointsAlignment.Center, SnapPointsType = SnapPointsType.MandatorySingle },
                    ItemTemplate = itemTemplate as DataTemplate,
                    IsScrollAnimated = true,
                    IsSwipeEnabled = true,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                    EmptyView = new Grid { BackgroundColor = Color.Transparent },
                    Triggers =
                    {
                        new DataTrigger(typeof(CarouselView))
                        {
                            // While NoClass is true the whole carousel is hidden; an empty
                            // ClassList otherwise shows the transparent EmptyView grid.
                            Binding = new Binding("NoClass", BindingMode.OneWay),
                            Value = true,
                            Setters =
                            {
                                new Setter()
                                {
                                    Property = IsVisibleProperty,
                                    Value = false
                                }
                            }
                        }
                    }
                };
                _carousel.SetBinding(CarouselView.ItemsSourceProperty, new Binding("ClassList", BindingMode.OneWay));
                // Two-way, so a swipe writes the new index to Pos and setting Pos from the view
                // model scrolls the carousel.
                _carousel.SetBinding(CarouselView.PositionProperty, new Binding("Pos", BindingMode.TwoWay));
            }

            _listContainer.Content = _carousel;

            // Camera permission is requested only on Android, while storage permission is
            // requested on every platform.
            if (Device.RuntimePlatform == Device.Android)
                DependencyService.Get<Shared.Interfaces.INativeFunctions>().RequestCameraPermission();

            DependencyService.Get<Shared.Interface.IFileHelper>().RequestStoragePermission();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as AbacusToClassPageViewModel;
        }


        void Grid_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The text grid of a card covers the class icon, drawn square and fitted into the card, so
        /// its height is the smaller of its width and the card's height; the labels follow their
        /// rows (15 and 7 of 74, the class name on two lines).
        /// </summary>
        void ClassGrid_SizeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != WidthProperty.PropertyName || !(sender is Grid grid) || grid.Width <= 0)
                return;
            // With a grid 300 wide inside a card 250 high the height is 250; if the parent has no
            // positive height yet, the width 300 is used.
            double height = grid.Parent is VisualElement card && card.Height > 0 ? Math.Min(grid.Width, card.Height) : grid.Width;
            if (grid.BindingContext is Shared.Model.ClassInfo info)
                info.GridHeight = height;
            // For a height of 148, the name size is 148*15/74/2.4 = 12.5 and the school size is
            // 148*7/74/1.2 ≈ 11.67; every card sets the same shared properties.
            ClassNameFontSize = height * 15 / 74 / 2.4;
            ClassSchoolFontSize = height * 7 / 74 / 1.2;
        }

        public void UpdateClass(int selId = 0)
        {
            // The view model reloads the class list, receiving selId, which defaults to 0.
            _vm?.LoadClassList(selId);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on each appearance once a view model is set.
            _vm?.CheckShowUserAgreement();
        }
    }
}
