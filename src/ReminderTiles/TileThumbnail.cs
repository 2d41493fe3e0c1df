using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ReminderTiles
{
	public partial class TileThumbnail : UserControl
	{
		private ReminderTile _tile;
		private bool _isSelected;
		private DispatcherTimer _thumbnailUpdateTimer;
		private Model.Events _modelEvents;

		/// <summary>
		/// Thumbnail of one ReminderTile. Redraws are routed through a one-shot timer, so a burst
		/// of model changes while editing ends up as a single render on a later dispatcher pass.
		/// </summary>
		public TileThumbnail()
		{
			InitializeComponent();

			// Required to run the application in the designer (Please do not remove).
			if (DesignerProperties.IsInDesignTool) return;

			// Setup the timer that auto-refreshes the thumbnail.
			_thumbnailUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1) };
			_thumbnailUpdateTimer.Tick += _thumbnailUpdateTimer_Tick;
			_thumbnailUpdateTimer.Start();

			// Let us know when text, paint or time format changes.
			_modelEvents = Model.Current.GetEvents();
			// Plain assignment, not +=, so each handler replaces whatever the Events object held
			// before.
			_modelEvents.ReminderLineChanged =_modelEvents_ReminderLineChanged;
			_modelEvents.PaintChanged = _modelEvents_PaintChanged;
			_modelEvents.TimeFormatChanged = UpdateUiFromModelAsync;
		}

		public ReminderTile Tile
		{
			get { return _tile; }
			set
			{
				// Setting the same tile again is ignored, so there is no redundant render.
				if (_tile != value)
				{
					_tile = value;
					UpdateUiFromModel();
				}
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;

					if (_isSelected)
						LayoutRoot.BorderBrush = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["PhoneAccentBrush"];
					else
						LayoutRoot.BorderBrush = null;
				}
			}
		}

		private void _modelEvents_ReminderLineChanged(ReminderLine line)
		{
			if (line.Tile == Tile)
				_thumbnailUpdateTimer.Start();
		}
		/// <summary>
		/// Only tiles that have at least one line using the changed paint are redrawn. This assumes
		/// Tile is already set.
		/// </summary>
		private void _modelEvents_PaintChanged(int paintIndex)
		{
			if (Tile.Lines.FirstOrDefault(line => line.PaintIndex == paintIndex) != null)
				UpdateUiFromModelAsync();
		}

		private void _thumbnailUpdateTimer_Tick(object sender, EventArgs e)
		{
			_thumbnailUpdateTimer.Stop();
			// Stop comes first, so the timer stays one-shot until something starts it again.
			UpdateUiFromModel();
		}

		private void UpdateUiFromModelAsync()
		{
			// To avoid wasting time while the user is busy editing, we defer updating
			// the thumbnail with the current model state to the timer.
			if (!_thumbnailUpdateTimer.IsEnabled)
				_thumbnailUpdateTimer.Start();
		}

		private void UpdateUiFromModel()
		{
			// There is nothing to draw before Tile is assigned. 144 is the thumbnail size passed
			// to the renderer.
			if (Tile != null)
				TheImage.Source = TileRenderer.RenderAsBitmap(Tile, 144);
		}
	}
}
