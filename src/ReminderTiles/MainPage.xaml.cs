/*
 * Hosts the main editing page: a row of six tile thumbnails, a clock, an info line about the next
 * reminder, and a TileEditor control that this page serves as its ITileEditorSite. The constructor
 * wires buttons and thumbnails to editor actions and hooks model change delegates. After the first
 * layout pass, a color chooser panel and a reminder panel are added, and once both have measured,
 * the page counts as initialized and raises Ready. Until then CallTileEditor drops editor actions,
 * the back key is not forwarded and no tile index is saved. A 200 ms timer drives clock and
 * reminder updates once per changed second, and the editor shows or hides the panels through the
 * site properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ReminderTiles
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class MainPage : PhoneApplicationPage, ITileEditorSite
    {
        /// <summary>
        /// Read from the application bar by key in the constructor; PinButton is kept so its icon
        /// and text can be switched when the pin state changes.
        /// </summary>
        readonly ApplicationBarIconButton PinButton;
        readonly ApplicationBarIconButton TileColorButton;
        readonly ApplicationBarMenuItem SettingsMenuItem, HelpMenuItem;

        /// <summary>
        /// The position in this array matches ReminderTile.Index; the constructor and
        /// TheTileEditor_TileChanged look up thumbnails by that index.
        /// </summary>
        TileThumbnail[] _thumbnails;
        /// <summary>
        /// Set once by CheckIsUiInitialized when both panels have loaded; it gates CallTileEditor,
        /// forwarding of the back key and saving of the tile index.
        /// </summary>
        bool _isUiInitialized;
        PanelInfo<ColorChooserPanel> _colorChooserPanelInfo;
        PanelInfo<ReminderPanel> _reminderPanelInfo;
        /// <summary>
        /// Holds every panel created by LoadPanel, so ShowPanel can hide whichever one is currently
        /// shown.
        /// </summary>
        List<PanelInfo> _allPanels = new List<PanelInfo>();

        public event EventHandler Ready;

        bool _isFirstLayoutComplete;
        /// <summary>
        /// Set in OnNavigatingFrom so AnimatePanel builds no storyboard while the page is leaving;
        /// cleared again in OnNavigatedTo.
        /// </summary>
        bool _isNavigatingAway;
        DispatcherTimer _tickTimer;
        /// <summary>
        /// Time of the last per-second update; the timer compares against it so each second is
        /// handled once.
        /// </summary>
        TimeSpan _lastEverySecondUpdateTimeHMS;
        Model.Events _modelEvents;
        /// <summary>
        /// Reminder line returned by Model.Current.UpdateReminders; null hides the info text and
        /// makes its tap do nothing.
        /// </summary>
        ReminderLine _infoReminderLine;
        /// <summary>
        /// Thumbnail currently marked as selected, so its mark can be cleared when the editor
        /// switches tiles.
        /// </summary>
        TileThumbnail _selectedThumbnail;

        public MainPage()
        {
            InitializeComponent();

            _thumbnails = new TileThumbnail[]
            {
                Thumbnail0,
                Thumbnail1,
                Thumbnail2,
                Thumbnail3,
                Thumbnail4,
                Thumbnail5,
            };

            var appBarButtonDictionary = ApplicationBar.GetButtons();
            PinButton = appBarButtonDictionary["pin tile"];
            PinButton.Click += PinButton_Click;
            TileColorButton = appBarButtonDictionary["tile color"];
            TileColorButton.Click += delegate { CallTileEditor(te => te.ToggleTileColorChooserPanel()); };

            var appBarMenuItemDictionary = ApplicationBar.GetMenuItems();
            SettingsMenuItem = appBarMenuItemDictionary["settings"];
            SettingsMenuItem.Click += delegate { this.NavigateToPage("/SettingsPage.xaml"); };
            HelpMenuItem = appBarMenuItemDictionary["help"];
            HelpMenuItem.Click += delegate { this.NavigateToPage("/HelpPage.xaml"); };

            // LayoutUpdated fires on every layout pass; the flag limits OnFirstLayoutComplete to
            // the first one, which defers panel creation until the page has been laid out.
            LayoutUpdated += delegate
            {
                if (!_isFirstLayoutComplete)
                {
                    OnFirstLayoutComplete();
                    _isFirstLayoutComplete = true;
                }
            };

            MoveLineUpButton.Click += delegate { CallTileEditor(te => te.MoveSelectedLineUp()); };
            MoveLineDownButton.Click += delegate { CallTileEditor(te => te.MoveSelectedLineDown()); };
            DeleteLineButton.Click += delegate { CallTileEditor(te => te.DeleteSelectedLine()); };
            LineColorChooserButton.Click += delegate { CallTileEditor(te => te.ToggleLineColorChooserPanel()); };
            ReminderSettingsButton.Click += delegate { CallTileEditor(te => te.ToggleReminderSettingsPanel()); };
            // Only flips the setting; the seconds display is changed by
            // UpdateSecondsDisplayVisibility, which is hooked to
            // CurrentTimeClockShowsSecondsChanged below.
            CurrentTimeClock.Tap += delegate { Model.Current.CurrentTimeClockShowsSeconds = !Model.Current.CurrentTimeClockShowsSeconds; };
            InfoTextBlock.Tap += InfoTextBlock_Tap;

            foreach (TileThumbnail thumbnail in _thumbnails)
            {
                thumbnail.ManipulationStarted += TileThumbnail_ManipulationStarted;
                thumbnail.ManipulationDelta += TileThumbnail_ManipulationDelta;
                thumbnail.DoubleTap += TileThumbnail_DoubleTap;
            }

            // Taps on empty areas end editing without force, unlike the forced stop when leaving
            // the page.
            BlankButton.Tap += delegate { CallTileEditor(te => te.StopEditing(force: false)); };
            BackgroundTapTarget.Tap += delegate { CallTileEditor(te => te.StopEditing(force: false)); };

            // Ticks five times a second, but PerformEverySecondUpdate runs only when the second
            // has changed, so the clock trails the real change by at most one interval.
            _tickTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
            _tickTimer.Tick += _tickTimer_Tick;

            TheTileEditor.Initialize(this);
            TheTileEditor.TileChanged += TheTileEditor_TileChanged;
            TheTileEditor.LineSelectionChanged += delegate { UpdateUiBasedOnLineSelection(); };

            // Each model tile is bound to the thumbnail at its Index, so tile indexes must fall
            // within the six array slots.
            foreach (ReminderTile tile in Model.Current.Tiles)
                _thumbnails[tile.Index].Tile = tile;

            _modelEvents = Model.Current.GetEvents();

            UpdateSecondsDisplayVisibility();
            // Plain assignment, so this is the only handler the page attaches to that delegate
            // field.
            _modelEvents.CurrentTimeClockShowsSecondsChanged = UpdateSecondsDisplayVisibility;

            Util.NowAndWhen(delegate { CurrentTimeClock.TimeFormat = Model.Current.TimeFormat; }, ref _modelEvents.TimeFormatChanged);
            Util.NowAndWhen(UpdateDoubleSidedDisplay, ref _modelEvents.AreTilesDoubleSidedChanged);
            _modelEvents.IsPinnedChanged = _modelEvents_IsPinnedChanged;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            _isNavigatingAway = false;
            base.OnNavigatedTo(e);

            _tickTimer.Start();

            // Order of preference: the index saved in page State by OnNavigatedFrom, then a "Tile"
            // query parameter, then 0. For example "?Tile=abc" or "?Tile=-1" both fall back to
            // tile 0.
            int tileIndex;
            object tile;

            if (State.TryGetValue("Tile", out tile))
            {
                tileIndex = (int)tile;
            }
            else
            {
                string tileParameter;

                if (!NavigationContext.QueryString.TryGetValue("Tile", out tileParameter) ||
                    !int.TryParse(tileParameter, NumberStyles.Number, CultureInfo.InvariantCulture, out tileIndex) ||
                    tileIndex < 0 || tileIndex >= Model.Current.TileCount)
                {
                    tileIndex = 0;
                }
            }

            TheTileEditor.Tile = Model.Current.GetTile(tileIndex);

            Model.Current.UpdateShellTiles();

            // Refreshes the clock and reminders at once instead of waiting for the first changed
            // second.
            PerformEverySecondUpdate(DateTime.Now);
            UpdateUiBasedOnLineSelection();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Marks the page as leaving, so any panel animation requested from now on skips the
            // storyboard.
            _isNavigatingAway = true;

            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Editing is closed with force: true on the way out, unlike the background taps,
            // which pass false.
            CallTileEditor(te => te.StopEditing(force: true));

            _tickTimer.Stop();

            // Saved only after initialization; otherwise a later OnNavigatedTo falls back to the
            // query string.
            if (_isUiInitialized)
                State["Tile"] = TheTileEditor.Tile.Index;
        }

        void TheTileEditor_TileChanged(object sender, EventArgs e)
        {
            // Null only before the first TileChanged.
            if (_selectedThumbnail != null)
                _selectedThumbnail.IsSelected = false;

            _selectedThumbnail = _thumbnails[TheTileEditor.Tile.Index];
            _selectedThumbnail.IsSelected = true;

            UpdatePinButtonState();
        }

        void UpdatePinButtonState()
        {
            var isPinned = TheTileEditor.Tile.IsPinned;

            PinButton.IconUri = new Uri(isPinned ? "Images/PinOn.png" : "Images/PinOff.png", UriKind.Relative);
            PinButton.Text = isPinned ? "unpin" : "pin";
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // If a base handler has already cancelled the press, the editor is not consulted; the
            // editor gets its turn only once the panels exist.
            base.OnBackKeyPress(e);

            if (e.Cancel)
                return;

            if (_isUiInitialized)
            {
                TheTileEditor.OnBackKeyPress(e);

                if (e.Cancel)
                    return;
            }
        }

        void _tickTimer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // The update runs only when this value differs from the value stored at the last
            // update.
            TimeSpan timeHMS = now.TimeOfDay.GetHoursMinutesSeconds();

            if (timeHMS != _lastEverySecondUpdateTimeHMS)
                PerformEverySecondUpdate(now);
        }

        void PerformEverySecondUpdate(DateTime now)
        {
            // Truncates to whole seconds so the clock, durations and dates are all measured from
            // the start of the second; 10:15:30.750 becomes 10:15:30.000.
            now = now.AddMilliseconds(-now.Millisecond);

            TimeSpan timeOfDay = now.TimeOfDay;

            _lastEverySecondUpdateTimeHMS = timeOfDay.GetHoursMinutesSeconds();

            CurrentTimeClock.Time = timeOfDay.GetHoursAndMinutes();
            UpdateCurrentTimeSecondsTextBlock(timeOfDay);

            _infoReminderLine = Model.Current.UpdateReminders();
            UpdateInfoTextBlock(now);
        }

        void UpdateCurrentTimeSecondsTextBlock(TimeSpan now)
        {
            // Seconds are written only while visible; UpdateSecondsDisplayVisibility calls this
            // right after showing the text block, so it does not show a stale value until the next
            // second.
            bool isVisible = (CurrentTimeSecondsTextBlock.Visibility == Visibility.Visible);

            if (isVisible)
                CurrentTimeSecondsTextBlock.Text = now.Seconds.ToString("00");
        }

        void UpdateInfoTextBlock(DateTime now)
        {
            if (_infoReminderLine == null)
                InfoTextBlock.Visibility = Visibility.Collapsed;
            else
            {
                // InfoRun1 receives the time left until the reminder, and InfoRun2 a phrase such
                // as "Call at <time> tomorrow"; text that trims to empty drops the "<text> at "
                // prefix.
                DateTime infoReminderDateTime = _infoReminderLine.ReminderDateTime;

                StringBuilder stringBuilder = new StringBuilder();

                stringBuilder.Length = 0;
                Util.FormatDuration(infoReminderDateTime - now, stringBuilder);
                InfoRun1.Text = stringBuilder.ToString();

                stringBuilder.Length = 0;

                DateTime infoDate = infoReminderDateTime.Date;

                string infoText = _infoReminderLine.Text.Trim();

                if (infoText.Length > 0)
                {
                    stringBuilder.Append(infoText);
                    stringBuilder.Append(" at ");
                }

                stringBuilder.Append(Clock.FormatTime(infoReminderDateTime.TimeOfDay, Model.Current.TimeFormat));

                // Dates are compared with now's date: the same day reads "today", the next day
                // "tomorrow", and anything else, such as two days out, the short date of the
                // current culture.
                DateTime todaysDate = now.Date;

                if (infoDate == todaysDate)
                    stringBuilder.Append(" today");
                else if (infoDate == todaysDate.AddDays(1))
                    stringBuilder.Append(" tomorrow");
                else
                    stringBuilder.AppendFormat(" {0:d}", infoDate);

                InfoRun2.Text = stringBuilder.ToString();

                this.InfoTextBlock.Visibility = Visibility.Visible;
            }
        }

        void InfoTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_infoReminderLine != null)
                TheTileEditor.EditReminder(_infoReminderLine);
        }

        void TileThumbnail_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            var thumbnail = (TileThumbnail)sender;
            // Touching a thumbnail makes its tile the editor's tile, once the UI is initialized.
            ReminderTile tile = GetTile(thumbnail);

            CallTileEditor(te => te.Tile = tile);
        }

        void TileThumbnail_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // While a finger drags, the tile under it becomes the editor's tile, so sliding along
            // the row switches tiles; the first TileThumbnail among the hit elements wins.
            Point fingerLocation = e.GetFingerLocation(this);

            foreach (UIElement element in VisualTreeHelper.FindElementsInHostCoordinates(fingerLocation, LayoutRoot))
            {
                var thumbnail = element as TileThumbnail;

                if (thumbnail != null)
                {
                    ReminderTile tile = GetTile(thumbnail);

                    CallTileEditor(te => te.Tile = tile);
                    break;
                }
            }
        }

        void TileThumbnail_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CallTileEditor(te => te.ToggleTileColorChooserPanel());
        }

        /// <summary>
        /// The element's Tag holds the tile index as text, which is parsed with the invariant
        /// culture.
        /// </summary>
        static ReminderTile GetTile(FrameworkElement element)
        {
            int tileIndex = int.Parse(element.Tag.ToString(), CultureInfo.InvariantCulture);
            return Model.Current.GetTile(tileIndex);
        }

        /// <summary>
        /// Before the panels have loaded, every editor action routed through here is dropped.
        /// </summary>
        void CallTileEditor(Action<TileEditor> action)
        {
            if (_isUiInitialized)
                action(TheTileEditor);
        }

        void CheckIsUiInitialized()
        {
            // Ready is raised only after both panels have measured and got their transforms; the
            // flag makes it fire once.
            if (!_isUiInitialized && PanelInfo.IsLoaded(_colorChooserPanelInfo) && PanelInfo.IsLoaded(_reminderPanelInfo))
            {
                _isUiInitialized = true;

                if (Ready != null)
                    Ready(this, EventArgs.Empty);
            }
        }

        void UpdateUiBasedOnLineSelection()
        {
            MoveLineUpButton.IsEnabled = TheTileEditor.CanMoveSelectedLineUp;
            MoveLineDownButton.IsEnabled = TheTileEditor.CanMoveSelectedLineDown;
            // Delete, line color and reminder settings only need a selected line; moving also
            // depends on the line's position, which the editor reports.
            DeleteLineButton.IsEnabled = LineColorChooserButton.IsEnabled = ReminderSettingsButton.IsEnabled = TheTileEditor.IsLineSelected;
        }

        void PinButton_Click(object sender, EventArgs e)
        {
            ReminderTile tile = TheTileEditor.Tile;

            // An unpinned tile is pinned and a pinned one unpinned; the button's look changes when
            // IsPinnedChanged reports the editor's current tile.
            if (!tile.IsPinned)
            {
                tile.PinShellTile();
                return;
            }

            tile.UnpinShellTile();
        }

        void OnFirstLayoutComplete()
        {
            Util.RunAsync(1, PerformDelayedInitialization);
        }

        void PerformDelayedInitialization()
        {
            // Both panels start transparent and aligned to the bottom; each reports Loaded on its
            // first layout pass with a positive width.
            _colorChooserPanelInfo = this.LoadPanel(new ColorChooserPanel() { VerticalAlignment = VerticalAlignment.Bottom, Opacity = 0 });
            _colorChooserPanelInfo.Loaded += delegate
            {
                CheckIsUiInitialized();
                // Subscribed inside the one-time Loaded handler, so EditPaint gets a single
                // subscription.
                _colorChooserPanelInfo.Panel.EditPaint += ColorChooserPanel_EditPaint;
            };

            _reminderPanelInfo = this.LoadPanel(new ReminderPanel() { VerticalAlignment = VerticalAlignment.Bottom, Opacity = 0 });
            _reminderPanelInfo.Loaded += delegate
            {
                CheckIsUiInitialized();
            };

            CheckIsUiInitialized(); // just in case the panels were already loaded
        }

        void ColorChooserPanel_EditPaint(object sender, ColorChooserPanel.EditPaintEventArgs e)
        {
            // Opens the paint editor, passing the chosen paint index in the query string.
            this.NavigateToPage(
                string.Format(CultureInfo.InvariantCulture, "/PaintEditorPage.xaml?PaintIndex={0}", e.PaintIndex));
        }

        void UpdateSecondsDisplayVisibility()
        {
            CurrentTimeSecondsTextBlock.SetVisible(Model.Current.CurrentTimeClockShowsSeconds);
            UpdateCurrentTimeSecondsTextBlock(DateTime.Now.TimeOfDay);
        }

        void UpdateDoubleSidedDisplay()
        {
            bool areTilesDoubleSided = Model.Current.AreTilesDoubleSided;

            // Only Border children tagged "Label" change visibility; other children of
            // ThumbnailParent are left as they are.
            foreach (UIElement element in ThumbnailParent.Children)
            {
                var border = element as Border;

                if (border != null && border.Tag.ToString() == "Label")
                    border.SetVisible(areTilesDoubleSided);
            }
        }

        void _modelEvents_IsPinnedChanged(ReminderTile tile)
        {
            // Pin changes on other tiles leave the button unchanged.
            if (tile == TheTileEditor.Tile)
                UpdatePinButtonState();
        }

        PanelInfo<T> LoadPanel<T>(T panel)
            where T : Control
        {
            var panelInfo = new PanelInfo<T>()
            {
                Panel = panel,
            };

            // Placed over rows 2 and 3 of LayoutRoot and added after its existing children, so it
            // draws over them.
            Grid.SetRow(panel, 2);
            Grid.SetRowSpan(panel, 2);

            LayoutRoot.Children.Add(panel);

            panel.LayoutUpdated += delegate
            {
                // Passes before the panel has a width are ignored.
                if (panel.ActualWidth <= 0)
                    return;

                panelInfo.Transform = panel.RenderTransform as TranslateTransform;

                // On the first measured pass only, a negative top margin equal to the height is
                // set and a TranslateTransform installed, which makes PanelInfo.IsLoaded true. For
                // a 300-pixel panel the top margin is -300; AnimatePanel hides it at Y 300 and
                // shows it at Y 0.
                if (panelInfo.Transform == null)
                {
                    panel.Margin = new Thickness(left: 0, top: -panel.ActualHeight, right: 0, bottom: 0);
                    panel.RenderTransform = panelInfo.Transform = new TranslateTransform() { Y = 0 };
                }

                // The height is stored on every measured pass, so PanelHeight follows size
                // changes, while FireLoaded runs its handlers only the first time.
                panelInfo.PanelHeight = panel.ActualHeight;
                panelInfo.FireLoaded();

                if (panel is ColorChooserPanel || panel is ReminderPanel)
                    panel.Background = (Brush)Application.Current.Resources["PhoneChromeBrush"];
            };

            _allPanels.Add(panelInfo);

            return panelInfo;
        }

        [Flags]
        enum ShowPanelResult
        {
            Cancelled = 0x1, PanelWasShown = 0x2, PanelWasHidden = 0x4,
        }

        ShowPanelResult ShowPanel(PanelInfo panelInfo)
        {
            // Asking to show a panel that is already shown changes nothing and returns no flags.
            if (panelInfo != null && panelInfo.IsShown)
                return 0;

            ShowPanelResult result = 0;

            // Any shown panel is hidden first, so at most one stays open; passing null only hides,
            // which is how the site setters close a panel.
            foreach (PanelInfo p in _allPanels.Where(p => p.IsShown))
            {
                AnimatePanel(p, false);
                result |= ShowPanelResult.PanelWasHidden;
            }

            if (panelInfo != null)
            {
                // A target panel without a transform is not shown and 0 is returned, though panels
                // hidden above stay hidden.
                if (panelInfo.Transform == null)
                    return 0;

                AnimatePanel(panelInfo, true);
                result |= ShowPanelResult.PanelWasShown;
            }

            return result;
        }

        void AnimatePanel(PanelInfo panelInfo, bool show)
        {
            // While navigating away no storyboard is built and Begin is skipped; IsShown is
            // updated either way.
            Storyboard storyboard = _isNavigatingAway ? null : new Storyboard().For(300);
            // Hiding slides the panel down by its height and fades it out; showing returns it to Y
            // 0 at full opacity.
            storyboard.Animate(panelInfo.Transform, TranslateTransform.YProperty, show ? 0 : panelInfo.PanelHeight);
            storyboard.Animate(panelInfo.Panel, UIElement.OpacityProperty, show ? 1 : 0);

            if (storyboard != null)
                storyboard.Begin();

            panelInfo.IsShown = show;
        }

        bool ITileEditorSite.IsColorChooserPanelShown
        {
            get
            {
                return PanelInfo.IsLoaded(_colorChooserPanelInfo) && _colorChooserPanelInfo.IsShown;
            }
            set
            {
                // False passes null, which hides whichever panel is shown, not only the color
                // chooser.
                ShowPanel(value ? _colorChooserPanelInfo : null);
            }
        }

        ColorChooserPanel ITileEditorSite.ColorChooserPanel
        {
            get
            {
                // Null until the panel has loaded.
                return !PanelInfo.IsLoaded(_colorChooserPanelInfo) ? null : _colorChooserPanelInfo.Panel;
            }
        }

        bool ITileEditorSite.IsReminderPanelShown
        {
            get
            {
                return PanelInfo.IsLoaded(_reminderPanelInfo) && _reminderPanelInfo.IsShown;
            }
            set
            {
                // As with the color chooser, false hides any shown panel.
                ShowPanel(value ? _reminderPanelInfo : null);
            }
        }

        ReminderPanel ITileEditorSite.ReminderPanel
        {
            get
            {
                return !PanelInfo.IsLoaded(_reminderPanelInfo) ? null : _reminderPanelInfo.Panel;
            }
        }

        /// <summary>
        /// Layout and visibility state of one slide-up panel, filled in by LoadPanel and read by
        /// ShowPanel and AnimatePanel.
        /// </summary>
        public class PanelInfo
        {
            public Control Panel;
            public TranslateTransform Transform;
            public double PanelHeight;
            public bool IsShown;

            public event EventHandler Loaded;

            public static bool IsLoaded(PanelInfo panelInfo)
            {
                // A panel counts as loaded once its first measured layout pass has installed the
                // transform.
                return panelInfo != null && panelInfo.Transform != null;
            }

            /// <summary>
            /// Called on every measured layout pass; the handlers run on the first one only.
            /// </summary>
            public void FireLoaded()
            {
                if (Loaded != null)
                    Loaded(this, EventArgs.Empty);
                Loaded = null;
            }
        }

        public class PanelInfo<T> : PanelInfo
            where T : Control
        {
            /// <summary>
            /// Typed view of the base Panel field; both refer to the same object, so base-class
            /// code and typed callers see the same panel.
            /// </summary>
            public new T Panel
            {
                get
                {
                    return (T)base.Panel;
                }
                set
                {
                    base.Panel = value;
                }
            }
        }
    }
}
