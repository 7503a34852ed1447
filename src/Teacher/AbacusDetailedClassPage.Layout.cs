/*
 * Builds the class detail page in code on one two-row grid. The header shows the bound school,
 * class and course with a ranking button, and below it is a two-column list of students that can
 * be swiped. A radial edit menu is shown when CanEdit is bound true, and a back button sits at the
 * top left.
 */
using System;
using System.Collections.Generic;
using FreshMvvm;
using Syncfusion.ListView.XForms;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using RaldeVik.Shared.Service;
using RaldeVik.Shared.Control;
using FFImageLoading.Forms;
using Syncfusion.SfRadialMenu.XForms;
using XFShapeView;

namespace RaldeVik.Teacher
{
    public partial class AbacusDetailedClassPage : ContentPage
    {
        /// <summary>
        /// Page content; its two star rows split the height 3.8 to 8 between the header and the
        /// student list.
        /// </summary>
        private Grid _mainCont;
        private Grid _classInfoGrid;
        private SfListView listView;
        private DataTemplate _rightSwipeTemplate;
        /// <summary>
        /// Spans both rows, so it floats over the header and the list.
        /// </summary>
        private SfRadialMenu _menu;

        /// <summary>
        /// 年级以上三十级
        /// </summary>
        private int[] _AbacusRankMin = { 23, 20, 16, 13, 10, 8, 6, 4, 2, 1 };
        /// <summary>
        /// 年级以上六十级
        /// </summary>
        private int[] _AbacusRankMax = { 100, 90, 80, 70, 65, 60, 50, 40, 30, 24 };
        /// <summary>
        /// 如果为空，则是显示班级全部学生，不为空显示选中的学生
        /// </summary>
        private List<string> selectedIds;
        /// <summary>
        /// 元组，存储打印数，Item1是学生ID，Item2是打印次数
        /// </summary>
        private List<Tuple<string, int>> printTupleList;

        /// <summary>
        /// 查看班级是否可以编辑,true代表可以编辑
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// Builds the page's views and resources.
        /// </summary>
        private void InitializeComponent()
        {
            // 资源
            var menuItemContainerStyle = new Style(typeof(ColorChangableButton))
            {
                Setters =
                {
                    new Setter { Property = ShapeView.ShapeTypeProperty, Value = ShapeType.Circle },
                    new Setter { Property = ShapeView.ColorProperty, Value = Color.FromHex("#45BEF3") },
                    new Setter { Property = ColorChangableButton.PressColorProperty, Value = Color.FromHex("#FF9D25") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 40d }
                }
            };
            var menuItemContentStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.FontSizeProperty, Value = 18d },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };
            var studentTemplate = CreateItemTemplate();
            var addButtonTemplate = CreateAddButtonTemplate();
            var templateSelector = new AdditableListDataTemplateSelector
            {
                NormalTemplate = studentTemplate,
                AddButtonTemplate = addButtonTemplate
            };
            Resources = new ResourceDictionary
            {
                { "intToVisiblityConverter", new IntToVisiblityConverter() },
                { "phoneNumConverter", new PhoneNumConverter() },
                { "menuItemContainerStyle", menuItemContainerStyle },
                { "menuItemContentStyle", menuItemContentStyle },
                { "_studentTemplate", studentTemplate },
                { "_addButtonTemplate", addButtonTemplate },
                { "_templateSelector", templateSelector }
            };

