/*
 * Stand-in for the Xamarin Community Toolkit, which is not served: Popup with its XAML namespace,
 * ShowPopup and ShowPopupAsync on INavigation, ObservableRangeCollection and XCT.Init. Popups are
 * not drawn; the open ones are kept in Popup.Open, top last, for the phone stand-in to show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement
    {
        static readonly List<Popup> open = new List<Popup>();
        public static IReadOnlyList<Popup> Open => open;

        readonly TaskCompletionSource<object> result = new TaskCompletionSource<object>();
        View content;

        public View Content
        {
            get => content;
            set { content = value; content.Parent = this; }
        }

        [Xamarin.Forms.TypeConverter(typeof(SizeTypeConverter))]
        public Size Size { get; set; }

        public bool IsLightDismissEnabled { get; set; } = true;

        public event EventHandler Opened;

        internal Task<object> Result => result.Task;

        internal void Show()
        {
            open.Add(this);
            Device.BeginInvokeOnMainThread(() => Opened?.Invoke(this, EventArgs.Empty));
        }

        public void Dismiss(object result)
        {
            if (open.Remove(this))
                this.result.TrySetResult(result);
        }

        /// <summary>Back with a light-dismissable popup on top closes it with no result.</summary>
        public static bool BackPressed()
        {
            if (open.Count == 0)
                return false;
            if (open[open.Count - 1].IsLightDismissEnabled)
                open[open.Count - 1].Dismiss(null);
            return true;
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        public static void ShowPopup(this INavigation navigation, Popup popup) => popup.Show();

        public static async Task<T> ShowPopupAsync<T>(this INavigation navigation, Popup popup)
        {
            popup.Show();
            return (T)await popup.Result;
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>Adds the items and raises one change: Reset, or Add with all the new items.</summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            var added = new List<T>(collection);
            int start = Count;
            foreach (var item in added)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Reset
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, start));
        }
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}
