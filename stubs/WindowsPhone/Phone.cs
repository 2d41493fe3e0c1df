// A plain stand-in for the Windows Phone platform's Microsoft.Phone assemblies (pages, frame,
// navigation, application bar, shell tiles, scheduler, tasks), the Windows Phone Toolkit's
// ListPicker and XNA's Guide message box. Phone services keep the phone's state in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; }
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public bool CanGoBack { get { return _frame.CanGoBack; } }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1 }
    public enum PageOrientation { Portrait = 1 }

    public class PhoneApplicationPage : UserControl
    {
        public IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        internal Uri Uri;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>Navigation is queued on the dispatcher, as on the phone; a newer request replaces one not yet carried out.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Current;
        readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();
        Action _pending;

        public PhoneApplicationFrame() { Current = this; }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack { get { return _backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            // Returns true even when the page cannot be made; the exception from CreatePage
            // surfaces later, when the dispatcher runs the queued step, and NavigationFailed is
            // never raised in this stub.
            Queue(() => NavigateNow(source, NavigationMode.New, CreatePage(source)));
            return true;
        }

        public void GoBack()
        {
            Queue(() => { var page = _backStack.Pop(); NavigateNow(page.Uri, NavigationMode.Back, page); });
        }

        void Queue(Action navigation)
        {
            if (_pending == null)
                Dispatcher.BeginInvoke(() => { var run = _pending; _pending = null; run(); });
            _pending = navigation;
        }

        internal void NavigateNow(Uri uri, NavigationMode mode, PhoneApplicationPage page)
        {
            var old = Content as PhoneApplicationPage;
            if (old != null)
            {
                var navigating = new NavigatingCancelEventArgs();
                old.NavigatingFrom(navigating);
                if (navigating.Cancel) return;
                old.NavigatedFrom(new NavigationEventArgs { NavigationMode = mode });
                if (mode == NavigationMode.New) _backStack.Push(old);
            }
            page.Uri = uri;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext { QueryString = ParseQuery(uri) };
            Content = page;
            var e = new NavigationEventArgs { NavigationMode = mode };
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
        }

        /// <summary>Makes the page whose XAML is the URI's path.</summary>
        internal static PhoneApplicationPage CreatePage(Uri uri)
        {
            var path = uri.OriginalString.Split('?')[0].TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new InvalidOperationException("No page at " + uri);
                var cls = (string)XDocument.Load(stream).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(cls));
            }
        }

        static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            var parts = uri.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length == 2)
                foreach (var pair in parts[1].Split('&').Where(p => p.Length > 0))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
                }
            return query;
        }
    }

    public class ListPickerItem : ContentControl { }

    public class ListPicker : ItemsControl
    {
        int _selectedIndex = -1;
        public object Header { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The event args carry no added or removed items, whereas the toolkit's ListPicker
                // fills both.
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Disabled = 1 }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.AttachedValues["SystemTray.IsVisible"] = isVisible; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>The Start screen: the app's own tile first, then the pinned ones.</summary>
    public sealed class ShellTile
    {
        internal static readonly List<ShellTile> Tiles = new List<ShellTile>();

        internal static void Reset()
        {
            Tiles.Clear();
            Tiles.Add(new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) });
        }

        public static IEnumerable<ShellTile> ActiveTiles { get { return Tiles.ToList(); } }
        public Uri NavigationUri { get; private set; }
        public ShellTileData Data { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("Tiles can only be created when the application is in the foreground, and only once for a URI");
            Tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
        }

        public void Update(ShellTileData data) { Data = data; }

        public void Delete()
        {
            if (this == Tiles[0] || !Tiles.Remove(this)) throw new InvalidOperationException("This tile cannot be deleted");
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public enum RecurrenceInterval { None, Daily }

    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) { Name = name; }
        public string Name { get; private set; }
        public DateTime BeginTime { get; set; }
        public bool IsScheduled { get; internal set; }
        internal ScheduledAction Copy() { return (ScheduledAction)MemberwiseClone(); }
    }

    public abstract class ScheduledNotification : ScheduledAction
    {
        protected ScheduledNotification(string name) : base(name) { }
        public string Title { get; set; }
        public string Content { get; set; }
        public RecurrenceInterval RecurrenceType { get; set; }
    }

    public sealed class Reminder : ScheduledNotification
    {
        public Reminder(string name) : base(name) { }
        public Uri NavigationUri { get; set; }
    }

    /// <summary>The phone's scheduler: the app gets copies of what it holds, as from the OS.</summary>
    public static class ScheduledActionService
    {
        internal static readonly List<ScheduledAction> Actions = new List<ScheduledAction>();

        public static void Add(ScheduledAction action)
        {
            // BeginTime is not checked here, whereas the phone rejects a reminder whose BeginTime
            // is not later than now.
            if (Find(action.Name) != null) throw new InvalidOperationException("BNS Error: The action's name already exists");
            var copy = action.Copy();
            copy.IsScheduled = true;
            Actions.Add(copy);
        }

        public static ScheduledAction Find(string name)
        {
            var action = Actions.FirstOrDefault(a => a.Name == name);
            return action == null ? null : action.Copy();
        }

        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction
        {
            return Actions.OfType<T>().Select(a => (T)a.Copy()).ToList();
        }

        public static void Remove(string name)
        {
            if (Actions.RemoveAll(a => a.Name == name) == 0) throw new InvalidOperationException("BNS Error: The action does not exist");
        }

        public static void Replace(ScheduledAction action)
        {
            Remove(action.Name);
            Add(action);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>The tasks record what the phone was asked to open.</summary>
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Each task's Show only records the request; the app keeps running and Deactivated is not
        /// raised, whereas on the phone the task takes over and the app is deactivated.
        /// </summary>
        public void Show() { WindowsPhone.Device.OpenedTasks.Add(this); }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { WindowsPhone.Device.OpenedTasks.Add(this); }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() { WindowsPhone.Device.OpenedTasks.Add(this); }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None }

    public static class Guide
    {
        class Result : IAsyncResult
        {
            public int? Answer;
            public object AsyncState { get; set; }
            /// <summary>
            /// Gives null rather than a wait handle, so code that waits on it gets no handle from
            /// this stub.
            /// </summary>
            public System.Threading.WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        /// <summary>Takes the answer the device was told to give: a button index, or none (Back).</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            // The button labels, focusButton and icon are ignored, and no box is shown.
            var result = new Result { Answer = WindowsPhone.Device.AnswerMessageBox(title, text), AsyncState = state };
            // The callback runs before BeginShowMessageBox returns, whereas on the phone it runs
            // only after the user answers.
            if (callback != null) callback(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result) { return ((Result)result).Answer; }
    }
}
