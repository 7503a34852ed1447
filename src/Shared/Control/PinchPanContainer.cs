using System;
using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    public partial class PinchPanContainer : ContentView
    {
        /// <summary>
        /// Translation saved when the last pinch completed. Each new pinch starts from it, and it
        /// changes only on Completed.
        /// </summary>
        private double xOffset;
        private double yOffset;

        private double currentScale = 1;
        private double startScale = 1;

        public PinchPanContainer()
        {
            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += PinchGesture_PinchUpdated;
            GestureRecognizers.Add(pinchGesture);
            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        private void PinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                // Store the current scale factor applied to the wrapped user interface element,
                // and zero the anchor of the wrapped element.
                startScale = Content.Scale;
                // With a top-left anchor, scaling grows right and down, and the translation below
                // moves the pinch point back under the fingers.
                Content.AnchorX = 0;
                Content.AnchorY = 0;

            }
            if (e.Status == GestureStatus.Running)
            {
                // Calculate the scale factor to be applied.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
                // so get the X pixel coordinate.
                double renderedX = Content.X + xOffset;
                // Converts ScaleOrigin into a fraction of the content's unscaled size. Width 400,
                // content width 400, startScale 2, offset -200, origin 0.5: deltaX -0.5,
                // deltaWidth 0.5, originX 0.5.
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
                // so get the Y pixel coordinate.
                double renderedY = Content.Y + yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // Calculate the transformed element pixel coordinates.
                double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // Apply translation based on the change in origin.
                Content.TranslationX = Shared.Service.Extensions.Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                Content.TranslationY = Shared.Service.Extensions.Clamp(targetY, -Content.Height * (currentScale - 1), 0);

                // Apply scale factor
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // Store the translation delta's of the wrapped user interface element.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
