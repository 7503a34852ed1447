/*
 * A press runs through guarded steps. TouchesBegan saves the current Color and switches to the
 * pressed look, Release restores it, and OnTapped raises Tapped and runs Command. IsPressing is
 * the flag shared between them: it pairs one begin with one release, and _releasedColor holds the
 * colour to restore in between. The tap gesture calls OnTapped directly and skips the pressed
 * look. AutoCornerRadius is applied on every size allocation.
 */
using System;
using System.Windows.Input;
using RaldeVik.Shared.Effect;
using RaldeVik.Shared.Interface;
using Xamarin.Forms;
using XFShapeView;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// A shape that acts as a button: while pressed it takes PressColor (when set), shrinks to
    /// ScaleFactor and reports IsPressing; a tap raises Tapped and runs Command, unless disabled.
    /// The platform touch effect reports presses; where none runs, a tap gesture does.
    /// </summary>
    public class ColorChangableButton : ShapeView, IAnimatableTouch
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ColorChangableButton), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(ColorChangableButton), null);
        public static readonly BindableProperty PressColorProperty = BindableProperty.Create("PressColor", typeof(Color), typeof(ColorChangableButton), Color.Default);
        public static readonly BindableProperty ScaleFactorProperty = BindableProperty.Create("ScaleFactor", typeof(double), typeof(ColorChangableButton), 1d);
        public static readonly BindableProperty AutoCornerRadiusProperty = BindableProperty.Create("AutoCornerRadius", typeof(bool), typeof(ColorChangableButton), false);
        /// <summary>
        /// Settable only through the private key, so bindings can observe the press state but
        /// cannot drive it.
        /// </summary>
        private static readonly BindablePropertyKey IsPressingPropertyKey = BindableProperty.CreateReadOnly("IsPressing", typeof(bool), typeof(ColorChangableButton), false);
        public static readonly BindableProperty IsPressingProperty = IsPressingPropertyKey.BindableProperty;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public Color PressColor
        {
            get => (Color)GetValue(PressColorProperty);
            set => SetValue(PressColorProperty, value);
        }

        /// <summary>
        /// The scale while pressed; 1 keeps the size.
        /// </summary>
        public double ScaleFactor
        {
            get => (double)GetValue(ScaleFactorProperty);
            set => SetValue(ScaleFactorProperty, value);
        }

        /// <summary>
        /// Rounds the ends: the corner radius follows half the height.
        /// </summary>
        public bool AutoCornerRadius
        {
            get => (bool)GetValue(AutoCornerRadiusProperty);
            set => SetValue(AutoCornerRadiusProperty, value);
        }

        public bool IsPressing
        {
            get => (bool)GetValue(IsPressingProperty);
            private set => SetValue(IsPressingPropertyKey, value);
        }

        public event EventHandler Tapped;

        /// <summary>
        /// Colour saved when a press begins; it only holds a meaningful value while IsPressing is
        /// true.
        /// </summary>
        private Color _releasedColor;

        public ColorChangableButton()
        {
            Effects.Add(new AnimatableButtonEffect());
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnTapped();
            GestureRecognizers.Add(tap);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero height is skipped so a control that has not been laid out keeps its radius; a
            // height of 48 gives a radius of 24.
            if (AutoCornerRadius && height > 0)
            {
                CornerRadius = (float)(height / 2);
            }
            base.OnSizeAllocated(width, height);
        }

        public void TouchesBegan()
        {
            // A second begin while pressed is ignored; otherwise _releasedColor would capture
            // PressColor and the original colour could not be restored.
            if (!IsEnabled || IsPressing)
            {
                return;
            }
            IsPressing = true;
            _releasedColor = Color;
            // Color.Default means no press colour was given, so the shape keeps its own colour
            // while pressed.
            if (PressColor != Color.Default)
            {
                Color = PressColor;
            }
            // With the default ScaleFactor of 1 this animates to the same size, so nothing visibly
            // shrinks.
            this.ScaleTo(ScaleFactor, 100);
        }

        public void TouchesEnded(Element element)
        {
            // Release runs before OnTapped, so the normal look is back even if a Tapped handler or
            // Command throws.
            Release();
            OnTapped();
        }

        public void TouchesCancelled()
        {
            Release();
        }

        private void Release()
        {
            // A cancel after an end, or a release with no press, would otherwise write a stale
            // _releasedColor back.
            if (!IsPressing)
            {
                return;
            }
            IsPressing = false;
            Color = _releasedColor;
            this.ScaleTo(1, 100);
        }

        private void OnTapped()
        {
            // Unlike TouchesBegan, this does not check IsPressing, so a tap gesture fires even
            // without a recorded press.
            if (!IsEnabled)
            {
                return;
            }
            Tapped?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
