// Replaces ZXing.Net.Mobile's MobileBarcodeScanningOptions and CameraResolution: what a scanner
// looks for, and how often it looks.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

        /// <summary>
        /// The formats decoded; null or empty for all.
        /// </summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }

        /// <summary>
        /// Frames arriving sooner than this after scanning starts are not decoded.
        /// </summary>
        public int InitialDelayBeforeAnalyzingFrames { get; set; } = 300;

        /// <summary>
        /// Frames arriving sooner than this after a result are not decoded.
        /// </summary>
        public int DelayBetweenContinuousScans { get; set; } = 1000;

        /// <summary>
        /// Picks the camera's preview size from those the camera offers (the platform calls it).
        /// </summary>
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }

    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
