/*
 * Holds one course's lessons for its page, copying them into a bound collection when the view
 * model is constructed.
 */
using Helper;
using Modules;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace XamarinFormsApp.ViewModels
{
    internal class PageViewCourseViewModel: BindableObject
    {
        public ObservableRangeCollection<Lesson> Lesson { get; set; } = new ObservableRangeCollection<Lesson>();

        public PageViewCourseViewModel(Course course)
        {
            // A null course, or a null or empty lesson array, leaves the collection empty instead
            // of throwing.
            if (course != null && course.Lessons != null && course.Lessons.Length > 0)
            {
                Lesson.AddRange(course.Lessons, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }

            LoadCourse = new Command(OnLoadCourse);
        }

        public ICommand LoadCourse { get; }

        private async void OnLoadCourse()
        {
            
        }
    }
}
