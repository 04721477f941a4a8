/*
 * Lists the licensed courses. Each appearance runs the view model's load command; tapping a course
 * opens its lessons and the add button opens the serial page.
 */
using System;
using Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinFormsApp.Pages;
using XamarinFormsApp.ViewModels;

namespace XamarinFormsApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            var viewModel = new MainPageViewModel();
            BindingContext = viewModel;
            Appearing += (s, e) => viewModel.PageAppearingCommand.Execute(null);
        }

        private void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Course course)
                Navigation.PushAsync(new PageViewCourse(course));
        }

        private void OnTappedAdd(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PageAddCourse());
        }
    }
}
