/*
 * Colours a native SwitchCompat from attached properties that ChangeColorEffect reads off the
 * element. The track gets a two-state tint list, checked or otherwise. The thumb keeps its own
 * drawable, is tinted from a hex string, or is replaced by a named drawable. Everything is set
 * once in OnAttached, and OnDetached leaves the colours in place.
 */
using AndroidX.AppCompat.Widget;
using Android.Content.Res;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RaldeVik.Shared.Effect;
using Color = Android.Graphics.Color;
using PorterDuff = Android.Graphics.PorterDuff;
using Application = Android.App.Application;

[assembly: ExportEffect(typeof(RaldeVik.Shared.Droid.Effects.ChangeColorSwitchEffect), "ChangeColorSwitchEffect")]
namespace RaldeVik.Shared.Droid.Effects
{
    public class ChangeColorSwitchEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Nothing is changed unless the element also carries the shared
            // ChangeColorSwitchEffect.
            if (Element.Effects.OfType<RaldeVik.Shared.Effect.ChangeColorSwitchEffect>().Any())
            {
                var trueColor = ChangeColorEffect.GetTrueColor(Element);
                var falseColor = ChangeColorEffect.GetFalseColor(Element);
                var thumbBackground = ChangeColorEffect.GetThumbBackground(Element);

                var nativeControl = Control as SwitchCompat;

                // Android takes the first state spec that matches, so the checked spec must come
                // first; the empty spec matches any state and supplies falseColor whenever the
                // switch is unchecked.
                nativeControl.TrackTintList = new ColorStateList(new int[][]{
                                                        new int[] { Android.Resource.Attribute.StateChecked},
                                                        new int[] { },
                                                    },new int[] {
                                                        trueColor.ToAndroid(),
                                                        falseColor.ToAndroid()
                                                    }
                                                    );

                if (thumbBackground == null)
                {

                    // Multiplying by white leaves each pixel as it is, so with no thumb setting
                    // the drawable keeps its own colours.
                    nativeControl.ThumbDrawable.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);
                }
                else
                {
                    // A value starting with "#" is read as a colour and tints the existing thumb;
                    // any other value is treated as a drawable name.
                    if (thumbBackground.StartsWith("#"))
                    {
                        nativeControl.ThumbDrawable.SetColorFilter(Xamarin.Forms.Color.FromHex(thumbBackground).ToAndroid(), PorterDuff.Mode.Multiply);
                    }
                    else
                    {
                        // The name is passed to ResourceManager.GetDrawableByName, and the id it
                        // returns is loaded as the new thumb drawable.
                        nativeControl.ThumbDrawable = Application.Context.GetDrawable(ResourceManager.GetDrawableByName(thumbBackground));
                    }
                }
            }
        }

        protected override void OnDetached()
        {

        }
    }
}
