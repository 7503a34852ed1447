/*
 * Forwards touch events from the Android view of an element carrying the shared
 * AnimatableButtonEffect to that element's IAnimatableTouch handlers. OnAttached subscribes
 * View_Touch on the native control, or on the container when there is no control. View_Touch maps
 * each motion action to a began, ended or cancelled call. OnDetached removes the same handler from
 * the same view.
 */
using Android.Views;
using System.Linq;
using RaldeVik.Shared.Interface;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ResolutionGroupName(RaldeVik.Shared.Effect.EffectIds.GroupName)]
[assembly: ExportEffect(typeof(RaldeVik.Shared.Droid.Effect.AnimatableButtonEffect), "AnimatableButtonEffect")]
namespace RaldeVik.Shared.Droid.Effect
{
    public class AnimatableButtonEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Layout-only elements have no Control, so the Container is the view that receives
            // touches.
            Android.Views.View view = Control == null ? Container : Control;

            // The handler is attached only when the element's effect list holds the shared effect
            // and a view exists; otherwise touches are never forwarded.
            if (Element.Effects.OfType<RaldeVik.Shared.Effect.AnimatableButtonEffect>().Any() && view != null)
            {
                view.Touch += View_Touch;
            }
        }
        private void View_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {            
            // Elements that do not implement IAnimatableTouch are ignored, so the effect can sit
            // on any element.
            if (!(Element is IAnimatableTouch animatableTouch)) return;

            switch (e.Event.ActionMasked)
            {
                case MotionEventActions.Down:
                    animatableTouch.TouchesBegan();
                    break;
                case MotionEventActions.Up:
                    animatableTouch.TouchesEnded(Element);
                    break;
                // Move is ignored so that dragging within the view does not cancel the press.
                case MotionEventActions.Move:
                    break;
                // Every other action, such as Cancel or a second pointer going down, ends the
                // press as cancelled rather than ended.
                default:
                    animatableTouch.TouchesCancelled();
                    break;
            }
        }

        protected override void OnDetached()
        {
            Android.Views.View view = Control == null ? Container : Control;
            if (view!=null)
            {
                try
                {
                    view.Touch -= View_Touch;
                }
                catch(System.Exception ex)
                {
                    // A failed unsubscribe is only written to the console, so detaching never
                    // throws.
                    System.Console.WriteLine(ex);
                }
            }
        }
    }
}
