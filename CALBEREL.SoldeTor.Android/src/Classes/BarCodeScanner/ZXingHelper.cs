/*
 * Chooses a camera resolution for scanning by walking the offered resolutions and keeping one only
 * when it improves both the aspect-ratio fit and the height closeness to the display. It then
 * raises ToleranceIdentified with the relative ratio gap of the pick. The assembly attribute
 * registers the class with the Xamarin.Forms DependencyService under IZXingHelper.
 */
using CALBEREL.SoldeTor.BarCodeScanner;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using ZXing.Mobile;

[assembly: Xamarin.Forms.Dependency(typeof(CALBEREL.SoldeTor.Android.Classes.BarCodeScanner.ZXingHelper))]

namespace CALBEREL.SoldeTor.Android.Classes.BarCodeScanner
{
    public class ZXingHelper : IZXingHelper
    {


        public CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions)
        {
            CameraResolution result = null;

            var displayRatio = ((double)DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width);
            var resolutionDifference = double.MaxValue;
            var dispHeight = DeviceDisplay.MainDisplayInfo.Height;
            var resHeightDifference = double.MaxValue;

            foreach (var res in availableResolutions)
            {
                // A candidate that beats the best ratio gap tightens resolutionDifference even
                // when its height then loses, so later entries must beat that tighter gap. The
                // camera ratio is width over height and the display ratio is height over width: a
                // 1080x2340 display gives 2.167, and a 1920x1080 mode gives 1.778, a gap of 0.389
                // and a height gap of 1260.
                if ((Math.Abs(res.Width / (double)res.Height - displayRatio)) < resolutionDifference)
                {
                    resolutionDifference = (Math.Abs(res.Width / (double)res.Height - displayRatio));

                    if ((Math.Abs(res.Height - dispHeight)) < resHeightDifference)
                    {
                        resHeightDifference = (Math.Abs(res.Height - dispHeight));
                        result = res;
                    }
                }
            }
            // An empty list leaves result null, so no event is raised and null is returned. For
            // the 1920x1080 pick, Tolerance is (2.167 - 1.778) / 2.167, about 0.18.
            if (result != null)
            {
                ToleranceIdentified?.Invoke(this, new ToleranceEventArgs()
                {
                    Tolerance = ((displayRatio - (result.Width / (double)result.Height)) / displayRatio)
                });
            }
            return result;
        }



        #region Events
        public event EventHandler ToleranceIdentified;
        #endregion
    }
}
