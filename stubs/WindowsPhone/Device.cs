// Part of the plain stand-in for the Windows Phone platform: the phone itself, a class of the
// stand-in's own (not an SDK type). It launches, deactivates and closes the app, pumps the
// dispatcher on a virtual clock, sends input, answers message boxes and shows what the phone holds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public class Device
    {
        internal static UIElement ElementUnderFinger;
        static readonly Queue<int?> Answers = new Queue<int?>();

        /// <summary>What the phone was asked to open: e-mails, web pages, the store's review.</summary>
        public static List<object> OpenedTasks { get; } = new List<object>();
        /// <summary>Each message box shown, as its caption and text.</summary>
        public static List<string[]> MessageBoxes { get; } = new List<string[]>();
        /// <summary>Exceptions that app code let escape during input or dispatcher work.</summary>
        public static List<Exception> UnhandledExceptions { get; } = new List<Exception>();

        UIElement _manipulated;
        Point _fingerLast;
        string _tombstonedUri;
        IDictionary<string, object> _tombstonedState;

        /// <summary>A phone with nothing pinned, scheduled or opened.</summary>
        public Device()
        {
            Dispatcher.Current.Reset();
            ShellTile.Reset();
            ScheduledActionService.Actions.Clear();
            OpenedTasks.Clear();
            MessageBoxes.Clear();
            UnhandledExceptions.Clear();
            Answers.Clear();
            FocusManager.Focused = null;
            ElementUnderFinger = null;
        }

        internal Application App { get; private set; }
        internal PhoneApplicationFrame Frame { get { return PhoneApplicationFrame.Current; } }
        public PhoneApplicationPage Page { get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; } }
        public IEnumerable<ShellTile> StartTiles { get { return ShellTile.ActiveTiles; } }
        public IEnumerable<Reminder> Reminders { get { return ScheduledActionService.GetActions<Reminder>(); } }

        /// <summary>Starts the app from its Start tile: a new App, Launching, and the frame navigated to the URI.</summary>
        public void Launch<TApp>(string uri = "/MainPage.xaml") where TApp : Application, new()
        {
            Start<TApp>();
            Run(() => PhoneApplicationService.Current.RaiseLaunching());
            Run(() => Frame.Navigate(new Uri(uri, UriKind.Relative)));
            Pump();
        }

        /// <summary>Sends the app to the background: the page is left, then Deactivated; the process is then ended.</summary>
        public void Deactivate()
        {
            var page = Page;
            _tombstonedUri = page.Uri.OriginalString;
            Run(() => page.NavigatedFrom(new NavigationEventArgs { NavigationMode = NavigationMode.New }));
            Run(() => PhoneApplicationService.Current.RaiseDeactivated());
            _tombstonedState = new Dictionary<string, object>(page.State);
            Pump();
        }

        /// <summary>Brings a deactivated app back in a new process: a new App, Activated, and its last page restored with its State.</summary>
        public void Reactivate<TApp>() where TApp : Application, new()
        {
            Start<TApp>();
            Run(() => PhoneApplicationService.Current.RaiseActivated());
            Run(() =>
            {
                var uri = new Uri(_tombstonedUri, UriKind.Relative);
                var page = PhoneApplicationFrame.CreatePage(uri);
                page.State = _tombstonedState;
                Frame.NavigateNow(uri, NavigationMode.Back, page);
            });
            Pump();
        }

        /// <summary>The user leaves the app, as for a task it opened, and comes back while its process is kept: left as Deactivate leaves it, then Activated, and the same page navigated to again.</summary>
        public void SwitchAwayAndBack()
        {
            var page = Page;
            Deactivate();
            Run(() => PhoneApplicationService.Current.RaiseActivated());
            Run(() => page.NavigatedTo(new NavigationEventArgs { NavigationMode = NavigationMode.Back }));
            Pump();
        }

        /// <summary>Closes the app as Back on its first page does: the page is left, then Closing.</summary>
        public void Close()
        {
            var page = Page;
            if (page != null) Run(() => page.NavigatedFrom(new NavigationEventArgs { NavigationMode = NavigationMode.Back }));
            Run(() => PhoneApplicationService.Current.RaiseClosing());
            Pump();
        }

        void Start<TApp>() where TApp : Application, new()
        {
            Dispatcher.Current.Reset();
            FocusManager.Focused = null;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.CreateDirectory("Shared/ShellContent");
            App = new TApp();
        }

        /// <summary>Advances the virtual clock, running queued work, due timers in order and a layout pass after each.</summary>
        public void Pump(int milliseconds = 100)
        {
            var dispatcher = Dispatcher.Current;
            var end = dispatcher.Now + TimeSpan.FromMilliseconds(milliseconds);
            for (var guard = 0; guard < 100000; guard++)
            {
                while (dispatcher.Queue.Count > 0) Run(dispatcher.Queue.Dequeue());
                Run(() => { if (App.RootVisual != null) FrameworkElement.Layout(App.RootVisual, 480, 800); });
                if (dispatcher.Queue.Count > 0) continue;
                var timer = dispatcher.Timers.OrderBy(t => t.Due).FirstOrDefault();
                if (timer == null || timer.Due > end) break;
                if (timer.Due > dispatcher.Now) dispatcher.Now = timer.Due;
                Run(timer.Fire);
            }
            dispatcher.Now = end;
        }

        /// <summary>Runs app code as the phone does: what it lets escape goes to Application.UnhandledException.</summary>
        void Run(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                var e = ex;
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                UnhandledExceptions.Add(e);
                if (App == null || !App.RaiseUnhandledException(e)) throw;
            }
        }

        static void Bubble(UIElement element, Func<UIElement, bool> raise)
        {
            foreach (var e in element.SelfAndAncestors())
                if (raise(e)) return;
        }

        /// <summary>A finger pressed on the element, at a point in the shared coordinates of this layout-less phone.</summary>
        public void Press(UIElement element, Point point = default(Point))
        {
            _manipulated = ElementUnderFinger = element;
            _fingerLast = point;
            var args = new ManipulationStartedEventArgs { ManipulationContainer = element, ManipulationOrigin = point };
            Run(() => Bubble(element, e => { e.RaiseManipulationStarted(args); return args.Handled; }));
            Pump();
        }

        /// <summary>The pressed finger moved over the given element, to the point.</summary>
        public void Move(UIElement over, Point point)
        {
            ElementUnderFinger = over;
            var args = new ManipulationDeltaEventArgs
            {
                ManipulationContainer = _manipulated, ManipulationOrigin = point,
                DeltaManipulation = new ManipulationDelta { Translation = new Point(point.X - _fingerLast.X, point.Y - _fingerLast.Y) },
            };
            _fingerLast = point;
            Run(() => Bubble(_manipulated, e => { e.RaiseManipulationDelta(args); return args.Handled; }));
            Pump();
        }

        /// <summary>The finger is lifted where it last was.</summary>
        public void Release()
        {
            var args = new ManipulationCompletedEventArgs
            {
                ManipulationContainer = _manipulated, ManipulationOrigin = _fingerLast,
            };
            Run(() => Bubble(_manipulated, e => { e.RaiseManipulationCompleted(args); return args.Handled; }));
            ElementUnderFinger = _manipulated = null;
            Pump();
        }

        /// <summary>A tap: press and release, Click on a button, then Tap from the element up. A disabled control takes no input.</summary>
        public void Tap(UIElement element)
        {
            if (element is Control && !((Control)element).IsEnabled) return;
            Press(element);
            Release();
            var button = element as ButtonBase;
            if (button != null) Run(button.OnClick);
            var args = new GestureEventArgs();
            Run(() => Bubble(element, e => { e.RaiseTap(args); return args.Handled; }));
            Pump();
        }

        /// <summary>A double tap: a tap, a second press and release, then DoubleTap from the element up.</summary>
        public void DoubleTap(UIElement element)
        {
            Tap(element);
            Press(element);
            Release();
            var args = new GestureEventArgs();
            Run(() => Bubble(element, e => { e.RaiseDoubleTap(args); return args.Handled; }));
            Pump();
        }

        /// <summary>Taps the app bar button or menu item with that text; a disabled one does nothing.</summary>
        public void ClickAppBar(string text)
        {
            var item = AppBarItems(Page.ApplicationBar).Single(i => i.Text == text);
            if (item.IsEnabled) Run(item.RaiseClick);
            Pump();
        }

        static IEnumerable<ApplicationBarMenuItem> AppBarItems(IApplicationBar bar)
        {
            return bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
        }

        public void Focus(Control control)
        {
            Run(() => control.Focus());
            Pump();
        }

        /// <summary>Types the text into the text box at its caret, replacing the selection, one character at a time.</summary>
        public void Type(TextBox textBox, string text)
        {
            Focus(textBox);
            foreach (var c in text)
                Run(() => Edit(textBox, textBox.SelectionStart, textBox.SelectionLength, c.ToString()));
            Pump();
        }

        /// <summary>Replaces that part of the text box's text, leaves the caret after it and raises TextChanged.</summary>
        static void Edit(TextBox textBox, int start, int length, string insert)
        {
            var newText = textBox.Text.Remove(start, length).Insert(start, insert);
            textBox.Select(start + insert.Length, 0);
            textBox.SetTextAndRaise(newText);
        }

        /// <summary>Presses a key on the focused element; unhandled, Back deletes before the caret in a text box.</summary>
        public void PressKey(Key key)
        {
            var element = FocusManager.Focused as UIElement;
            var args = new KeyEventArgs { Key = key };
            Run(() => Bubble(element, e => { e.RaiseKeyDown(args); return args.Handled; }));
            var textBox = element as TextBox;
            if (!args.Handled && textBox != null && key == Key.Back && (textBox.SelectionStart > 0 || textBox.SelectionLength > 0))
                Run(() =>
                {
                    if (textBox.SelectionLength > 0) Edit(textBox, textBox.SelectionStart, textBox.SelectionLength, string.Empty);
                    else Edit(textBox, textBox.SelectionStart - 1, 1, string.Empty);
                });
            Pump();
        }

        /// <summary>Chooses an item of a list picker.</summary>
        public void Choose(ListPicker picker, int index)
        {
            Run(() => picker.SelectedIndex = index);
            Pump();
        }

        /// <summary>The Back key: the page may cancel it; else the frame goes back, or the app closes on its first page. Returns whether the app closed.</summary>
        public bool Back()
        {
            var args = new CancelEventArgs();
            Run(() => Page.BackKeyPress(args));
            if (args.Cancel) { Pump(); return false; }
            if (Frame.CanGoBack) { Run(Frame.GoBack); Pump(); return false; }
            Close();
            return true;
        }

        /// <summary>The answers to the next message boxes: the index of the button pressed, or null for Back.</summary>
        public void AnswerMessageBoxes(params int?[] answers)
        {
            foreach (var answer in answers) Answers.Enqueue(answer);
        }

        internal static int? AnswerMessageBox(string caption, string text)
        {
            MessageBoxes.Add(new[] { caption, text });
            return Answers.Count > 0 ? Answers.Dequeue() : null;
        }

        /// <summary>The phone's clock passes a reminder's time: its begin time moves back whole days until it is due.</summary>
        public void LetReminderComeDue(string name)
        {
            var reminder = ScheduledActionService.Actions.Single(a => a.Name == name);
            while (reminder.BeginTime > DateTime.Now) reminder.BeginTime = reminder.BeginTime.AddDays(-1);
        }

        /// <summary>The text the screen shows, a line a piece, top to bottom; seven-segment digits read as the digits they light, then the app bar.</summary>
        public string ScreenText()
        {
            var lines = new List<string>();
            var glyphs = new StringBuilder();
            Action flush = () =>
            {
                var run = glyphs.ToString().Trim().Trim(':').Trim();
                if (run.Length > 0) lines.Add(run);
                glyphs.Clear();
            };
            Action<UIElement> read = null;
            read = element =>
            {
                if (element.Visibility != Visibility.Visible || element.Opacity <= 0) return;
                var digit = SevenSegmentDigit(element);
                if (digit != null) { glyphs.Append(digit); return; }
                if (element is Ellipse && glyphs.Length > 0 && char.IsDigit(glyphs[glyphs.Length - 1])) { glyphs.Append(':'); return; }
                string text = null;
                if (element is TextBlock) text = ((TextBlock)element).Text;
                else if (element is TextBox) text = ((TextBox)element).Text;
                else if (element is ContentControl && ((ContentControl)element).Content is string) text = (string)((ContentControl)element).Content;
                if (text != null && text.Length == 1 && glyphs.Length > 0) { glyphs.Append(text); return; }
                if (!string.IsNullOrWhiteSpace(text)) { flush(); lines.Add(text.Trim()); }
                foreach (var child in element.VisualChildren) read(child);
            };
            if (App.RootVisual != null) read(App.RootVisual);
            flush();
            var bar = Page == null ? null : Page.ApplicationBar;
            if (bar != null)
                lines.Add(string.Join(" ", AppBarItems(bar).Select(i => "[" + i.Text + "]")));
            return string.Join(Environment.NewLine, lines);
        }

        static readonly string[] SegmentPatterns = { "1111110", "0110000", "1101101", "1111001", "0110011", "1011011", "1011111", "1110000", "1111111", "1111011" };

        static string SevenSegmentDigit(UIElement element)
        {
            var fe = element as FrameworkElement;
            if (fe == null || fe.NameScope == null || !fe.NameScope.ContainsKey("SegmentA")) return null;
            var pattern = string.Concat("ABCDEFG".Select(s => ((UIElement)fe.NameScope["Segment" + s]).Opacity > 0 ? '1' : '0'));
            var value = Array.IndexOf(SegmentPatterns, pattern);
            return value < 0 ? " " : value.ToString();
        }
    }
}
