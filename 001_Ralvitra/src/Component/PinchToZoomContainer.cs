using System;
using Ralvitra.Extensions;
using Xamarin.Forms;

namespace Ralvitra.Component
{
    /// <summary>
    /// Holds one view and scales it with a two-finger pinch, around the point between the fingers.
    /// The scale stays between 1 and MaxScale, and the content is kept inside the container.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        private double currentScale = 1;
        private double startScale = 1;
        private double xOffset;
        private double yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        /// <summary>
        /// The largest zoom a pinch can reach.
        /// </summary>
        public double MaxScale { get; set; } = 4;

        /// <summary>
        /// Started: remember the scale. Running: scale by the pinch's ratio and move the content
        /// so the pinch origin stays under the fingers. Completed: keep the offsets for the next
        /// pinch.
        /// </summary>
        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;

                case GestureStatus.Running:
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = currentScale.Clamp(1, MaxScale);

                    // Before the first layout there are no sizes to place the content by.
                    if (Width <= 0 || Height <= 0 || Content.Width <= 0 || Content.Height <= 0)
                    {
                        Content.Scale = currentScale;
                        break;
                    }

                    // The origin is given as a fraction of the content's size; turn it into a
                    // point of the unscaled content.
                    double renderedX = Content.X + xOffset;
                    double deltaX = renderedX / Width;
                    double deltaWidth = Width / (Content.Width * startScale);
                    double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    double renderedY = Content.Y + yOffset;
                    double deltaY = renderedY / Height;
                    double deltaHeight = Height / (Content.Height * startScale);
                    double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                    double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                    Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                    Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);
                    Content.Scale = currentScale;
                    break;

                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }
    }
}
