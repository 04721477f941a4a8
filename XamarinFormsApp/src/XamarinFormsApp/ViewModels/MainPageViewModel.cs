/*
 * Loads the main page's course list when the page appears. It reads the licence key from secure
 * storage, shows the waiting popup, asks the server for the courses and fills the bound
 * collection. The static NeedReload flag gates this work, so it repeats on each appearance until a
 * load succeeds.
 */
using Helper;
using Modules;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinFormsApp.Helper;

namespace XamarinFormsApp.ViewModels
{
    internal class MainPageViewModel:BindableObject
    {
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Shared by every instance; set to false only after a successful load, so later
        /// appearances keep the existing list.
        /// </summary>
        public static bool NeedReload { get; set; } = true;

        public MainPageViewModel()
        {
            PageAppearingCommand = new Command(PageAppearing);
        }

        public ObservableRangeCollection<Course> Course { get; set; } = new ObservableRangeCollection<Course>();

        public ICommand PageAppearingCommand { get; }

        /// <summary>
        /// Async void because the command invokes it, so no caller awaits its completion.
        /// </summary>
        private async void PageAppearing()
        {
            if (NeedReload)
            {
                // Cleared before the key check, so a missing key leaves the list empty.
                Course.Clear();
                string license = await SecureStorage.GetAsync("licenses");

                if (string.IsNullOrEmpty(license))
                {
                    return;
                }

                Messages.Wait(true);
                CoursesResult coursesResult = await Web.GetCourses(cancellationTokenSource.Token, license);
                
                // Server errors are checked before exceptions; either one ends the load with
                // NeedReload still true, so the next appearance retries.
                if (coursesResult.Error != null)
                {
                    await Messages.Error(coursesResult.Error);
                    return;
                }
                if (coursesResult.Exception != null)
                {
                    await Messages.Error(coursesResult.Exception.Message);
                    return;
                }

                // A null or empty course array adds nothing but still counts as a successful load.
                if (coursesResult.Courses != null && coursesResult.Courses.Length > 0)
                {
                    Course.AddRange(coursesResult.Courses, NotifyCollectionChangedAction.Add);
                }
                Messages.Wait(false);
                NeedReload = false;
            }
        }
    }
}
