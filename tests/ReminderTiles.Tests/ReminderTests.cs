using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace ReminderTiles.Tests
{
    public class ReminderTests : AppTest
    {
        /// <summary>
        /// The panel and whether it is shown are reached only through ITileEditorSite.
        /// </summary>
        static ReminderPanel Panel(MainPage page) { return ((ITileEditorSite)page).ReminderPanel; }
        static bool IsPanelShown(MainPage page) { return ((ITileEditorSite)page).IsReminderPanelShown; }

        /// <summary>Taps the keypad: digits, C for Clear, P for PM.</summary>
        void Enter(ReminderPanel panel, string keys)
        {
            foreach (var key in keys)
                Device.Tap(key == 'C' ? panel.ClearButton : key == 'P' ? panel.PmButton : (Button)panel.FindName("Digit" + key + "Button"));
        }

        /// <summary>The keys of a time in the 12-hour format.</summary>
        static string Keys(TimeSpan time)
        {
            // Hours 0 and 12 both key as 12, so 0:30 gives "1230" and 19:05 gives "705P".
            var hour = time.Hours % 12 == 0 ? 12 : time.Hours % 12;
            return string.Format("{0}{1:00}{2}", hour, time.Minutes, time.Hours >= 12 ? "P" : "");
        }

        static DateTime NextOccurrence(TimeSpan time)
        {
            // A time strictly later than now falls today; one equal to or before now falls
            // tomorrow, so at 8:00 a time of 7:30 gives tomorrow at 7:30.
            return DateTime.Today + time > DateTime.Now ? DateTime.Today + time : DateTime.Today.AddDays(1) + time;
        }

        /// <summary>Lets the real clock reach its next second, so the main page's once-a-second update runs.</summary>
        void PumpASecond()
        {
            // Waits for the wall clock's second to change, then pumps so the update that follows
            // it runs.
            var second = DateTime.Now.Second;
            while (DateTime.Now.Second == second) Thread.Sleep(20);
            Device.Pump(300);
        }

        /// <summary>Types the line's text, then gives it a reminder through the reminder button and keypad.</summary>
        void AddReminder(MainPage page, TextBox line, string text, string keys, string kindButton = "OnceButton")
        {
            Device.Type(line, text);
            Device.Tap(page.ReminderSettingsButton);
            // The kind radio buttons are found by name: OnceButton, DailyButton or NoneButton.
            Device.Tap((RadioButton)Panel(page).FindName(kindButton));
            Enter(Panel(page), keys);
            Device.Tap(Panel(page).OkButton);
        }

        MainPage LaunchWithReminder(string kindButton, string uri = "/MainPage.xaml")
        {
            var page = Launch(uri);
            // In the default 12-hour format "730" keys 7:30 a.m.
            AddReminder(page, page.TheTileEditor.Line0TextBox, "milk", "730", kindButton);
            return page;
        }

        void ChooseSetting(string picker, int index)
        {
            Device.ClickAppBar("settings");
            // The picker is found by name on the settings page; after Back, callers read
            // Device.Page again to get the main page.
            Device.Choose((ListPicker)((FrameworkElement)Device.Page).FindName(picker), index);
            Device.Back();
        }

        [Fact]
        public void TheKeypadSetsAPhoneReminderOnTheLineAndTheBellFollowsIt()
        {
            var page = Launch();
            var editor = page.TheTileEditor;
            var panel = Panel(page);
            Device.Type(editor.Line0TextBox, "milk");
            Device.Tap(page.ReminderSettingsButton);
            Assert.True(IsPanelShown(page));
            // A new reminder starts on Once, with the PM key shown in the default 12-hour format.
            Assert.True(panel.OnceButton.IsChecked);
            Assert.Equal(Visibility.Visible, panel.PmButton.Visibility);

            Enter(panel, "99");
            // An invalid time shows the invalid-time message and keeps the panel open.
            Device.Tap(panel.OkButton);
            Assert.Equal("时间无效", panel.InfoTextBlock.Text);
            Assert.True(IsPanelShown(page));
            // A second OK closes the panel and still schedules nothing.
            Device.Tap(panel.OkButton);
            Assert.False(IsPanelShown(page));
            Assert.Empty(Device.Reminders);

            Device.Tap(page.ReminderSettingsButton);
            // C clears the stray 1, leaving 7:30.
            Enter(panel, "1C730");
            Device.Tap(panel.OkButton);
            var reminder = Device.Reminders.Single();
            // The reminder's name is tile index and line index joined by a dot, its title the line
            // text, and its content the time with an "a" for a.m.
            Assert.Equal(new[] { "0.0", "milk", "7:30a" }, new[] { reminder.Name, reminder.Title, reminder.Content });
            Assert.Equal(NextOccurrence(new TimeSpan(7, 30, 0)), reminder.BeginTime);
            Assert.Equal(RecurrenceInterval.None, reminder.RecurrenceType);
            // An opaque bell marks a line that has a reminder.
            Assert.Equal(1.0, editor.Line0Bell.Opacity);

            Device.Type(editor.Line0TextBox, "oat ");
            // Editing the line text carries over to the reminder's title.
            Assert.Equal(editor.Line0TextBox.Text, Device.Reminders.Single().Title);
            Assert.Contains("oat", editor.Line0TextBox.Text);

            // Tapping the line's clock or its bell reopens the panel.
            Device.Tap(editor.Line0Clock);
            Assert.True(IsPanelShown(page));
            Device.Tap(panel.OkButton);
            Device.Tap(editor.Line0Bell);
            Assert.True(IsPanelShown(page));
            // Clearing the time and confirming removes the phone reminder and the model's
            // reminder, and the bell turns transparent.
            Enter(panel, "C");
            Device.Tap(panel.OkButton);
            Assert.Empty(Device.Reminders);
            Assert.Equal(0.0, editor.Line0Bell.Opacity);
            Assert.False(Model.Current.GetTile(0).GetLine(0).HasReminder);
        }

        [Theory]
        [InlineData("DailyButton", RecurrenceInterval.Daily, "7:30a daily", 1.0)]
        [InlineData("NoneButton", RecurrenceInterval.None, "7:30a", 0.0)]
        public void OkCommitsTheTimeWithTheKindChosenInThePanel(string kindButton, RecurrenceInterval recurrence, string content, double bellOpacity)
        {
            var page = LaunchWithReminder(kindButton);

            var reminder = Device.Reminders.Single();
            var time = new TimeSpan(7, 30, 0);
            // None keeps a phone reminder, pushed to Model.DisabledReminderMinDateTime plus the
            // time instead of the next occurrence, and leaves the bell transparent.
            Assert.Equal(kindButton == "NoneButton" ? Model.DisabledReminderMinDateTime + time : NextOccurrence(time), reminder.BeginTime);
            Assert.Equal(recurrence, reminder.RecurrenceType);
            Assert.Equal(content, reminder.Content);
            Assert.Equal(bellOpacity, page.TheTileEditor.Line0Bell.Opacity);
            // The line's clock stays visible whatever the kind.
            Assert.Equal(Visibility.Visible, page.TheTileEditor.Line0ClockBorder.Visibility);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void ANewReminderStartsOnOnceUnlessTheSettingDisablesNewReminders(bool disableNew, bool once)
        {
            var page = Launch();
            // Index 0 of this picker disables new reminders; the page is read again after the
            // settings round trip.
            if (disableNew) ChooseSetting("DisableRemindersPicker", 0);
            page = (MainPage)Device.Page;

            Device.Tap(page.TheTileEditor.Line2Selector);
            Device.Tap(page.ReminderSettingsButton);

            Assert.True(IsPanelShown(page));
            Assert.Equal(Visibility.Visible, page.TheTileEditor.Line2ClockBorder.Visibility);
            Assert.Equal(once, Panel(page).OnceButton.IsChecked);
            Assert.Equal(!once, Panel(page).NoneButton.IsChecked);
        }

        [Theory]
        [InlineData(0, Visibility.Visible)]
        [InlineData(1, Visibility.Collapsed)]
        [InlineData(2, Visibility.Collapsed)]
        public void ThePmKeyShowsOnlyInTheTwelveHourFormat(int timeFormat, Visibility pm)
        {
            Launch();
            // Index 0 is the 12-hour format and indexes 1 and 2 are the 24-hour formats.
            ChooseSetting("TimeFormatPicker", timeFormat);

            Assert.Equal(pm, Panel((MainPage)Device.Page).PmButton.Visibility);
        }

        [Theory]
        [InlineData(TimeFormat.TwelveHour, "730", "7:30")]
        [InlineData(TimeFormat.TwelveHour, "730P", "19:30")]
        [InlineData(TimeFormat.TwelveHour, "7P", "19:00")]
        [InlineData(TimeFormat.TwelveHour, "1200", "0:00")]
        [InlineData(TimeFormat.TwelveHour, "1215P", "12:15")]
        [InlineData(TimeFormat.TwelveHour, "1330", "13:30")]
        [InlineData(TimeFormat.TwelveHour, "13P", null)]
        [InlineData(TimeFormat.TwelveHour, "7P30", null)]
        [InlineData(TimeFormat.TwentyFourHour, "1930", "19:30")]
        [InlineData(TimeFormat.TwentyFourHour, "23", "23:00")]
        [InlineData(TimeFormat.TwentyFourHour, "0005", "0:05")]
        [InlineData(TimeFormat.TwentyFourHour, "24", null)]
        [InlineData(TimeFormat.TwentyFourHour, "2400", null)]
        [InlineData(TimeFormat.TwentyFourHour, "760", null)]
        [InlineData(TimeFormat.TwentyFourHourLeadingZero, "12345", "23:45")]
        [InlineData(TimeFormat.TwentyFourHourLeadingZero, "7C", null)]
        public void TheClockTakesTheTimeDigitByDigitAndValidatesIt(TimeFormat format, string keys, string expected)
        {
            Launch();
            // Starting blank means only the keyed digits count.
            var clock = new Clock { TimeFormat = format, State = ClockState.Blank };

            foreach (var key in keys)
                clock.EnterKey(key == 'C' ? ClockKey.Clear : key == 'P' ? ClockKey.Pm : ClockKey.Digit0 + (key - '0'));

            // ValidateTime and the invalid-time indicator must agree.
            Assert.Equal(expected != null, clock.ValidateTime());
            Assert.Equal(expected != null, !clock.ShouldShowInvalidTimeIndicator);
            // In the 12-hour rows, "1200" is midnight, "1215P" is noon plus 15 minutes, "1330"
            // passes as 13:30, and PM after an hour above 12 or before the minutes is invalid; in
            // the leading-zero row, five digits keep the last four.
            if (expected != null) Assert.Equal(TimeSpan.Parse(expected), clock.Time);
        }

        [Theory]
        [InlineData(90, 0)]
        [InlineData(1, 0)]
        [InlineData(0, 1)]
        [InlineData(-1, 1)]
        [InlineData(-600, 1)]
        public void AReminderFallsOnTheNextOccurrenceOfItsTime(int minutesFromNow, int extraDays)
        {
            var now = DateTime.Now;
            var at = now.AddMinutes(minutesFromNow);
            // Seconds and milliseconds are dropped, as the keypad keys whole minutes, so a time 0
            // minutes from now already lies in the past and moves to tomorrow.
            at = at.AddSeconds(-at.Second).AddMilliseconds(-at.Millisecond);
            var line = Model.Current.GetTile(1).GetLine(2);

            line.SetReminder(ReminderKind.Daily, at.TimeOfDay);

            Assert.Equal(at.AddDays(extraDays), line.ReminderDateTime);
            Assert.Equal(at.AddDays(extraDays), Device.Reminders.Single(r => r.Name == "1.2").BeginTime);
        }

        [Theory]
        [InlineData(-1, "now")]
        [InlineData(0, "0 seconds")]
        [InlineData(1.9, "1 second")]
        [InlineData(59, "59 seconds")]
        [InlineData(60, "1 minute")]
        [InlineData(150, "2 minutes, 30 seconds")]
        [InlineData(180, "3 minutes")]
        [InlineData(239, "3 minutes, 59 seconds")]
        [InlineData(245, "4 minutes")]
        [InlineData(3599, "59 minutes")]
        [InlineData(3719, "1 hour, 1 minute")]
        [InlineData(7500, "2 hours, 5 minutes")]
        [InlineData(14399, "3 hours, 59 minutes")]
        [InlineData(19200, "5 hours")]
        public void DurationTextUsesWholeUnitsRoundedDown(double seconds, string text)
        {
            // Each row pins down the rounding: parts are whole and rounded down (1.9 gives 1
            // second), zero parts are left out, seconds show only below 4 minutes (239 does, 245
            // does not), minutes show at 3 hours 59 minutes but not at 5 hours 20 minutes, and a
            // negative span gives "now".
            Assert.Equal(text, Util.FormatDuration(TimeSpan.FromSeconds(seconds)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AReminderThatComesDueRingsAndTheBellDismissesIt(bool daily)
        {
            var page = LaunchWithReminder(daily ? "DailyButton" : "OnceButton");
            var bell = page.TheTileEditor.Line0Bell;

            Device.LetReminderComeDue("0.0");
            // Ringing starts only when the per-second update sees the due reminder, so the test
            // waits for a second boundary.
            PumpASecond();
            Assert.True(bell.IsRinging);
            Assert.True(Model.Current.GetTile(0).GetLine(0).IsReminderRinging);

            Device.Tap(bell);

            Assert.False(bell.IsRinging);
            var reminder = Device.Reminders.Single();
            // Dismissing a daily reminder moves it to its next occurrence and keeps the bell
            // opaque; a once reminder is disabled at the minimum date plus its time and its bell
            // turns transparent.
            Assert.Equal(daily ? NextOccurrence(new TimeSpan(7, 30, 0)) : Model.DisabledReminderMinDateTime + new TimeSpan(7, 30, 0), reminder.BeginTime);
            Assert.Equal(daily ? 1.0 : 0.0, bell.Opacity);
        }

        [Fact]
        public void TheCountdownShowsTheNextReminderAndATapOpensIt()
        {
            // The uri opens tile 1; with no reminders the countdown is hidden.
            var page = Launch("/MainPage.xaml?Tile=1");
            Assert.Equal(Visibility.Collapsed, page.InfoTextBlock.Visibility);
            var now = DateTime.Now;
            // Two reminders at 126 and 300 minutes ahead; the nearer one drives the countdown.
            AddReminder(page, page.TheTileEditor.Line0TextBox, "call mum", Keys(now.AddMinutes(126).TimeOfDay));
            AddReminder(page, page.TheTileEditor.Line1TextBox, "later", Keys(now.AddMinutes(300).TimeOfDay));
            // Selecting tile 0 means the countdown tap must bring tile 1 back.
            Device.Press(page.Thumbnail0);
            Device.Release();
            PumpASecond();

            var at = Device.Reminders.Single(r => r.Name == "1.0").BeginTime;
            Assert.Equal(Visibility.Visible, page.InfoTextBlock.Visibility);
            // The keyed time drops seconds and the wait uses up more time, so about 125 minutes
            // remain, shown as 2 hours with 4 or 5 minutes.
            Assert.Matches(@"^2 hours, [45] minutes$", page.InfoRun1.Text);
            // The suffix says tomorrow when 126 minutes from now falls after midnight.
            Assert.Equal("call mum at " + Clock.FormatTime(at.TimeOfDay, TimeFormat.TwelveHour) + (at.Date == DateTime.Today ? " today" : " tomorrow"), page.InfoRun2.Text);
            Assert.Contains(page.InfoRun2.Text, Device.ScreenText());

            Device.Tap(page.InfoTextBlock);

            Assert.Same(Model.Current.GetTile(1), page.TheTileEditor.Tile);
            Assert.True(IsPanelShown(page));
            Assert.Equal(Visibility.Visible, page.TheTileEditor.Line0ClockBorder.Visibility);
            Assert.True(page.Thumbnail1.IsSelected);
        }

        [Fact]
        public void ThePinButtonPinsTheTileToStartAndUnpinsIt()
        {
            var page = LaunchWithReminder("OnceButton", uri: "/MainPage.xaml?Tile=2");

            Device.ClickAppBar("pin");

            var tile = Device.StartTiles.Single(t => t.NavigationUri.OriginalString == "/MainPage.xaml?Tile=2");
            // The Start tile's image is named after the tile index and must exist in isolated
            // storage.
            Assert.Equal("isostore:/Shared/ShellContent/TileImage2.jpg", ((StandardTileData)tile.Data).BackgroundImage.OriginalString);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("/Shared/ShellContent/TileImage2.jpg"));
            Assert.Contains("[unpin]", Device.ScreenText());
            Assert.True(Model.Current.GetTile(2).IsPinned);

            Device.ClickAppBar("unpin");

            // After unpinning, one Start tile is left, and the app bar shows pin again.
            Assert.Single(Device.StartTiles);
            Assert.Contains("[pin]", Device.ScreenText());
            Assert.False(Model.Current.GetTile(2).IsPinned);
        }

        [Fact]
        public void ADoubleSidedStartTileTakesItsBackWhenTheBackGetsTextAndTheModelIsSaved()
        {
            var page = Launch();
            ChooseSetting("DoubleSidedPicker", 0);
            page = (MainPage)Device.Page;
            Device.Type(page.TheTileEditor.Line0TextBox, "front");
            Device.ClickAppBar("pin");
            var data = (StandardTileData)Device.StartTiles.Last().Data;
            // Tile 3, the back of tile 0 in double-sided mode, has no text yet, so the front is
            // pinned with an empty back image.
            Assert.Equal("", data.BackBackgroundImage.OriginalString);
            Assert.True(Model.Current.GetTile(3).IsPinned);
            Device.Deactivate();

            page = Launch("/MainPage.xaml?Tile=3");
            // Tile 3 is opened directly and given text; the next deactivation gives the front its
            // back image.
            Device.Type(page.TheTileEditor.Line0TextBox, "back");
            Device.Deactivate();

            data = (StandardTileData)Device.StartTiles.Last().Data;
            Assert.Equal("isostore:/Shared/ShellContent/TileImage3.jpg", data.BackBackgroundImage.OriginalString);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("/Shared/ShellContent/TileImage3.jpg"));
        }

        [Theory]
        [InlineData(false, "/MainPage.xaml?Tile=4", "4")]
        [InlineData(true, "/MainPage.xaml?Tile=1", "14")]
        [InlineData(true, "/MainPage.xaml?Tile=4", "")]
        [InlineData(false, "/MainPage.xaml?Tile=6", "")]
        [InlineData(false, "/AboutPage.xaml", "")]
        public void StartTilesThatNoFrontTileOwnsAreRemovedAndTheRestMarkTheirTilesPinned(bool doubleSided, string uri, string pinned)
        {
            // Puts one Start tile at the uri before reconciling; a kept tile makes two Start tiles
            // and a removed one leaves one.
            ShellTile.Create(new Uri(uri, UriKind.Relative), new StandardTileData());
            Model.Current.AreTilesDoubleSided = doubleSided;

            Model.Current.UpdateShellTiles();

            // The indexes of the pinned tiles, joined: in double-sided mode a tile 1 link pins
            // tiles 1 and 4 and a tile 4 link is removed, while links to tile 6 or the about page
            // are removed too.
            Assert.Equal(pinned, string.Concat(Model.Current.Tiles.Where(t => t.IsPinned).Select(t => t.Index)));
            Assert.Equal(pinned.Length > 0 ? 2 : 1, Device.StartTiles.Count());
        }

        [Fact]
        public void RemindersAndPinsComeBackFromThePhoneOnTheNextLaunch()
        {
            var page = LaunchWithReminder("DailyButton", uri: "/MainPage.xaml?Tile=1");
            Device.ClickAppBar("pin");
            Device.Deactivate();
            // A Start tile added while the app is closed, pointing to tile 9.
            ShellTile.Create(new Uri("/MainPage.xaml?Tile=9", UriKind.Relative), new StandardTileData());

            // On relaunch the reminder is read back from the phone with its text, daily kind and
            // next occurrence.
            page = Launch("/MainPage.xaml?Tile=1");

            var line = Model.Current.GetTile(1).GetLine(0);
            Assert.Equal("milk", line.Text);
            Assert.Equal(ReminderKind.Daily, line.ReminderKind);
            Assert.Equal(NextOccurrence(new TimeSpan(7, 30, 0)), line.ReminderDateTime);
            Assert.Equal(1.0, page.TheTileEditor.Line0Bell.Opacity);
            Assert.Contains("7:30", Device.ScreenText());
            Assert.Contains("[unpin]", Device.ScreenText());
            // The tile 9 link was removed, leaving the app tile and tile 1's pin.
            Assert.Equal(new[] { "/", "/MainPage.xaml?Tile=1" }, Device.StartTiles.Select(t => t.NavigationUri.OriginalString));
        }
    }
}
