/*
 * Holds the app's persistent state as a lazily loaded singleton: time format, a paint palette,
 * reminder tiles and display flags. Current reads it from isolated storage through a binary
 * formatter, pads it to the expected sizes, then reconciles it with scheduled reminders and pinned
 * shell tiles. Setters mark it dirty and notify registered Events objects. SaveIfDirty writes the
 * file, refreshes dirty pinned tiles and then clears the dirty flags.
 */
namespace ReminderTiles
{
	using System;
	using System.Collections.Generic;
	using System.IO.IsolatedStorage;
	using System.Linq;
	using Microsoft.Phone.Scheduler;
	using Microsoft.Phone.Shell;

	public class Model
	{
		public const int DefaultPaintIndex = 10;
		public const int ExpectedPaintCount = 20;
		public const int ExpectedTileCount = 6;
		public const int ExpectedLineCount = 6;
		/// <summary>
		/// GetReminderKind treats a BeginTime at or after this as disabled; the value is the date
		/// part of DateTime.MaxValue minus five days.
		/// </summary>
		public static readonly DateTime DisabledReminderMinDateTime = DateTime.MaxValue.AddDays(-5).Date;
		TimeFormat _timeFormat;
		List<PaintMixture> _paints;
		List<ReminderTile> _tiles;
		bool _isDirty;

		/// <summary>
		/// Besides notifying listeners, a change marks each pinned tile dirty, so SaveIfDirty
		/// refreshes it with the new format.
		/// </summary>
		public TimeFormat TimeFormat { get { return _timeFormat; } set { if (_timeFormat != value) { _timeFormat = value; IsDirty = true; _eventHandlers.ForEach(ev => ev.TimeFormatChanged.Call()); foreach (var tile in _tiles.Where(t => t.IsPinned)) tile.IsDirty = true; } } }
		public IEnumerable<PaintMixture> Paints { get { return _paints; } }
		public int PaintCount { get { return _paints.Count; } }
		public IEnumerable<ReminderTile> Tiles { get { return _tiles; } }
		public int TileCount { get { return _tiles.Count; } }
		/// <summary>
		/// While any SuppressDirtying scope is open, the assignment is dropped, so IsDirty keeps
		/// its old value.
		/// </summary>
		public bool IsDirty { get { return _isDirty; } set { if (_dirtyingSuppressionCount == 0) _isDirty = value; } }
		public bool CurrentTimeClockShowsSeconds { get { return _currentTimeClockShowsSeconds; } set { if (_currentTimeClockShowsSeconds != value) { _currentTimeClockShowsSeconds = value; IsDirty = true; _eventHandlers.ForEach(ev => ev.CurrentTimeClockShowsSecondsChanged.Call()); } } }
		public bool DisableNewRemindersByDefault { get { return _disableNewRemindersByDefault; } set { if (_disableNewRemindersByDefault != value) { _disableNewRemindersByDefault = value; IsDirty = true; } } }
		public bool AreTilesDoubleSided { get { return _areTilesDoubleSided; } set { if (_areTilesDoubleSided != value) { _areTilesDoubleSided = value; IsDirty = true; _eventHandlers.ForEach(ev => ev.AreTilesDoubleSidedChanged.Call()); } } }

		bool _currentTimeClockShowsSeconds;
		bool _disableNewRemindersByDefault;
		bool _areTilesDoubleSided;

		public class Events
		{
			public Action<ReminderLine> ReminderLineChanged;
			public Action<ReminderTile> IsPinnedChanged;
			public Action<Int32> PaintChanged;
			public Action TimeFormatChanged;
			public Action CurrentTimeClockShowsSecondsChanged;
			public Action AreTilesDoubleSidedChanged;
		}
		WeakReferenceList<Events> _eventHandlers = new WeakReferenceList<Events>();
		public Events GetEvents() { return _eventHandlers.Add(new Events()); }

		static AggregateIO[] AggregateIOs;
		static FastBinaryFormatter<Model> _modelFormatter;
		const string ModelFileName = "Model";

