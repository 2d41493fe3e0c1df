using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Media;

namespace ReminderTiles
{
    public partial class AboutPage : PhoneApplicationPage
    {
        private static readonly Brush LinkHighlightColor = new SolidColorBrush(Color.FromArgb(150, 255, 255, 0));
        private bool _areHandlersAttached;

        // Constructor
        public AboutPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            VersionTextBlock.Text = string.Format("Reminder Tiles version {0}", AppVersionInfo.ThreePartVersion);

            // signal that the instrument is ringing, causing the bell to do a wee little ringing motion; reset when the user taps the version number
            TheBell.IsRinging = true;

            // These handlers are attached on the first navigation to the page only, so returning
            // to the page does not add another copy of each one.
            if (_areHandlersAttached)
                return;
            _areHandlersAttached = true;

            VersionTextBlock.Tap += delegate
            {
                TheBell.IsRinging = false;
            };

            ReminderTilesWebSiteLink.Tap += delegate
            {
                // The highlight stays on the link for the lifetime of the page, marking the last
                // link that was followed.
                ReminderTilesWebSiteLink.Background = LinkHighlightColor;   // indicate which link we just followed in case the user gets lost on the Web site
                Util.BrowseToUrl("http://northwind.example/remindertiles/");
            };

            EmailAddressLink.Tap += delegate
            {
                EmailAddressLink.Background = LinkHighlightColor;   // indicate which link we just followed in case the user gets lost on the Web site
                Util.ComposeEmail(
                    "support@northwind.example",
                    "Reminder Tiles support request",
                    "You're using Reminder Tiles version " + AppVersionInfo.ThreePartVersion + ".  How can we help?\n\n\n\nMay we contact you about this issue?\n[_]Yes  [_]No");
            };

            Logo.Tap += delegate
            {
                Logo.Background = LinkHighlightColor;   // indicate which link we just followed in case the user gets lost on the Web site
                Util.BrowseToUrl("http://northwind.example/");
            };

            RateAppButton.Tap += delegate
            {
                try
                {
                    // Showing the review task throws InvalidOperationException outside a released
                    // install, such as under the debugger, so that exception is swallowed.
                    new MarketplaceReviewTask().Show();
                }
                catch (InvalidOperationException)
                {
                    // only valid for released apps - produces an error when running from within the debugger
                }
            };

            ReportProblemButton.Tap += delegate
            {
                Util.ComposeEmail(
                    "support@northwind.example",
                    "Reminder Tiles problem report",
                    "Thank you for your problem report regarding Reminder Tiles version " + AppVersionInfo.ThreePartVersion +
                    ".  Please enter details of the problem here:\n\n\n\nMay we contact you about this problem?\n[_]Yes  [_]No");
            };

            MakeSuggestionButton.Tap += delegate
            {
                Util.ComposeEmail(
                    "support@northwind.example",
                    "Reminder Tiles suggestion",
                    "Thank you for your suggestion regarding Reminder Tiles version " + AppVersionInfo.ThreePartVersion +
                    ".  Please enter your suggestion here:\n\n\n\nMay we contact you about this suggestion?\n[_]Yes  [_]No");
            };
        }
    }
}
