/*
 * Two input paths feed one handler. The touch effect added in the constructor calls the
 * IAnimatableTouch methods on press, release and cancel, and the tap gesture recognizer calls
 * OnTapped directly. Press and cancel only change the scale. Release and the gesture both end in
 * OnTapped, which checks IsEnabled before raising Tapped and then running Command.
 */
using System;
using System.Windows.Input;
using RaldeVik.Shared.Effect;
using RaldeVik.Shared.Interface;
using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// A grid that acts as a button: it shrinks while pressed, and a tap raises Tapped and runs
    /// Command. The platform touch effect reports presses; where none runs, a tap gesture does.
    /// </summary>
    public class AnimateGridButton : Grid, IAnimatableTouch
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(AnimateGridButton), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(AnimateGridButton), null);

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

        public event EventHandler Tapped;

        public AnimateGridButton()
        {
            Effects.Add(new AnimatableButtonEffect());
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnTapped();
            GestureRecognizers.Add(tap);
        }

        public void TouchesBegan()
        {
            // Shrinks to 90% over 100 ms. ScaleTo is not awaited, so the call returns at once and
            // the animation runs on its own.
            this.ScaleTo(0.9, 100);
        }

        public void TouchesEnded(Element element)
        {
            // The size is restored before firing, so Tapped and Command run while the grow-back
            // animation is still playing.
            this.ScaleTo(1, 100);
            OnTapped();
        }

        public void TouchesCancelled()
        {
            // A cancelled touch only restores the size and never raises Tapped or runs Command.
            this.ScaleTo(1, 100);
        }

        private void OnTapped()
        {
            // A disabled grid still animates on press, but neither raises Tapped nor runs Command.
            if (!IsEnabled)
            {
                return;
            }
            Tapped?.Invoke(this, EventArgs.Empty);
            // Command only runs when CanExecute accepts the same CommandParameter that Execute
            // then receives.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
