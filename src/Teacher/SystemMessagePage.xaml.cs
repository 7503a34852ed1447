using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemMessagePage : Shared.Control.CustomPopupPage
    {
        SystemMessagePageViewModel _vm;

        public SystemMessagePage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as SystemMessagePageViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Closing is left to the view model, which marks the message read or removes it.
            _vm?.ClosedCommand.Execute(null);
            return true;
        }
    }
}
