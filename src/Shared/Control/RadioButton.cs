/*
 * A circular ShapeView that works as a radio button: a tap sets IsChecked, and checking a button
 * unchecks every other live button in its group. Groups are static lists of weak references: one
 * default list for buttons with no name, and one list per GroupName in a dictionary. The
 * constructor joins the default list, and OnGroupNameChanged moves a button between lists. When
 * checked, the button shows an inner circle coloured by CheckedColor, runs CheckedCommand if it
 * can execute, and raises CheckChanged with true; unchecking removes the circle and raises
 * CheckChanged with false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using XFShapeView;

namespace RaldeVik.Shared.Control
{
    public class RadioButton : ShapeView
    {
        public static readonly BindableProperty CheckedCommandParameterProperty = BindableProperty.Create("CheckedCommandParameter", typeof(object), typeof(RadioButton), null, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty CheckedCommandProperty = BindableProperty.Create("CheckedCommand", typeof(ICommand), typeof(RadioButton), null, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create("CheckedColor", typeof(Color), typeof(RadioButton), Color.Default, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// The callback runs on any SetValue that changes the value, including updates from
        /// bindings, not only through the IsChecked setter.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(RadioButton), false, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnIsCheckedChanged);

        /// <summary>
        /// On true, it walks the button's group list and sets IsChecked to false on every other
        /// live member. Each one that was checked re-enters this method through the false branch,
        /// which clears its circle and raises its event. Entries whose target has been collected
        /// are skipped here, not removed.
        /// </summary>
        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radioButton = (RadioButton)bindable;
            if ((bool)newValue)
            {
                var groupName = radioButton.GroupName;
                List<WeakReference<RadioButton>> members = null;
                if (string.IsNullOrEmpty(groupName))
                {
                    members = defaultGroup;
                }
                else
                {
                    // The key exists because OnGroupNameChanged created this list when the name
                    // was set.
                    members = radioGroups[groupName];
                }
                foreach (var weak in members)
                {
                    if (weak.TryGetTarget(out var rb) && rb != radioButton)
                    {
                        rb.IsChecked = false;
                    }
                }
                // The others in the group are already unchecked at this point, so the command and
                // CheckChanged handlers see this as the only checked live member.
                radioButton.Content = radioButton._innerCircle;
                if (radioButton.CheckedCommand != null && radioButton.CheckedCommand.CanExecute(radioButton.CheckedCommandParameter))
                {
                    radioButton.CheckedCommand.Execute(radioButton.CheckedCommandParameter);
                }
                radioButton.CheckChanged?.Invoke(radioButton, true);
            }
            else
            {
                radioButton.Content = null;
                radioButton.CheckChanged?.Invoke(radioButton, false);
            }
        }

        public static readonly BindableProperty GroupNameProperty = BindableProperty.Create("GroupName", typeof(string), typeof(RadioButton), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnGroupNameChanged);

        /// <summary>
        /// Static lists are shared by every page and hold weak references, so the buttons of a
        /// closed page can be collected.
        /// </summary>
        private static List<WeakReference<RadioButton>> defaultGroup = new List<WeakReference<RadioButton>>();

        /// <summary>
        /// Keys compare ordinally through the default string comparer; a name's entry is removed
        /// once its last member leaves.
        /// </summary>
        private static Dictionary<string, List<WeakReference<RadioButton>>> radioGroups = new Dictionary<string, List<WeakReference<RadioButton>>>();

        /// <summary>
        /// Adds the button to the group, dropping the entries of buttons already collected.
        /// </summary>
        private static void Join(List<WeakReference<RadioButton>> group, RadioButton radioButton)
        {
            group.RemoveAll(weak => !weak.TryGetTarget(out _));
            group.Add(new WeakReference<RadioButton>(radioButton));
        }

        /// <summary>
        /// Moves the button from its old list to its new one, pruning collected entries from the
        /// old list as it goes. Null and empty names both mean the default group. For example,
        /// going from "A" to "B" removes the button from A, drops A's entry if that list is now
        /// empty, then creates B's list if needed and joins it.
        /// </summary>
        private static void OnGroupNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radioButton = (RadioButton)bindable;
            string oldGroupName = (string)oldValue;
            string groupName = (string)newValue;
            if (string.IsNullOrEmpty(oldGroupName))
            {
                defaultGroup.RemoveAll(weak => !weak.TryGetTarget(out var rb) || rb == radioButton);
            }
            else
            {
                // This is present because the button joined it when the old name was set.
                var members = radioGroups[oldGroupName];
                members.RemoveAll(weak => !weak.TryGetTarget(out var rb) || rb == radioButton);
                if (members.Count == 0)
                {
                    radioGroups.Remove(oldGroupName);
                }
            }
            if (string.IsNullOrEmpty(groupName))
            {
                Join(defaultGroup, radioButton);
            }
            else
            {
                List<WeakReference<RadioButton>> members = null;
                if (radioGroups.ContainsKey(groupName))
                {
                    members = radioGroups[groupName];
                }
                else
                {
                    members = new List<WeakReference<RadioButton>>();
                    radioGroups.Add(groupName, members);
                }
                Join(members, radioButton);
            }
        }
      
        /// <summary>
        /// Raised from OnIsCheckedChanged with the new IsChecked value.
        /// </summary>
        public event EventHandler<bool> CheckChanged;

        public object CheckedCommandParameter
        {
            get => GetValue(CheckedCommandParameterProperty);
            set
            {
                if (Equals(CheckedCommandParameter, value))
                {
                    return;
                }

                this.SetValue(CheckedCommandParameterProperty, value);
                OnPropertyChanged("CheckedCommandParameter");
            }
        }

        public ICommand CheckedCommand
        {
            get => (ICommand)GetValue(CheckedCommandProperty);
            set
            {
                if (Equals(CheckedCommand, value))
                {
                    return;
                }

                this.SetValue(CheckedCommandProperty, value);
                OnPropertyChanged("CheckedCommand");
            }
        }

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set
            {
                if (CheckedColor == value)
                {
                    return;
                }

                this.SetValue(CheckedColorProperty, value);
                OnPropertyChanged("CheckedColor");
            }
        }

        /// <summary>
        /// An equal value returns early, so tapping a checked button or unchecking an unchecked one
        /// does nothing.
        /// </summary>
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set
            {
                if (IsChecked == value)
                {
                    return;
                }

                this.SetValue(IsCheckedProperty, value);
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Null and empty compare as different here, so switching between them still reaches
        /// OnGroupNameChanged.
        /// </summary>
        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set
            {
                if (string.Equals(GroupName,value, StringComparison.Ordinal))
                {
                    return;
                }

                this.SetValue(GroupNameProperty, value);
                OnPropertyChanged("GroupName");
            }
        }

        private TapGestureRecognizer tapRecognizer;

        /// <summary>
        /// Set as Content only while checked; its colour follows CheckedColor through a binding.
        /// </summary>
        private ShapeView _innerCircle;

        /// <summary>
        /// Joining the default list here matters: when GroupName is first set, the old value is
        /// null, so OnGroupNameChanged removes the button from this list.
        /// </summary>
        public RadioButton()
        {
            ShapeType = ShapeType.Circle;
            BorderWidth = 2;
            _innerCircle = new ShapeView { ShapeType = ShapeType.Circle, BorderWidth = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            _innerCircle.SetBinding(ShapeView.ColorProperty, new Binding("CheckedColor", mode: BindingMode.OneWay, source: this));
            tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += OnTapRecognizerTapped;
            GestureRecognizers.Add(tapRecognizer);
            // With no GroupName set, the button is one of the default group.
            Join(defaultGroup, this);
        }

        /// <summary>
        /// The inner diameter is the larger side minus both borders and 4. For a 24 by 24 button
        /// with BorderWidth 2, that is 24 - 4 - 4 = 16.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 || height > 0)
            {
                _innerCircle.HeightRequest = _innerCircle.WidthRequest = Math.Max(width, height) - BorderWidth * 2 - 4;
            }
        }

        /// <summary>
        /// A tap can only check the button; unchecking comes from another member of the group being
        /// checked.
        /// </summary>
        private void OnTapRecognizerTapped(object sender, EventArgs args)
        {
            IsChecked = true;
        }
    }
}