		/// <summary>
		/// Byte tags for the serialized fields; reading looks values up by these numbers, so a
		/// stored file only matches if they stay the same.
		/// </summary>
		enum Keys
		{
			TimeFormat = 1,
			Paints = 2,
			Tiles = 3,
			CurrentTimeClockShowsSeconds = 4,
			DisableNewRemindersByDefault = 5,
			AreTilesDoubleSided = 6,
		}
		public static readonly AggregateIOWithKeys<Model> IO = new AggregateIOWithKeys<Model>(ModelFileName, typeof(Keys),
			r => new Model(r), 
			(v, w) => v.Write(w)
		);
		public static readonly AggregateIO<List<PaintMixture>> PaintMixturesIO = new AggregateIO<List<PaintMixture>>("PaintMixtures",
			reader => Util.ReadListWithCount<PaintMixture>(reader),
			(paints, writer) => Util.WriteListWithCount(paints, writer, CommonIO.PaintMixtureIO)
		);
		public static readonly AggregateIO<List<ReminderTile>> ReminderTilesIO = new AggregateIO<List<ReminderTile>>("ReminderTiles",
			reader => Util.ReadListWithCount<ReminderTile>(reader),
			(tiles, writer) => Util.WriteListWithCount(tiles, writer, ReminderTile.IO)
		);

		/// <summary>
		/// Current and SaveIfDirty both call this, so the formatter exists before the first load or
		/// save; the null check makes later calls do nothing.
		/// </summary>
		static void PerformStaticInitializationAsNeeded()
		{
			if(AggregateIOs == null)
			{
				AggregateIOs = new AggregateIO[] { IO, PaintMixturesIO, ReminderTilesIO, ReminderTile.IO, ReminderTile.ReminderLinesIO, ReminderLine.IO, CommonIO.TimeSpanIO, CommonIO.PaintMixtureIO };
				_modelFormatter = new FastBinaryFormatter<Model>(new ObjectFormat("ReminderTiles", 1, 0), IO, AggregateIOs);
				AggregateIO.InitializeArray(AggregateIOs);
			}
		}

		static Model _model;
		public static Model Current { get {
			if (_model != null)
				return _model;
			PerformStaticInitializationAsNeeded();
			Model model;

			try
			{
				// An IsolatedStorageException yields a fresh default model. An
				// ObjectReaderException is rethrown and leaves _model null, so the next access
				// tries to load again.
				var buffer = Util.LoadBufferFromIsolatedStorageFile(ModelFileName);
				model = Util.BufferToBinaryReader<Model>(buffer, _modelFormatter.Load);
			}
			catch(IsolatedStorageException)
			{
				model = new Model();
			}
			catch(ObjectReaderException)
			{
				throw;
			}
			// Initialize builds the name map that UpdateReminders depends on, so it must run
			// before the reconciliation calls.
			model.Initialize();
			_model = model;
			_model.UpdateReminders();
			_model.UpdateShellTiles();
			return model;
		} }

