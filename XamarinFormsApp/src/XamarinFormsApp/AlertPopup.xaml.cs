/*
 * Backs a modal popup whose Title and Button properties read and write the markup's label and
 * button text directly, with no copy kept.
 */
using System;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XamarinFormsApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPopup : Popup
    {
        public string Title { get { return label.Text; } set { label.Text = value; } }
        public string Button { get { return button.Text; } set { button.Text = value; } }
        
        public AlertPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the popup with a null result, the only way to close it, because light dismiss is
        /// turned off in the markup.
        /// </summary>
        void Button_Clicked(object sender, EventArgs e) => Dismiss(null);
    }
}
