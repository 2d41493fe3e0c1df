/*
 * A Grid that, once loaded, places a right-aligned bullet in an indent column (20 by default) and
 * moves all existing children into a star-width second column.
 */
namespace ReminderTiles.Help
{
	using System.Windows;
	using System.Windows.Controls;

	public class Bullet: Grid
	{
		public Bullet(): this(20) { }
		protected Bullet(double indent)
		{
			this.Loaded += (sender, e) => {
				// Later Loaded events are skipped once the columns exist.
				if(ColumnDefinitions.Count > 1)
					return;
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(indent) });
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				foreach(var item in Children)
				{
					var element = item as FrameworkElement;
					if(element != null)
						Grid.SetColumn(element, 1);
				}
				Children.Add(new TextBlock
				{
					Text = "•",
					FontSize = Util.PhoneFontSizeMediumLarge,
					FontFamily = Util.PhoneFontFamilyNormal,
					Margin = new Thickness(0, 8, 4, 8),
					HorizontalAlignment = HorizontalAlignment.Right,
				});
			};
		}
	}
}