		/// <summary>
		/// Indices 0–12 of the 20 paints get fixed mixtures and 13–19 come back Blank; Initialize
		/// adds the tiles.
		/// </summary>
		public Model()
		{
			_timeFormat = TimeFormat.TwelveHour;
			_paints = new List<PaintMixture>(ExpectedPaintCount);
			for(var i = 0; i < ExpectedPaintCount; i++)
				_paints.Add(GetDefaultPaint(i));
			_tiles = new List<ReminderTile>();
		}
		public static PaintMixture GetDefaultPaint(int paintIndex)
		{
			switch(paintIndex)
			{
				case 0: return PaintMixture.FromPaints(7133720502744387328);
				case 1: return PaintMixture.FromPaints(63773352132608);
				case 2: return PaintMixture.FromPaints(23451904415631360);
				case 3: return PaintMixture.FromPaints(4783948704177389629);
				case 4: return PaintMixture.FromPaints(7070932889950497792);
				case 5: return PaintMixture.FromPaints(5260204482360902500);
				case 6: return PaintMixture.FromPaints(5550968015717335558);
				case 7: return PaintMixture.FromPaints(49864570376721);
				case 8: return PaintMixture.FromPaints(7208292678583190016);
				case 9: return PaintMixture.FromPaints(1968665673928278016);
				case 10: return PaintMixture.FromPaints(100);
				case 11: return PaintMixture.FromPaints(1769499);
				case 12: return PaintMixture.FromPaints(6553600);
				default: return PaintMixture.Blank;
			}
		}
		/// <summary>
		/// Pads paints up to ExpectedPaintCount with the mixture that index 10 uses, and tiles up
		/// to ExpectedTileCount. Longer lists keep their extra entries. For example, a file with 3
		/// tiles gains new tiles at indices 3 to 5.
		/// </summary>
		void Initialize()
		{
			int paintLimit, paintIndex;
			for(paintLimit = Math.Max(_paints.Count, ExpectedPaintCount), paintIndex = _paints.Count; paintIndex < paintLimit; paintIndex++)
				_paints.Add(PaintMixture.FromPaints(100));
			var tileLimit = Math.Max(_tiles.Count, ExpectedTileCount);
			_mapReminderNameToLine = new Dictionary<string, ReminderLine>();
			// Each tile is bound to this model and its position, and its lines are indexed by
			// reminder name; if two lines share a name, the one seen later wins.
			for(var tileIndex = 0; tileIndex < tileLimit; tileIndex++)
			{
				ReminderTile tile;
				if(tileIndex < _tiles.Count)
					tile = _tiles[tileIndex];
				else
				{
					tile = new ReminderTile();
					_tiles.Add(tile);
				}
				tile.Initialize(this, tileIndex);
				foreach(var line in tile.Lines)
					_mapReminderNameToLine[line.ReminderName] = line;
			}
		}
		/// <summary>
		/// Files without the AreTilesDoubleSided key read it as false. The name map is not set
		/// here; it comes from Initialize.
		/// </summary>
		Model(ObjectReader reader)
		{
			_timeFormat = reader.Get<TimeFormat>((byte)Keys.TimeFormat);
			_paints = reader.Get<List<PaintMixture>>((byte)Keys.Paints);
			_tiles = reader.Get<List<ReminderTile>>((byte)Keys.Tiles);
			_currentTimeClockShowsSeconds = reader.Get<Boolean>((byte)Keys.CurrentTimeClockShowsSeconds);
			_disableNewRemindersByDefault = reader.Get<Boolean>((byte)Keys.DisableNewRemindersByDefault);
			_areTilesDoubleSided = reader.Get<Boolean>((byte)Keys.AreTilesDoubleSided, false);
		}
		void Write(ObjectWriter writer)
		{
			writer.WriteWithKey((byte)Keys.TimeFormat, (Int32)_timeFormat);
			writer.WriteWithKey((byte)Keys.Paints, _paints, PaintMixturesIO);
			writer.WriteWithKey((byte)Keys.Tiles, _tiles, ReminderTilesIO);
			writer.WriteWithKey((byte)Keys.CurrentTimeClockShowsSeconds, _currentTimeClockShowsSeconds);
			writer.WriteWithKey((byte)Keys.DisableNewRemindersByDefault, _disableNewRemindersByDefault);
			writer.WriteWithKey((byte)Keys.AreTilesDoubleSided, _areTilesDoubleSided);
		}
		public void SaveIfDirty()
		{
			if(IsDirty)
			{
				PerformStaticInitializationAsNeeded();
				byte[] buffer;
				int length;
				Util.BinaryWriterToBuffer(writer => _modelFormatter.Save(this, writer), out buffer, out length);
				Util.SaveBufferToIsolatedStorageFile(buffer, 0, length, ModelFileName);

				// The handle starts null and is passed by ref so the bitmap saves can share it;
				// finally disposes it only if it was set, even when a save throws.
				IsolatedStorageFile isolatedStorageFile = null;
				try
				{
					foreach(var tile in _tiles)
						if(tile.IsDirty && tile.IsPinned)
							tile.SaveShellTileBitmap(ref isolatedStorageFile);
				} finally
				{
					if(isolatedStorageFile != null)
						isolatedStorageFile.Dispose();
				}
				// Only front tiles are pushed to a shell tile. With double-sided tiles the front
				// is updated when either side is dirty, and otherSide carries the back; otherwise
				// otherSide stays null.
				foreach(var tile in _tiles.Where(t => !t.IsBackTile && t.IsPinned))
				{
					var otherSide = _areTilesDoubleSided ? tile.OtherSide : null;
					if(tile.IsDirty || otherSide != null && otherSide.IsDirty)
					{
						var shellTile = tile.FindShellTile();
						shellTile.CreateOrUpdate(tile, otherSide);
					}
				}
				// Flags are cleared directly, bypassing the suppression check in the setter. This
				// happens last, so a throw above leaves them set.
				_isDirty = false;
				foreach(var tile in _tiles)
					tile.IsDirty = false;
			}
		}
		
