/*
 * Runs a popup page whose feedback editor fakes a placeholder: gray default text is cleared to
 * black on focus and restored when left blank on unfocus. The constructor also adds a switch
 * effect and sets the rules label.
 */
using System;
using System.Collections.Generic;
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusSettingPage : CustomPopupPage
    {
        AbacusSettingPageViewModel _vm;
        /// <summary>
        /// The placeholder is stored as real editor text, so both focus handlers compare against it
        /// to tell it apart from user input.
        /// </summary>
        private string _defaultText = "反馈意见(最多可输入300字)";
        List<long> touchIds = new List<long>();
        public AbacusSettingPage()
        {
            InitializeComponent();
            _pushSwitch.Effects.Add(Effect.Resolve(RaldeVik.Shared.Effect.EffectIds.ChangeColorSwitchEffect));

            _feedbackEditor.Text = _defaultText;
            _feedbackEditor.TextColor = Color.Gray;
            _ruleLabel.Text = "积分规则";
            HasKeyboardOffset = false;
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast leaves _vm null when the binding context is another type.
            _vm = (BindingContext as AbacusSettingPageViewModel);
        }


        private void FeedbackEditor_Focused(object sender, FocusEventArgs e)
        {
            if (_feedbackEditor.Text.Trim().Equals(_defaultText))
            {
                _feedbackEditor.Text = "";
                _feedbackEditor.TextColor = Color.Black;
            }
        }

        private void FeedbackEditor_Unfocused(object sender, FocusEventArgs e)
        {
            // Whitespace-only input counts as empty and gets the placeholder back.
            if (_feedbackEditor.Text.Trim().Equals(""))
            {
                _feedbackEditor.Text = _defaultText;
                _feedbackEditor.TextColor = Color.Gray;
            }
        }
    }
}
