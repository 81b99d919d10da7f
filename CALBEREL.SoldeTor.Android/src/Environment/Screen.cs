/*
 * Reads the default display's density and its size in density-independent units once, at
 * construction, and returns those stored values unchanged afterwards.
 */
using System;
using Android.Util;
using Android.Views;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class Screen : CALBEREL.SoldeTor.Environment.Screen
    {
        private double scale;
        private Xamarin.Forms.Size size;

        public Screen(IWindowManager windowManager)
        {
            using (var displayMetrics = new DisplayMetrics())
            {
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);
                scale = displayMetrics.Density;
                // Pixels are divided by density to get device-independent units; for example, 1080
                // by 2340 pixels at density 2.625 gives about 411 by 891.
                size = new Xamarin.Forms.Size((double)(displayMetrics.WidthPixels / displayMetrics.Density), (double)(displayMetrics.HeightPixels / displayMetrics.Density));
            }
               
        }

        public override double Scale
        {
            get
            {
                return scale;
            }
        }

        public override Xamarin.Forms.Size Size
        {
            get
            {
                return size;
            }
        }
    }
}
