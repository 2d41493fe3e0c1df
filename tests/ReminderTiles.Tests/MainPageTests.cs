/*
 * Drives MainPage through the Device double with taps, presses, drags, typing and keys, then
 * checks the controls and Model.Current's lines, paints and reminders. The tests are grouped by
 * numbered jobs: choosing the tile, line text, line order, colours, the clock, and Back with page
 * state. A plain Launch opens tile 0 with six blank lines, each with paint index 10, as the
 * assertions here expect. The helpers read tile state straight from the model and collect the six
 * text boxes or selectors in line order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using Xunit;

namespace ReminderTiles.Tests
{
    public class MainPageTests : AppTest
    {
        static ReminderTile Tile(int index) { return Model.Current.GetTile(index); }

        static string[] Texts(int tile) { return Tile(tile).Lines.Select(l => l.Text).ToArray(); }

        static int[] Paints(int tile) { return Tile(tile).Lines.Select(l => l.PaintIndex).ToArray(); }

        static int[] SelectedThumbnails(MainPage page) { return Enumerable.Range(0, 6).Where(i => page.Thumbnail(i).IsSelected).ToArray(); }

        /// <summary>
        /// A panel counts as shown only at opacity 1. The tests below treat opacity 0 as closed.
        /// </summary>
        static bool IsPaletteShown(MainPage page) { return ((ITileEditorSite)page).ColorChooserPanel.Opacity == 1; }

        static TextBox[] TextBoxes(MainPage page)
        {
            var e = page.TheTileEditor;
            return new[] { e.Line0TextBox, e.Line1TextBox, e.Line2TextBox, e.Line3TextBox, e.Line4TextBox, e.Line5TextBox };
        }

        static LineSelector[] Selectors(MainPage page)
        {
            var e = page.TheTileEditor;
            return new[] { e.Line0Selector, e.Line1Selector, e.Line2Selector, e.Line3Selector, e.Line4Selector, e.Line5Selector };
        }

        /// <summary>
        /// Empty strings are skipped, so those lines stay blank. The text at index i is typed into
        /// line i's text box.
        /// </summary>
        MainPage LaunchWithLines(params string[] texts)
        {
            var page = Launch();
            for (var i = 0; i < texts.Length; i++)
                if (texts[i].Length > 0) Device.Type(TextBoxes(page)[i], texts[i]);
            return page;
        }

        // Job 2: choosing the tile.
        [Fact]
        public void PressingOrDraggingAcrossTheThumbnailsSwitchesTheEditedTile()
        {
            // Pinning tile 0 beforehand makes its thumbnail menu offer "[unpin]", while the
            // unpinned tile 2 offers "[pin]".
            ShellTile.Create(new Uri("/MainPage.xaml?Tile=0", UriKind.Relative), null);
            var page = Launch();

            Device.Press(page.Thumbnail(2));
            Device.Release();
            Assert.Same(Tile(2), page.TheTileEditor.Tile);
            Assert.Equal(new[] { 2 }, SelectedThumbnails(page));
            Assert.Contains("[pin]", Device.ScreenText());

            Device.Press(page.Thumbnail(1));
            // While the finger is still down, dragging over another thumbnail already switches the
            // edited tile, before any release.
            Device.Move(page.Thumbnail(0), new Point(-66, 0));
            Assert.Same(Tile(0), page.TheTileEditor.Tile);
            Assert.Contains("[unpin]", Device.ScreenText());
            Device.Move(page.Thumbnail(4), new Point(0, 66));
            Device.Release();

            Assert.Same(Tile(4), page.TheTileEditor.Tile);
            Assert.Equal(new[] { 4 }, SelectedThumbnails(page));
        }

        // Job 3: line text.
        [Fact]
        public void TypingEnterAndBackspaceEditTheLinesOfTheTile()
        {
            var page = LaunchWithLines("", "x", "", "y");
            var image = page.Thumbnail(0).TheImage.Source;

            Device.Type(page.TheTileEditor.Line0TextBox, "buy milk");
            Assert.True(page.TheTileEditor.Line0Selector.IsSelected);
            // A new image source shows that typing re-rendered the tile's thumbnail.
            Assert.NotSame(image, page.Thumbnail(0).TheImage.Source);

            page.TheTileEditor.Line0TextBox.Select(3, 0);
            Device.PressKey(Key.Enter);
            Assert.Equal(new[] { "buy", " milk", "x", "", "y", "" }, Texts(0));
            Assert.Same(page.TheTileEditor.Line1TextBox, FocusManager.GetFocusedElement());

            Device.PressKey(Key.Back);
            Assert.Equal(new[] { "buy milk", "x", "", "y", "", "" }, Texts(0));
            Assert.Equal("buy milk", page.TheTileEditor.Line0TextBox.Text);
            Assert.Equal(3, page.TheTileEditor.Line0TextBox.SelectionStart);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(5)]
        public void EnterDoesNothingWithoutABlankLineBelow(int line)
        {
            var page = LaunchWithLines("a", "", "cd", "e", "f", "gh");
            Device.Focus(TextBoxes(page)[line]);
            TextBoxes(page)[line].Select(1, 0);

            Device.PressKey(Key.Enter);

            Assert.Equal(new[] { "a", "", "cd", "e", "f", "gh" }, Texts(0));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        [InlineData(null, false)]
        public void BackspaceOntoALineWithATimeAsksFirstAndTheJoinedLineKeepsTheLowerLinesReminder(int? answer, bool joined)
        {
            var page = LaunchWithLines("call", "mum");
            Tile(0).GetLine(0).SetReminder(ReminderKind.Daily, new TimeSpan(9, 0, 0));
            Tile(0).GetLine(1).SetReminder(ReminderKind.Once, new TimeSpan(17, 30, 0));
            page.TheTileEditor.Line1TextBox.Select(0, 0);
            // Answer 0 accepts the question. Answer 1, or no answer at all, leaves both lines and
            // their reminders unchanged.
            Device.AnswerMessageBoxes(answer);

            Device.PressKey(Key.Back);

            // The namespace is needed because the Device field hides the type's static
            // MessageBoxes list. Single requires exactly one box, and its body shows the upper
            // line's 9:00 time.
            var box = WindowsPhone.Device.MessageBoxes.Single();
            Assert.Equal("删除时间?", box[0]);
            Assert.Contains("9:00a", box[1]);
            var line0 = Tile(0).GetLine(0);
            Assert.Equal(joined ? "callmum" : "call", line0.Text);
            Assert.Equal(joined ? ReminderKind.Once : ReminderKind.Daily, line0.ReminderKind);
            Assert.Equal(joined ? new TimeSpan(17, 30, 0) : new TimeSpan(9, 0, 0), line0.ReminderTime);
            Assert.Equal(!joined, Tile(0).GetLine(1).HasReminder);
        }

        // Job 4: line order.
        [Fact]
        public void TheLineButtonsMoveAndDeleteTheSelectedLine()
        {
            var page = LaunchWithLines("a", "b", "c");
            Device.Tap(page.TheTileEditor.Line1Selector);

            Device.Tap(page.MoveLineUpButton);
            Assert.Equal(new[] { "b", "a", "c", "", "", "" }, Texts(0));
            Assert.True(page.TheTileEditor.Line0Selector.IsSelected);
            Assert.Same(Application.Current.Resources["PhoneForegroundBrush"], page.TheTileEditor.Line0Selector.ControlPath.Fill);
            Assert.False(page.MoveLineUpButton.IsEnabled);

            Device.Tap(page.MoveLineDownButton);
            Device.Tap(page.MoveLineDownButton);
            Assert.Equal(new[] { "a", "c", "b", "", "", "" }, Texts(0));

            Device.Tap(page.DeleteLineButton);
            Assert.Equal(new[] { "a", "c", "", "", "", "" }, Texts(0));
            Assert.Equal("", page.TheTileEditor.Line2TextBox.Text);
        }

        [Theory]
        [InlineData(null, false, false, false)]
        [InlineData(0, false, true, true)]
        [InlineData(3, true, true, true)]
        [InlineData(5, true, false, true)]
        public void TheLineButtonsAreEnabledOnlyWhenTheyCanAct(int? line, bool up, bool down, bool others)
        {
            var page = Launch();
            if (line != null) Device.Tap(Selectors(page)[line.Value]);

            Assert.Equal(up, page.MoveLineUpButton.IsEnabled);
            Assert.Equal(down, page.MoveLineDownButton.IsEnabled);
            Assert.Equal(others, page.DeleteLineButton.IsEnabled);
            Assert.Equal(others, page.LineColorChooserButton.IsEnabled);
            Assert.Equal(others, page.ReminderSettingsButton.IsEnabled);
        }

        [Fact]
        public void DeletingALineClearsItsReminderAndTheBottomLineKeepsItsPaint()
        {
            var page = LaunchWithLines("a", "b");
            Tile(0).GetLine(0).SetReminder(ReminderKind.Once, new TimeSpan(8, 0, 0));
            Tile(0).GetLine(0).PaintIndex = 3;
            Tile(0).GetLine(5).PaintIndex = 7;
            Device.Tap(page.TheTileEditor.Line0Selector);

            Device.Tap(page.DeleteLineButton);

            Assert.Equal(new[] { "b", "", "", "", "", "" }, Texts(0));
            Assert.Equal(new[] { 10, 10, 10, 10, 7, 7 }, Paints(0));
            Assert.Empty(Device.Reminders);
        }

        // Job 5: colours.
        [Fact]
        public void ThePalettePaintsTheSelectedLineAndClosesOnRelease()
        {
            var page = Launch();
            Device.Tap(page.TheTileEditor.Line2Selector);
            Device.Tap(page.LineColorChooserButton);
            Assert.True(IsPaletteShown(page));
            var palette = ((ITileEditorSite)page).ColorChooserPanel;
            Assert.Same(Application.Current.Resources["PhoneChromeBrush"], palette.Background);
            Device.Tap(palette.EditColorButton); // waiting for a chip to edit, the button shows reversed
            Device.Press(palette.EditColorButton);
            // While the button is held it is drawn 6 units higher through its TranslateTransform.
            Assert.Equal(-6, ((TranslateTransform)palette.EditColorButton.RenderTransform).Y);
            Device.Release();
            Device.Tap(palette.EditColorButton);

            Device.Press(page.Chip(3));
            Assert.Equal(3, Tile(0).GetLine(2).PaintIndex);
            Device.Move(page.Chip(5), new Point(100, 0));
            Device.Release();

            Assert.False(IsPaletteShown(page));
            Assert.Equal(new[] { 10, 10, 5, 10, 10, 10 }, Paints(0));
        }

        [Fact]
        public void DoubleTappingALineSelectorOpensThePaletteOnThatLine()
        {
            var page = Launch();

            Device.DoubleTap(page.TheTileEditor.Line4Selector);
            Assert.True(IsPaletteShown(page));
            Device.Press(page.Chip(1));
            Device.Release();

            Assert.Equal(new[] { 10, 10, 10, 10, 1, 10 }, Paints(0));
        }

        [Theory]
        [InlineData(false, null, true)]
        [InlineData(true, 0, true)]
        [InlineData(true, 1, false)]
        public void TheTileColourButtonPaintsTheWholeTileAskingFirstWhenItHasSeveralColours(bool severalColours, int? answer, bool opens)
        {
            var page = Launch();
            // A different paint on one line makes the tile multi-coloured, which is what triggers
            // the question.
            if (severalColours) Tile(0).GetLine(1).PaintIndex = 4;
            Device.AnswerMessageBoxes(answer);

            Device.ClickAppBar("tile color");

            // No box appears for a tile with one colour. With several colours, answer 0 opens the
            // palette and answer 1 keeps it closed.
            Assert.Equal(severalColours ? new[] { "更改瓷砖为单色?" } : new string[0], WindowsPhone.Device.MessageBoxes.Select(m => m[0]));
            Assert.Equal(opens, IsPaletteShown(page));
            if (!opens) return;
            Device.Press(page.Chip(6));
            Device.Release();
            Assert.Equal(new[] { 6, 6, 6, 6, 6, 6 }, Paints(0));
            Assert.False(IsPaletteShown(page));
        }

        [Fact]
        public void DoubleTappingAThumbnailOpensThePaletteOnThatTile()
        {
            var page = Launch();

            Device.DoubleTap(page.Thumbnail(3));
            Assert.True(IsPaletteShown(page));
            Device.Press(page.Chip(2));
            Device.Release();

            // Double-tapping thumbnail 3 paints all six lines of tile 3, while tile 0, which is
            // still open in the editor, keeps its paints.
            Assert.Equal(new[] { 2, 2, 2, 2, 2, 2 }, Paints(3));
            Assert.Equal(new[] { 10, 10, 10, 10, 10, 10 }, Paints(0));
        }

        // Job 6: the current-time clock.
        [Fact]
        public void TheClockShowsTheTimeAndATapShowsOrHidesTheSecondsWhichTheModelKeeps()
        {
            var page = Launch();
            var screen = Device.ScreenText();
            // Both the current and the previous minute are accepted, so a minute boundary between
            // the render and this check does not fail the test. The screen text has to start with
            // the 12-hour time and a line break.
            Assert.Contains(new[] { DateTime.Now.AddMinutes(-1), DateTime.Now }, t => screen.StartsWith(Clock.FormatTime(t.TimeOfDay, TimeFormat.TwelveHour) + Environment.NewLine));

            Device.Tap(page.CurrentTimeClock);
            Assert.Equal(Visibility.Visible, page.CurrentTimeSecondsTextBlock.Visibility);
            Assert.Matches("^[0-5][0-9]$", page.CurrentTimeSecondsTextBlock.Text);
            // Launch drops the cached model, so the seconds still showing after a relaunch proves
            // the setting was stored in the model.
            Device.Close();
            page = Launch();
            Assert.Equal(Visibility.Visible, page.CurrentTimeSecondsTextBlock.Visibility);

            Device.Tap(page.CurrentTimeClock);
            Assert.Equal(Visibility.Collapsed, page.CurrentTimeSecondsTextBlock.Visibility);
            Assert.False(Model.Current.CurrentTimeClockShowsSeconds);
        }

        // Job 7: Back and the page's state.
        [Theory]
        [InlineData("color")]
        [InlineData("reminder")]
        [InlineData("tile color")]
        [InlineData(null)]
        public void BackClosesAnOpenPanelRatherThanLeavingThePage(string panel)
        {
            var page = Launch();
            Device.Tap(page.TheTileEditor.Line1Selector);
            if (panel == "tile color") Device.ClickAppBar(panel);
            else if (panel != null) Device.Tap(panel == "color" ? page.LineColorChooserButton : page.ReminderSettingsButton);
            var site = (ITileEditorSite)page;
            Assert.Equal(panel != null, site.ColorChooserPanel.Opacity == 1 || site.ReminderPanel.Opacity == 1);

            // Back returns true only when no panel was open. In every case both panels end at
            // opacity 0.
            Assert.Equal(panel == null, Device.Back());

            Assert.Equal(0, site.ColorChooserPanel.Opacity);
            Assert.Equal(0, site.ReminderPanel.Opacity);
        }

        [Fact]
        public void TheEditedTileComesBackWhenThePageIsRestored()
        {
            var page = Launch();
            Device.Press(page.Thumbnail(4));
            Device.Release();

            Device.Deactivate();
            // Deactivate, a cleared model and Reactivate stand for a process that is ended and
            // restored. Tile 4 has to come back from saved state, not the default tile 0.
            ClearCachedModel();
            Device.Reactivate<App>();
            page = WaitUntilReady();

            Assert.Same(Tile(4), page.TheTileEditor.Tile);
            Assert.Equal(new[] { 4 }, SelectedThumbnails(page));
        }
    }
}
