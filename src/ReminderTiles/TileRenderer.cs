/*
 * Draws a reminder tile as a 228-unit square canvas of up to six colored bands, each with its text
 * and, when set, a small clock. The canvas can be rasterized to a bitmap of any size. Text and
 * clock colors follow Util.NeedWhiteForeground for each band's color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;

namespace ReminderTiles
{
	public static class TileRenderer
	{
		const int LineHeight = 38;
		const int MaxLineCount = 6;
		const int TileSize = 228;
		const int LeftMargin = 14;
		const int RightMargin = 6;
		const double ClockScale = .28;
		const string FontFamilyResourceName = "PhoneFontFamilySemiBold";
		const double FontSize = 26.5;

		public static WriteableBitmap RenderAsBitmap(ReminderTile tile, int size)
		{
			var canvas = TileRenderer.RenderAsCanvas(tile);
			var wb = new WriteableBitmap(size, size);
			var transform = new ScaleTransform();
			// Maps the 228-unit canvas onto the requested size; for example, 336 gives a scale of
			// 336/228 ≈ 1.47.
			transform.ScaleX = transform.ScaleY = size / canvas.Width;
			wb.Render(canvas, transform);
			wb.Invalidate();
			return wb;
		}

		public static Canvas RenderAsCanvas(ReminderTile tile)
		{
			var canvas = new Canvas();
			canvas.Width = canvas.Height = TileSize;
			var resources = Application.Current.Resources;
			var fontFamily = (FontFamily)resources[FontFamilyResourceName];
			// Six bands of 38 units fill the tile exactly (6 × 38 = 228); lines beyond six are not
			// drawn.
			var lineCount = Math.Min(MaxLineCount, tile.LineCount);
			for(var i = 0; i < lineCount; i++)
			{
				var line = tile.GetLine(i);
				var lastLine = i == lineCount - 1;
				// Every band but the last is one unit taller and overlaps the next, while the last
				// ends exactly at 228.
				var rectangle = new Rectangle {
					Fill = new SolidColorBrush(line.Color),
					Width = TileSize,
					Height = LineHeight + (lastLine ? 0 : 1),
				};
				rectangle.RenderTransform = new TranslateTransform { Y = i * LineHeight };
				canvas.Children.Add(rectangle);
				var needWhiteForeground = Util.NeedWhiteForeground(line.Color);
				// The trim only decides whether a text block is needed; the untrimmed text is what
				// gets shown.
				var text = line.Text.TrimEnd();
				if(text.Length > 0)
				{
					var textBlock = new TextBlock {
						Text = line.Text,
						Width = TileSize,
						Height = LineHeight,
						Foreground = needWhiteForeground ? Util.WhiteBrush : Util.BlackBrush,
						FontFamily = fontFamily,
						FontSize = FontSize,
						TextWrapping = TextWrapping.Wrap,
					};
					textBlock.RenderTransform = new TranslateTransform { X = LeftMargin, Y = i * LineHeight };
					canvas.Children.Add(textBlock);
				}
				if(line.HasReminder)
				{
					var clock = new Clock
					{
						Time = line.ReminderTime,
						Scale = ClockScale,
						Background = rectangle.Fill,
						Brush = needWhiteForeground ? Util.WhiteBrush : Util.BlackBrush,
						TimeFormat = tile.Model.TimeFormat,
					};
					// Centers the clock vertically in its band and right-aligns it 6 units from
					// the tile edge.
					var verticalOffset = (LineHeight - clock.LayoutRoot.Height) / 2;
					clock.RenderTransform = new TranslateTransform {
						X = TileSize - RightMargin - clock.LayoutRoot.Width,
						Y = i * LineHeight + verticalOffset,
					};
					canvas.Children.Add(clock);
				}
			}
			return canvas;
		}
	}
}
