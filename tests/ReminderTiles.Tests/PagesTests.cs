/*
 * Drives the app through a simulated device to check the paint editor, the settings page, the help
 * and about pages and the apology email for an escaped exception. It then checks the rules beneath
 * them: paint mixing, packing, goal seeking, tag-bound pickers and boolean parsing. The UI tests
 * tap, press, drag and go back, then compare what the pages show with Model.Current.
 * OpenPaintEditor is the shared way into the editor. Private state is read by reflection, and
 * panels the page exposes only through ITileEditorSite are reached by casting the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using WindowsPhone;
using Xunit;

namespace ReminderTiles.Tests
{
    /// <summary>The paint editor, settings, help and about pages, the crash report, and the rules they rest on.</summary>
    public class PagesTests : AppTest
    {
        /// <summary>Selects line 0, opens its palette, turns on edit mode and taps the chip.</summary>
        PaintEditorPage OpenPaintEditor(MainPage page, int paintIndex)
        {
            // The taps run in the order the summary gives: the line is selected before its palette
            // opens, and edit mode is on before the chip is tapped.
            Device.Tap(page.TheTileEditor.Line0Selector);
            Device.Tap(page.LineColorChooserButton);
            var palette = ((ITileEditorSite)page).ColorChooserPanel;
            Device.Tap(palette.EditColorButton);
            Device.Tap(page.Chip(paintIndex));
            // The cast throws if the taps left the device on another page, so a broken path fails
            // here rather than at a later assert.
            return (PaintEditorPage)Device.Page;
        }

        static IEnumerable<Clock> Clocks(MainPage page)
        {
            var editor = page.TheTileEditor;
            // The current-time clock plus the six line clocks; the settings tests expect all seven
            // to share one time format.
            return new[] { page.CurrentTimeClock, editor.Line0Clock, editor.Line1Clock, editor.Line2Clock, editor.Line3Clock, editor.Line4Clock, editor.Line5Clock };
        }

        [Fact]
        public void ThePaintEditorMixesAPaintThatTheLinesChipsAndThumbnailsThenShow()
        {
            var page = Launch();
            var original = Model.Current.GetPaint(3);
            var editor = OpenPaintEditor(page, 3);
            var mixer = editor.ThePaintMixer;
            // EditPaint is a private delegate on the palette; reading its invocation list shows
            // one handler is attached after opening the editor, where more would mean each opening
            // added another.
            var editPaint = typeof(ColorChooserPanel).GetField("EditPaint", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Single(((Delegate)editPaint.GetValue(((ITileEditorSite)page).ColorChooserPanel)).GetInvocationList());

            // Paints are numbered from 1 in the title, so index 3 shows as #4.
            Assert.Equal("更改涂料 #4", editor.PageTitleTextBlock.Text);
            Assert.Equal(original, mixer.PaintMixture);
            // Tube selection is exclusive: pressing blue leaves white unselected.
            Device.Press(mixer.BlueTube.LayoutRoot);
            Assert.True(mixer.BlueTube.IsSelected);
            Assert.False(mixer.WhiteTube.IsSelected);
            // Dragging 40 of the tube's 80 units sets blue to half of 100, so 50.
            Device.Move(mixer.BlueTube.LayoutRoot, new Point(40, 0)); // half the tube's 80 units
            Device.Release();
            Assert.Equal(50, mixer.PaintMixture.BluePaint);
            Device.Press(mixer.SliderThumb);
            // The slider then adds a quarter of its 160 travel, taking blue from 50 to 75.
            Device.Move(mixer.SliderThumb, new Point(0, 40)); // a quarter of the thumb's 160 travel
            Device.Release();
            var edited = mixer.PaintMixture;
            Assert.Equal(75, edited.BluePaint);
            Assert.Equal(edited.Color, mixer.SampleColorBrush.Color);
            // The thumbnail's image source is kept so the NotSame check below shows the thumbnail
            // got a new image after the edit.
            var thumbnailImage = page.Thumbnail(0).TheImage.Source;

            // Back commits the mixture: the model, the line background, the chip and the thumbnail
            // all take the edited colour.
            Device.Back();

            Assert.IsType<MainPage>(Device.Page);
            Assert.Equal(edited, Model.Current.GetPaint(3));
            Assert.Equal(edited.Color, ((SolidColorBrush)page.TheTileEditor.Line0Grid.Background).Color);
            Assert.Equal(edited.Color, page.Chip(3).Color);
            Assert.NotSame(thumbnailImage, page.Thumbnail(0).TheImage.Source);

            // The editor now opens on the edited paint; clearing blanks it and shrinks the sample
            // ellipse to zero width.
            mixer = OpenPaintEditor(page, 3).ThePaintMixer;
            Device.ClickAppBar("清除");
            Assert.True(mixer.PaintMixture.IsBlank);
            Assert.Equal(0, mixer.SampleColorEllipse.Width);
            // Restore returns to the paint read at launch, not to the edited paint this session
            // opened with.
            Device.ClickAppBar("还原原始颜色");
            Assert.Equal(original, mixer.PaintMixture);
            // Cancel leaves without committing, so the model keeps the earlier edit.
            Device.ClickAppBar("取消颜色更改");

            Assert.IsType<MainPage>(Device.Page);
            Assert.Equal(edited, Model.Current.GetPaint(3));

            // Paint 13 starts blank; mixed, then cleared, its chip shows blank again.
            mixer = OpenPaintEditor(page, 13).ThePaintMixer;
            Device.Press(mixer.BlueTube.LayoutRoot);
            Device.Move(mixer.BlueTube.LayoutRoot, new Point(40, 0));
            Device.Release();
            Device.Back();
            // A paint with volume hides its blank label.
            Assert.Equal(0, page.Chip(13).BlankTextBlock.Opacity);
            OpenPaintEditor(page, 13);
            Device.ClickAppBar("清除");
            Device.Back();
            Assert.Equal(1, page.Chip(13).BlankTextBlock.Opacity);
            // Once cleared, the chip shows white, the colour a blank mixture takes.
            Assert.Equal(Colors.White, page.Chip(13).Color);
        }

        [Fact]
        public void SettingsShowAndChangeTheSettingsWhichTheMainPageAndThePinnedTilesFollow()
        {
            var page = Launch();
            // Tile 3 gets text so it has content to show as the back of tile 0, which is then
            // pinned.
            Device.Tap(page.Thumbnail(3));
            Device.Type(page.TheTileEditor.Line0TextBox, "milk");
            Device.Tap(page.Thumbnail(0));
            Device.ClickAppBar("pin");
            Device.ClickAppBar("settings");
            var settings = (SettingsPage)Device.Page;
            var pickers = new[] { settings.DoubleSidedPicker, settings.TimeFormatPicker, settings.ShowSecondsPicker, settings.DisableRemindersPicker };

            // The pickers start on the default settings, read from each selected item's Tag
            // string.
            Assert.Equal(new[] { "False", "TwelveHour", "False", "False" }, pickers.Select(p => (string)((ListPickerItem)p.SelectedItem).Tag));
            // Index 0 turns double-sided tiles on, index 2 picks the leading-zero 24-hour format,
            // and index 0 turns on seconds and disables new reminders.
            Device.Choose(settings.DoubleSidedPicker, 0);
            Device.Choose(settings.TimeFormatPicker, 2);
            Device.Choose(settings.ShowSecondsPicker, 0);
            Device.Choose(settings.DisableRemindersPicker, 0);
            Device.Back();

            // With double-sided tiles on, tile 3 becomes the back of tile 0 and is marked pinned
            // with its front.
            Assert.Same(Model.Current.GetTile(0), Model.Current.GetTile(3).OtherSide);
            Assert.True(Model.Current.GetTile(3).IsPinned);
            var screen = Device.ScreenText().Split(Environment.NewLine);
            Assert.Contains("front", screen);
            Assert.Contains("back", screen);
            Assert.All(Clocks(page), c => Assert.Equal(TimeFormat.TwentyFourHourLeadingZero, c.TimeFormat));
            Assert.Equal(Visibility.Visible, page.CurrentTimeSecondsTextBlock.Visibility);
            Device.Tap(page.TheTileEditor.Line1Selector);
            Device.Tap(page.ReminderSettingsButton);
            // With reminders disabled, the panel for a new reminder starts on None.
            Assert.True(((ITileEditorSite)page).ReminderPanel.NoneButton.IsChecked);

            // Deactivating writes the Start tile: tile 0 takes tile 3's image as its back, saved
            // under Shared/ShellContent in isolated storage.
            Device.Deactivate();

            var shellTile = Device.StartTiles.Single(t => t.NavigationUri.OriginalString == "/MainPage.xaml?Tile=0");
            Assert.Equal("isostore:/Shared/ShellContent/TileImage3.jpg", ((StandardTileData)shellTile.Data).BackBackgroundImage.OriginalString);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("Shared/ShellContent/TileImage3.jpg"));
            // A fresh launch still shows the chosen format, so it was saved with the model.
            page = Launch();
            Assert.All(Clocks(page), c => Assert.Equal(TimeFormat.TwentyFourHourLeadingZero, c.TimeFormat));
        }

        [Fact]
        public void HelpOpensAboutWhoseLinksAndButtonsOpenTheBrowserTheMailAndTheStore()
        {
            Launch();
            Device.ClickAppBar("help");
            var help = (HelpPage)Device.Page;
            // Both about buttons open the about page; the first is checked and left with Back.
            Device.Tap(help.AboutButton1);
            Assert.IsType<AboutPage>(Device.Page);
            Device.Back();
            Device.Tap(help.AboutButton2);
            var about = (AboutPage)Device.Page;

            Assert.Contains("Reminder Tiles version 1.1.1", Device.ScreenText().Split(Environment.NewLine));
            Assert.True(about.TheBell.IsRinging);
            // Tapping the version text stops the bell that rings when the page opens.
            Device.Tap(about.VersionTextBlock);
            Assert.False(about.TheBell.IsRinging);
            // Each of the six taps opens one launcher task, recorded in tap order.
            foreach (var element in new UIElement[] { about.ReminderTilesWebSiteLink, about.Logo, about.EmailAddressLink, about.ReportProblemButton, about.MakeSuggestionButton, about.RateAppButton })
                Device.Tap(element);

            Assert.Equal(6, Device.OpenedTasks.Count);
            // The two browser tasks come from the web site link and the logo.
            Assert.Equal(new[] { "http://northwind.example/remindertiles/", "http://northwind.example/" },
                Device.OpenedTasks.OfType<WebBrowserTask>().Select(t => t.Uri.OriginalString));
            var emails = Device.OpenedTasks.OfType<EmailComposeTask>().ToList();
            // The three emails come, in order, from the address link and the report and suggestion
            // buttons.
            Assert.Equal(new[] { "Reminder Tiles support request", "Reminder Tiles problem report", "Reminder Tiles suggestion" }, emails.Select(e => e.Subject));
            Assert.All(emails, e => Assert.Equal("support@northwind.example", e.To));
            Assert.All(emails, e => Assert.Contains("version 1.1.1", e.Body));
            // The rate button, tapped last, opens the store review task.
            Assert.IsType<MarketplaceReviewTask>(Device.OpenedTasks.Last());

            // Back from a task on the same page, one tap still opens one task.
            Device.SwitchAwayAndBack();
            Device.Tap(about.ReportProblemButton);
            // The count goes from 6 to 7, so the button opened exactly one task after the return.
            Assert.Equal(7, Device.OpenedTasks.Count);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void AnExceptionThatAppCodeLetsEscapeIsOfferedToSupportAsAnEmail(int answer, bool emailed)
        {
            // A damaged model file: Model.Current lets the read error escape rather than replace it with defaults.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // A header string and one int, then nothing, so loading the model runs past the end of
            // the stream.
            writer.Write("ReminderTiles");
            writer.Write(1);
            Util.SaveBufferToIsolatedStorageFile(stream.ToArray(), "Model");
            // Queues the reply to the apology box: 0 goes on to the email and 1 declines it, as
            // the InlineData rows pair them.
            Device.AnswerMessageBoxes(answer);

            Launch();

            // Exactly one exception escaped and exactly one message box showed, with the apology
            // as its first text.
            var escaped = Assert.Single(Device.UnhandledExceptions);
            Assert.Equal("Our Sincere Apologies", Assert.Single(Device.MessageBoxes)[0]);
            Assert.Equal(emailed ? 1 : 0, Device.OpenedTasks.Count);
            if (emailed)
            {
                var email = Assert.IsType<EmailComposeTask>(Device.OpenedTasks[0]);
                Assert.Equal("support@northwind.example", email.To);
                // The subject names the escaped exception's type.
                Assert.Equal("Reminder Tiles Error (" + escaped.GetType().Name + ")", email.Subject);
                Assert.Contains(escaped.ToString(), email.Body);
                var inners = new List<Exception>();
                // Walks the InnerException chain; the end-of-stream error from the short file must
                // be in it.
                for (var inner = escaped.InnerException; inner != null; inner = inner.InnerException)
                    inners.Add(inner);
                Assert.Contains(inners, e => e is EndOfStreamException);
                // Each inner exception follows a "--" line in the body.
                Assert.All(inners, e => Assert.Contains("--" + Environment.NewLine + e, email.Body));
            }
            // The expected exception is removed from the device's record once it has been checked.
            Device.UnhandledExceptions.Clear();
        }

        // The rules the paint editor rests on.

        [Theory]
        [InlineData(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }, 255, 255, 255, 0)]
        [InlineData(new byte[] { 1, 0, 0, 0, 0, 0, 0, 1 }, 255, 127, 127, 2)]
        [InlineData(new byte[] { 0, 0, 0, 3, 0, 0, 0, 0 }, 0, 255, 255, 3)]
        [InlineData(new byte[] { 0, 0, 0, 0, 2, 0, 0, 0 }, 255, 0, 255, 2)]
        [InlineData(new byte[] { 0, 0, 0, 0, 0, 1, 0, 0 }, 255, 255, 0, 1)]
        [InlineData(new byte[] { 0, 1, 1, 0, 0, 0, 0, 0 }, 0, 127, 127, 2)]
        [InlineData(new byte[] { 0, 0, 0, 0, 0, 0, 1, 3 }, 191, 191, 191, 4)]
        public void AMixtureIsTheShareOfPaintThatDoesNotAbsorbEachChannel(byte[] paints, byte r, byte g, byte b, int volume)
        {
            // In every row the volume is the sum of the eight amounts, such as 1 + 3 = 4 in the
            // last row, and a volume of zero is exactly when the mixture is blank.
            var mixture = PaintMixture.FromPaints(paints);

            Assert.Equal(Color.FromArgb(255, r, g, b), mixture.Color);
            Assert.Equal(volume, mixture.Volume);
            Assert.Equal(volume == 0, mixture.IsBlank);
        }

        [Fact]
        public void APackedMixtureKeepsRedInTheTopByteAndUnpacksToTheSamePaints()
        {
            var mixture = PaintMixture.FromPaints(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            // The eight amounts pack one per byte with the first paint, red by the test's name, in
            // the top byte, so 1 to 8 gives 0x0102030405060708.
            Assert.Equal(0x0102030405060708L, mixture.PaintsAsInt64);
            // Unpacking the Int64 gives back the same eight amounts.
            Assert.Equal(mixture.Paints, PaintMixture.FromPaints(mixture.PaintsAsInt64).Paints);
        }

        [Theory]
        [InlineData(255, 0, 0, 100, 0)]
        [InlineData(255, 255, 255, 20, 0)]
        [InlineData(0x80, 0x40, 0x20, 100, 2)]
        [InlineData(0x1E, 0x90, 0xFF, 20, 6)]
        public void GoalSeekingFindsAMixtureCloseToTheColourWithinTheLimit(byte r, byte g, byte b, byte maxPaint, int tolerance)
        {
            // maxPaint caps every paint amount, and each channel must land within the row's
            // tolerance; the first two rows must match exactly.
            var mixture = PaintMixture.CalculatePaintsFromColor(Color.FromArgb(255, r, g, b), maxPaint);

            Assert.All(mixture.Paints, p => Assert.InRange(p, 0, maxPaint));
            Assert.InRange(mixture.Color.R, r - tolerance, r + tolerance);
            Assert.InRange(mixture.Color.G, g - tolerance, g + tolerance);
            Assert.InRange(mixture.Color.B, b - tolerance, b + tolerance);
        }

        [Theory]
        [InlineData(new byte[] { 10, 0, 0, 0, 0, 0, 0, 30 }, PaintMixture.RedIndex, 255, 0, 0, true)]
        [InlineData(new byte[] { 10, 0, 0, 0, 0, 0, 0, 30 }, PaintMixture.WhiteIndex, 255, 0, 0, true)]
        [InlineData(new byte[] { 10, 0, 0, 0, 0, 0, 0, 0 }, -1, 255, 0, 0, false)]
        // The mixture's byte colour is further from the target than its exact colour, which no step betters.
        [InlineData(new byte[] { 1, 0, 0, 4, 0, 4, 0, 5 }, PaintMixture.RedIndex, 184, 238, 165, false)]
        public void AGoalSeekStepMovesOnlyTheAllowedPaintsAndReportsWhetherItGotCloser(byte[] paints, int excluded, byte r, byte g, byte b, bool moved)
        {
            var target = Color.FromArgb(255, r, g, b);
            var mixture = PaintMixture.FromPaints(paints);
            // The distance before the step, to compare with the distance after it.
            var before = Util.GetColorDifference(mixture.Color, target);

            // GetCloserTo changes the mixture in place and returns whether it moved; a row with -1
            // holds no paint fixed.
            Assert.Equal(moved, mixture.GetCloserTo(target, 100, excluded));

            Assert.Equal(moved, Util.GetColorDifference(mixture.Color, target) < before);
            // An excluded paint keeps its amount whatever the step does.
            if (excluded >= 0)
                Assert.Equal(paints[excluded], mixture.Paints[excluded]);
        }

        [Fact]
        public void AMixerClearsBeforeAnyTubeIsChosenAndAReplacedTargetColourSeeksOneStepATick()
        {
            Launch();
            var mixer = new PaintMixer();
            // Clearing works on a new mixer before any tube has been chosen.
            mixer.ClearPaintMixture();
            Assert.True(mixer.PaintMixture.IsBlank);

            mixer.PaintMixture = Model.GetDefaultPaint(3);
            Device.Pump(); // the white tube is chosen, and goal seeking keeps it fixed
            var oneStep = mixer.PaintMixture;
            // The expected result is one step toward blue with white held fixed, taken from the
            // mixture before the target is set.
            oneStep.GetCloserTo(Colors.Blue, 100, PaintMixture.WhiteIndex);
            mixer.TargetColor = Colors.Red;
            // Only the last target of the two counts, and one pumped tick applies a single step
            // toward it.
            mixer.TargetColor = Colors.Blue;
            Device.Pump(1);

            Assert.Equal(oneStep, mixer.PaintMixture);
            mixer.TargetColor = null;
        }

        // The rules the settings pickers rest on.

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        [InlineData("unknown", 0)]
        public void APickerBoundByTagStartsAtTheValuesItemAndHandsOnOnlyTheTagsChosenLater(object initialValue, int initialIndex)
        {
            var picker = new ListPicker();
            picker.Items.Add(new ListPickerItem { Tag = "True" });
            picker.Items.Add(new ListPickerItem { Tag = "False" });
            var handedOn = new List<string>();

            // BindByTag selects the item whose tag matches the value, falls back to index 0 when
            // none matches, and hands on nothing for that first selection.
            picker.BindByTag(initialValue, handedOn.Add);
            Assert.Equal(initialIndex, picker.SelectedIndex);
            Assert.Empty(handedOn);
            picker.SelectedIndex = 1 - initialIndex;

            // A later change hands on just the newly chosen tag.
            Assert.Equal(new[] { (string)((ListPickerItem)picker.SelectedItem).Tag }, handedOn);
        }

        [Theory]
        [InlineData("True", true)]
        [InlineData("False", false)]
        [InlineData("true", null)]
        [InlineData(" True", null)]
        [InlineData("", null)]
        public void OnlyTheInvariantBooleanNamesParse(string text, bool? expected)
        {
            // Only the exact names "True" and "False" parse; other case, leading spaces or empty
            // text throw FormatException.
            if (expected.HasValue)
                Assert.Equal(expected.Value, text.ParseInvariantBoolean());
            else
                Assert.Throws<FormatException>(() => text.ParseInvariantBoolean());
        }
    }
}
