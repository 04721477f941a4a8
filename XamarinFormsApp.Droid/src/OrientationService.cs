/*
 * Turns the screen through the activity's requested orientation.
 */
using Android.Content.PM;
using Xamarin.Forms;

[assembly: Dependency(typeof(XamarinFormsApp.Droid.OrientationService))]

namespace XamarinFormsApp.Droid
{
    public class OrientationService : IOrientationService
    {
        public void Landscape() => MainActivity.Instance.RequestedOrientation = ScreenOrientation.Landscape;

        public void Portrait() => MainActivity.Instance.RequestedOrientation = ScreenOrientation.Portrait;
    }
}
