/*
 * A help page where both about buttons share one click handler, which navigates to the relative
 * AboutPage.xaml.
 */
namespace ReminderTiles
{
	using System;
	using Microsoft.Phone.Controls;

	public partial class HelpPage: PhoneApplicationPage
	{
		public HelpPage()
		{
			InitializeComponent();
			AboutButton1.Click += AboutButton_Click;
			AboutButton2.Click += AboutButton_Click;
		}

		private void AboutButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
		}
	}
}