            // 主容器
            _mainCont = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0, 20, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(3.8, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(8, GridUnitType.Star) }
                }
            };
            _mainCont.SizeChanged += Grid_SizeChanged;

            // 班级信息
            var headerGrid = new Grid();
            headerGrid.Children.Add(new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = "a_classback.png",
                Margin = new Thickness(0, -20, 0, 0)
            });

            _classInfoGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(8, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(4.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            Thickness infoMargin = Device.Idiom == TargetIdiom.Tablet ? new Thickness(80, 0, 0, 0) : new Thickness(0);
            Label InfoLabel() => new Label { FontSize = 18, TextColor = Color.White };

            var schoolGrid = new Grid
            {
                Margin = infoMargin,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                }
            };
            var schoolTitle = InfoLabel();
            schoolTitle.Text = "学校：";
            schoolGrid.Children.Add(schoolTitle);
            var schoolName = InfoLabel();
            schoolName.SetBinding(Label.TextProperty, "ClassInfo.SchoolName");
            Grid.SetColumn(schoolName, 1);
            schoolGrid.Children.Add(schoolName);
            Grid.SetRow(schoolGrid, 1);
            Grid.SetColumn(schoolGrid, 1);
            _classInfoGrid.Children.Add(schoolGrid);

            var classGrid = new Grid
            {
                Margin = infoMargin,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                }
            };
            var classTitle = InfoLabel();
            classTitle.Text = "班级：";
            classGrid.Children.Add(classTitle);
            var className = InfoLabel();
            className.SetBinding(Label.TextProperty, "ClassInfo.ClassName");
            className.MaxLines = 2;
            className.LineBreakMode = LineBreakMode.TailTruncation;
            Grid.SetColumn(className, 1);
            classGrid.Children.Add(className);
            Grid.SetRow(classGrid, 2);
            Grid.SetColumn(classGrid, 1);
            _classInfoGrid.Children.Add(classGrid);

            var bookGrid = new Grid
            {
                Margin = infoMargin,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var bookTitle = InfoLabel();
            bookTitle.Text = "课程：";
            bookGrid.Children.Add(bookTitle);
            var bookName = InfoLabel();
            bookName.SetBinding(Label.TextProperty, "ClassInfo.CurrentBook");
            Grid.SetColumn(bookName, 1);
            bookGrid.Children.Add(bookName);
            Grid.SetRow(bookGrid, 3);
            Grid.SetColumn(bookGrid, 1);
            _classInfoGrid.Children.Add(bookGrid);

            var rankingButton = new AnimateImageButton
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(2),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = "ranking.png"
            };
            rankingButton.SetBinding(AnimateImageButton.CommandProperty, "ToClassInformation");
            rankingButton.SetBinding(VisualElement.IsVisibleProperty, "IsZXSAdd");
            Grid.SetRow(rankingButton, 2);
            Grid.SetRowSpan(rankingButton, 2);
            Grid.SetColumn(rankingButton, 2);
            _classInfoGrid.Children.Add(rankingButton);

            headerGrid.Children.Add(_classInfoGrid);
            _mainCont.Children.Add(headerGrid);

            // 学生列表
            var listGrid = new Grid { BackgroundColor = Color.FromHex("#CFDCF5") };
            Grid.SetRow(listGrid, 1);

            _rightSwipeTemplate = new DataTemplate(CreateRightSwipeView);
            listView = new SfListView
            {
                Margin = new Thickness(0, 5),
                ItemSpacing = new Thickness(5),
                AllowSwiping = true,
                SwipeThreshold = 30,
                SwipeOffset = 70,
                SelectionBackgroundColor = Color.Transparent,
                ItemTemplate = templateSelector,
                ItemSize = Device.Idiom == TargetIdiom.Tablet ? 105 : Device.Idiom == TargetIdiom.Desktop ? 120 : 85,
                LayoutManager = new GridLayout { SpanCount = 2 },
                RightSwipeTemplate = _rightSwipeTemplate
            };
            listView.SetBinding(SfListView.SelectedItemProperty, "LastTappedStudent", BindingMode.TwoWay);
            listView.SetBinding(SfListView.ItemsSourceProperty, "StudentList");
            listView.SwipeStarted += SfListView_SwipeStarted;
            var itemTappedBehavior = new EventToCommandBehavior();
            itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            listView.Behaviors.Add(itemTappedBehavior);
            listGrid.Children.Add(listView);
            _mainCont.Children.Add(listGrid);

            // 圆形菜单
            double centerButtonRadius;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    centerButtonRadius = 26;
                    break;
                case Device.iOS:
                    centerButtonRadius = 24;
                    break;
                default:
                    centerButtonRadius = 0;
                    break;
            }
            _menu = new SfRadialMenu
            {
                RimRadius = 110,
                AnimationDuration = 10,
                EnableCenterButtonAnimation = true,
                LayoutType = Syncfusion.SfRadialMenu.XForms.LayoutType.Custom,
                VisibleSegmentsCount = 9,
                EnableRotation = false,
                RimColor = Color.Transparent,
                SelectionColor = Color.Transparent,
                CenterButtonFontSize = 22,
                CenterButtonBorderColor = Color.FromHex("#FF9D25"),
                CenterButtonBackgroundColor = Color.FromHex("#FF9D25"),
                CenterButtonText = "\uE713",
                CenterButtonBackText = "\uE72B",
                CenterButtonFontFamily = "Segoe MDL2 Assets.ttf",
                CenterButtonBackFontFamily = "Segoe MDL2 Assets.ttf",
                CenterButtonRadius = centerButtonRadius
            };
            _menu.SetBinding(VisualElement.IsVisibleProperty, "CanEdit");
            Grid.SetRowSpan(_menu, 2);

            SfRadialMenuItem MenuItem(int segmentIndex, string styleId, string text)
            {
                var button = new ColorChangableButton
                {
                    Style = menuItemContainerStyle,
                    StyleId = styleId,
                    Content = new Label { Text = text, Style = menuItemContentStyle }
                };
                button.Tapped += MenuItem_Tapped;
                return new SfRadialMenuItem
                {
                    ItemWidth = 40,
                    ItemHeight = 40,
                    SegmentIndex = segmentIndex,
                    View = button
                };
            }

            _menu.Items.Add(MenuItem(2, "Delete", "删"));
            _menu.Items.Add(MenuItem(0, "Rename", "名"));
            _menu.Items.Add(MenuItem(8, "Transfer", "转"));
            _menu.Items.Add(MenuItem(1, "Upgrade", "课"));
            _mainCont.Children.Add(_menu);

            // 返回按钮
            var backButton = new AnimateGridButton
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 50,
                HeightRequest = 50
            };
            backButton.SetBinding(AnimateGridButton.CommandProperty, "BackCommand");
            backButton.Children.Add(new Image
            {
                Source = "whiteleft.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(10)
            });
            _mainCont.Children.Add(backButton);

            Content = _mainCont;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the back button to its default platform handling.
            return false;
        }
    }
}