		/// <summary>Finds the next upcoming reminder and returns it.</summary>
		public ReminderLine UpdateReminders()
		{
			// Reminders whose name matches no line are removed from the service, and matching
			// lines get fresh info. The earliest enabled, non-ringing reminder is returned. Ties
			// keep the first one seen because the comparison is strict, and the result is null
			// when none qualifies.
			ReminderLine firstUpcomingReminder = null;
			foreach(var action in ScheduledActionService.GetActions<Reminder>())
			{
				var reminder = ScheduledActionService.Find(action.Name) as Reminder;
				if(reminder == null)
					continue;
				ReminderLine line;
				if(!_mapReminderNameToLine.TryGetValue(reminder.Name, out line))
					ScheduledActionService.Remove(reminder.Name);
				else
				{
					line.UpdateReminderInfo(reminder);
					if(line.HasReminder && !line.IsReminderDisabled && !line.IsReminderRinging)
					{
						if(firstUpcomingReminder == null)
							firstUpcomingReminder = line;
						else if(firstUpcomingReminder.ReminderDateTime > line.ReminderDateTime)
							firstUpcomingReminder = line;
					}
				}
			}
			return firstUpcomingReminder;
		}
		public void UpdateShellTiles()
		{
			// Indexed by tile.Index, so every Index must be below the tile count; an entry left
			// false means that tile has no live shell tile.
			var activeTilesStatus = new Boolean[_tiles.Count];
			var map = new Dictionary<Uri, ReminderTile>();
			foreach(var tile in _tiles.Where(t => !t.IsBackTile))
				map[tile.NavigationUri] = tile;
			{
				var unknownShellTiles = new List<ShellTile>();
				// Skip(1) leaves out the application's primary tile, so only secondary tiles are
				// matched by navigation URI.
				foreach(var shellTile in ShellTile.ActiveTiles.Skip(1))
				{
					ReminderTile reminderTile;
					if(map.TryGetValue(shellTile.NavigationUri, out reminderTile))
					{
						activeTilesStatus[reminderTile.Index] = true;
						if(_areTilesDoubleSided)
							activeTilesStatus[reminderTile.OtherSide.Index] = true;
					}
					else
						unknownShellTiles.Add(shellTile);
				}
				// Secondary tiles that match no front tile are deleted; an
				// InvalidOperationException from one Delete is ignored so the rest still run.
				foreach(var shellTile in unknownShellTiles)
					try { shellTile.Delete(); } catch(InvalidOperationException) { }
			}
			{
				// Listeners are notified only for tiles whose pinned state actually changed.
				foreach(var tile in _tiles)
				{
					var isPinned = activeTilesStatus[tile.Index];
					if(tile.IsPinned != isPinned)
					{
						tile.IsPinned = isPinned;
						_eventHandlers.ForEach(ev => ev.IsPinnedChanged.Call(tile));
					}
				}
			}
		}

		public PaintMixture GetPaint(int paintIndex) { return _paints[paintIndex]; }
		/// <summary>
		/// Setting a paint equal to the current one neither dirties the model nor notifies.
		/// </summary>
		public void SetPaint(int paintIndex, PaintMixture paint) { if(_paints[paintIndex] != paint) { _paints[paintIndex] = paint; IsDirty = true; _eventHandlers.ForEach(ev => ev.PaintChanged.Call(paintIndex)); } }
		public ReminderTile GetTile(int tileIndex)
		{
			return _tiles[tileIndex];
		}

		/// <summary>
		/// Counts open suppression scopes; nested scopes stack and each Dispose closes one.
		/// </summary>
		int _dirtyingSuppressionCount;
		public IDisposable SuppressDirtying() { return new DirtySuppressor(this); }
		class DirtySuppressor : IDisposable
		{
			public DirtySuppressor(Model model) { _model = model; _model._dirtyingSuppressionCount++; }
			Model _model;
			public void Dispose() { _model._dirtyingSuppressionCount--; }
		}

		Dictionary<string, ReminderLine> _mapReminderNameToLine;
		internal void FireReminderLineChanged(ReminderLine line)
		{
			_eventHandlers.ForEach(ev => ev.ReminderLineChanged.Call(line));
		}

		/// <summary>
		/// A disabled begin time wins over recurrence; otherwise no recurrence means Once and any
		/// other type means Daily.
		/// </summary>
		public static ReminderKind GetReminderKind(Reminder reminder)
		{
			if(reminder.BeginTime >= DisabledReminderMinDateTime)
				return ReminderKind.Disabled;
			if(reminder.RecurrenceType == Microsoft.Phone.Scheduler.RecurrenceInterval.None)
				return ReminderKind.Once;
			return ReminderKind.Daily;
		}
		public static ReminderInfo GetReminderInfo(Reminder reminder)
		{
			if(reminder == null)
				return null;
			return new ReminderInfo(GetReminderKind(reminder), reminder.BeginTime, reminder.IsScheduled);
		}
	}
}
