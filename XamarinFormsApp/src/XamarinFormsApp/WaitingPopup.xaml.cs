/*
 * Code-behind that builds the waiting popup declared in its XAML.
 */
using Xamarin.CommunityToolkit.UI.Views;

namespace XamarinFormsApp
{
	public partial class WaitingPopup : Popup
	{
		public WaitingPopup()
		{
			InitializeComponent();
		}
	}
}
