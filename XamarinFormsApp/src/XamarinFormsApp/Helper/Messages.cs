/*
 * The app's message popups: one waiting popup at a time, and alert and error popups that close the
 * waiting popup first and finish when the user dismisses them. The forms without a navigation use
 * the main page's.
 */
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace XamarinFormsApp.Helper
{
    public static class Messages
    {
        private static WaitingPopup waitingPopup;

        private static INavigation MainNavigation => Application.Current.MainPage.Navigation;

        public static void Wait(bool show) => Wait(MainNavigation, show);

        public static void Wait(INavigation navigation, bool show)
        {
            if (show && waitingPopup == null)
            {
                waitingPopup = new WaitingPopup();
                navigation.ShowPopup(waitingPopup);
            }
            else if (!show && waitingPopup != null)
            {
                waitingPopup.Dismiss(null);
                waitingPopup = null;
            }
        }

        public static Task Alert(string text) => Alert(MainNavigation, text);

        public static Task Alert(INavigation navigation, string text)
        {
            Wait(navigation, false);
            return navigation.ShowPopupAsync<object>(new AlertPopup { Title = text });
        }

        public static Task Error(string text) => Error(MainNavigation, text);

        public static Task Error(INavigation navigation, string text) => Alert(navigation, text);
    }
}
