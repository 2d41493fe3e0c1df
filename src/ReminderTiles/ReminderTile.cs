/*
 * Groups the ReminderLines of one tile page and ties the page to a pinned phone shell tile. The
 * lines are persisted as a counted list. Initialize then pads the list and gives each line its
 * tile and index. A dirty flag rises from lines to tile to Model. When tiles are double-sided,
 * indexes 0–2 are fronts paired with backs at index plus 3. Pinning first renders JPEG images of
 * both sides into isolated storage, then creates or updates the shell tile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using System.Linq;

namespace ReminderTiles
{
	[DebuggerDisplay("ReminderTile {Index}")]
	public class ReminderTile
	{
		public static readonly AggregateIOWithKeys<ReminderTile> IO = new AggregateIOWithKeys<ReminderTile>("ReminderTile", typeof(Keys),
			reader => new ReminderTile(reader), (v, w) => v.Write(w));
		public static readonly AggregateIO<List<ReminderLine>> ReminderLinesIO =
			new AggregateIO<List<ReminderLine>>("ReminderLines", reader => Util.ReadListWithCount<ReminderLine>(reader),
			(lines, writer) => Util.WriteListWithCount(lines, writer, ReminderLine.IO));

		private enum Keys { Lines = 1 }
		private List<ReminderLine> _lines;
		private bool _isDirty;

		public ReminderTile()
		{
			_lines = new List<ReminderLine>();
		}
		public void Initialize(Model model, int index)
		{
			Model = model;
			Index = index;

			for (int count = Math.Max(_lines.Count, Model.ExpectedLineCount), i = 0; i < count; i++)
			{
				if (i >= _lines.Count)
				{
					// If there are fewer lines than we expected (for example, the saved data was written by older code)
					// we add the missing lines at the end of the page.
					var line = new ReminderLine();
					_lines.Add(line);
				}
				_lines[i].Initialize(this, i);
			}
		}
		/// <summary>
		/// Model and Index stay unset until Initialize runs.
		/// </summary>
		private ReminderTile(ObjectReader reader)
		{
			_lines = reader.Get<List<ReminderLine>>((byte)Keys.Lines);
		}
		private void Write(ObjectWriter writer)
		{
			writer.WriteWithKey((byte)Keys.Lines, _lines, ReminderLinesIO);
		}
		public Model Model { get; private set; }
		public int Index { get; private set; }

		public IEnumerable<ReminderLine> Lines { get { return _lines; } }
		public int LineCount { get { return _lines.Count; } }
		public ReminderLine FirstLine { get { return _lines[0]; } }
		public ReminderLine LastLine { get { return _lines[_lines.Count - 1]; } }
		public int PaintIndex
		{
			get
			{
				var paintIndexes = PaintIndices;
				// Returns the shared paint index, or -1 when lines use different paints or the
				// tile has no lines.
				return paintIndexes.Length == 1 ? paintIndexes[0] : -1;
			}
			set
			{
				if (value < 0)
					throw new InvalidOperationException("Can set PaintIndex to -1");
				// Each line's setter marks the tile dirty and fires a change only for lines whose
				// paint actually differs.
				foreach (var line in _lines)
					line.PaintIndex = value;
			}
		}
		public int[] PaintIndices
		{
			get { return _lines.Select(l => l.PaintIndex).Distinct().ToArray(); }
		}

		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				// Only a change to true propagates to Model.IsDirty; clearing leaves the model
				// flag alone.
				if (_isDirty != value)
				{
					_isDirty = value;
					if (value)
						Model.IsDirty = true;
				}
			}
		}
		/// <summary>
		/// Indicates whether a shell tile is pinned for this reminder tile
		/// </summary>
		public bool IsPinned { get; internal set; }
		/// <summary>
		/// FindShellTile matches pinned shell tiles by this URI, and reminders use it for
		/// navigation.
		/// </summary>
		public Uri NavigationUri { get { return new Uri(string.Format("/MainPage.xaml?Tile={0}", Index), UriKind.Relative); } }
		public string ShellTileImagePath { get { return string.Format("/Shared/ShellContent/TileImage{0}.jpg", Index); } }
		public bool IsBackTile
		{
			get
			{
				if (Model.AreTilesDoubleSided == false)
					return false;

				// With double-sided tiles, index 4 is a back tile while index 1 is a front.
				return Index >= 3;
			}
		}
		public ReminderTile OtherSide
		{
			get
			{
				if (Model.AreTilesDoubleSided == false)
					throw new InvalidOperationException("Shell tiles are currently single-sided");

				// The 3th tile on the page (from zero) is the back of the 0th tile.
				if (Index < 3)
					return Model.GetTile(Index + 3);
				return Model.GetTile(Index - 3);
			}
		}

		public ReminderLine GetLine(int lineIndex)
		{
			return _lines[lineIndex];
		}

		public bool IsBlank()
		{
			return _lines.FirstOrDefault(line => !line.IsBlank) == null;
		}

		/// <summary>
		/// The store is opened on first use and handed back through ref, so the caller can share
		/// one store across both sides and dispose it. A blank back tile has its image deleted
		/// rather than rendered at 173 pixels.
		/// </summary>
		public void SaveShellTileBitmap(ref IsolatedStorageFile userStore)
		{
			if (userStore == null)
				userStore = IsolatedStorageFile.GetUserStoreForApplication();

			string path = ShellTileImagePath;
			if (IsBackTile && IsBlank())
			{
				if (userStore.FileExists(path))
					userStore.DeleteFile(path);
			}
			else
			{
				RenderAsBitmap(userStore, 173, path);
			}
		}

		public void PinShellTile()
		{
			ReminderTile frontTile, backTile;
			if (Model.AreTilesDoubleSided == false)
			{
				frontTile = this;
				backTile = null;
			}
			else
			{
				// Either side may be pinned; both resolve to the same front/back pair.
				frontTile = IsBackTile ? OtherSide : this;
				backTile = IsBackTile ? this : OtherSide;
			}

			// Save bitmaps for both sides.
			IsolatedStorageFile userStore = null;
			frontTile.SaveShellTileBitmap(ref userStore);
			if (backTile != null)
				backTile.SaveShellTileBitmap(ref userStore);
			// userStore is non-null here because the front tile's save always assigns it.
			userStore.Dispose();

			ShellTile shellTile = frontTile.FindShellTile();
			shellTile.CreateOrUpdate(frontTile, backTile);

			Model.UpdateShellTiles();
		}

		public void UnpinShellTile()
		{
			// Unpin the shell tiles.
			ShellTile shellTile = this.FindShellTile();
			// Delete failures are ignored, and the model's shell tiles are still updated.
			if (shellTile != null)
			{
				try
				{
					// This can throw under debugger.
					shellTile.Delete();
				}
				catch (InvalidOperationException) { }
			}

			Model.UpdateShellTiles();
		}

		internal ShellTile FindShellTile()
		{
			// Only the front tile's URI belongs to the shell tile, so back tiles search with their
			// front side. The search returns null when nothing is pinned.
			if (IsBackTile)
				return OtherSide.FindShellTile();

			var thisUri = NavigationUri;
			return ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri == thisUri);
		}
		/// <summary>
		/// FileMode.Create overwrites any earlier image at the path; the JPEG is saved at quality
		/// 100 with the bitmap's own size.
		/// </summary>
		private void RenderAsBitmap(IsolatedStorageFile userStore, int size, string path)
		{
			// Create a bitmap of the required size.
			WriteableBitmap bitmap = TileRenderer.RenderAsBitmap(this, size);

			// Save the bitmap to isolated storage at the given path.
			using (var stream = new IsolatedStorageFileStream(path, System.IO.FileMode.Create, userStore))
				bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
		}
	}
}
