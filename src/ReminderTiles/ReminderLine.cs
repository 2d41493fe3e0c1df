/*
 * Holds one line of a reminder tile: its text, a paint index and an optional scheduled reminder
 * that the phone's ScheduledActionService keeps under the name "tileIndex.lineIndex". Only the
 * text and paint index are persisted, through keyed IO. The reminder is cached in _reminderInfo
 * and rebuilt from the scheduler via UpdateReminderInfo. Initialize must run before any member
 * that uses Tile or Index. Edits mark the owning tile dirty and notify the model through
 * FireChanged.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;
using Microsoft.Phone.Scheduler;

namespace ReminderTiles
{
	[DebuggerDisplay("#{Index} {_text}")]
	public class ReminderLine
	{
		public static readonly AggregateIOWithKeys<ReminderLine> IO = new AggregateIOWithKeys<ReminderLine>("ReminderLine", typeof(Keys),
			reader => new ReminderLine(reader), (v, w) => v.Write(w));

		private enum Keys { PaintIndex = 1, Text = 2 }
		private int _paintIndex;
		private string _text;
		/// <summary>
		/// Null means the line has no reminder; HasReminder, IsReminderRinging and
		/// EnsureHasReminder all rest on this.
		/// </summary>
		private ReminderInfo _reminderInfo;

		public ReminderLine()
		{
			_paintIndex = Model.DefaultPaintIndex;
			_text = string.Empty;
		}
		/// <summary>
		/// Both constructors leave Tile and Index unset, so this must be called before
		/// ReminderName, Color, FireChanged or any property setter is used.
		/// </summary>
		public void Initialize(ReminderTile tile, int index)
		{
			Tile = tile;
			Index = index;
		}
		public void UpdateReminderInfo(Reminder reminder)
		{
			ReminderInfo info = Model.GetReminderInfo(reminder);
			// Only a differing info replaces the cache and fires a change, so repeated refreshes
			// with the same state stay silent.
			if (_reminderInfo != info)
			{
				_reminderInfo = info;

				// A one-time reminder that is no longer scheduled is disabled.
				if (_reminderInfo.ReminderKind == ReminderKind.Once && !_reminderInfo.IsScheduled)
					SetReminder(ReminderKind.Disabled, ReminderTime);
				FireChanged();
			}
		}
		public ReminderTile Tile { get; private set; }
		public int Index { get; private set; }
		public int PaintIndex
		{
			get { return _paintIndex; }
			set
			{
				if (_paintIndex != value)
				{
					_paintIndex = value;
					// Setting the tile dirty also sets Model.IsDirty, so one edit marks the whole
					// model for saving.
					Tile.IsDirty = true;
					FireChanged();
				}
			}
		}
		public Color Color
		{
			get { return Tile.Model.GetPaint(_paintIndex).Color; }
		}
		public string Text
		{
			get { return _text; }
			set
			{
				if (_text != value)
				{
					_text = value;
					Tile.IsDirty = true;
					FireChanged();

					// If this line has a reminder, update the reminder title.
					if (_reminderInfo != null)
						InternalSetReminder(_reminderInfo.ReminderKind, _reminderInfo.BeginTime);
				}
			}
		}
		public bool HasReminder
		{
			get { return _reminderInfo != null; }
		}
		public ReminderKind ReminderKind
		{
			// Like ReminderTime, ReminderDateTime and IsReminderDisabled, this throws when there
			// is no reminder; check HasReminder first.
			get { EnsureHasReminder(); return  _reminderInfo.ReminderKind; }
		}
		public TimeSpan ReminderTime
		{
			get { EnsureHasReminder(); return _reminderInfo.BeginTime.TimeOfDay; }
		}
		public DateTime ReminderDateTime
		{
			get { EnsureHasReminder(); return _reminderInfo.BeginTime; }
		}
		/// <summary>
		/// Whether the reminder of this ReminderLine is ringing right now.
		/// </summary>
		public bool IsReminderRinging
		{
			// Unlike the other reminder getters, this returns false instead of throwing when there
			// is no reminder.
			get { return _reminderInfo != null && _reminderInfo.IsRinging; }
		}
		public bool IsReminderDisabled
		{
			get { EnsureHasReminder(); return _reminderInfo.ReminderKind == ReminderKind.Disabled; }
		}
		public string ReminderName
		{
			get { return string.Format("{0}.{1}", Tile.Index, Index); }
		}
		public ReminderLine PreviousLine
		{
			get { return Index > 0 ? Tile.GetLine(Index - 1) : null; }
		}
		public ReminderLine NextLine
		{
			get { return Index < Tile.LineCount - 1 ? Tile.GetLine(Index + 1) : null; }
		}
		public bool IsBlank
		{
			// Whitespace-only text counts as empty, but any reminder keeps the line non-blank.
			get { return _text.Trim().Length == 0 && !HasReminder; }
		}

		private Reminder GetReminder()
		{
			return ScheduledActionService.Find(ReminderName) as Reminder;
		}
		public void SetReminder(ReminderKind reminderKind, TimeSpan time)
		{
			DateTime now = DateTime.Now;
			DateTime reminderDateTime;
			// With time 09:30 and now 14:00 the next occurrence is tomorrow at 09:30, while time
			// 15:00 gives today at 15:00. A time equal to now also rolls to tomorrow because the
			// test is strict. Disabled reminders are anchored at Model.DisabledReminderMinDateTime
			// plus the time.
			if (reminderKind == ReminderKind.Disabled)
				reminderDateTime = Model.DisabledReminderMinDateTime + time;
			else if (time > now.TimeOfDay)
				reminderDateTime = now.Date + time;
			else
				reminderDateTime = now.Date.AddDays(1) + time;

			InternalSetReminder(reminderKind, reminderDateTime);

			if (Tile.IsPinned)
				Tile.IsDirty = true;

			FireChanged();
		}
		public void ClearReminder()
		{
			if (_reminderInfo != null)
			{
				InternalClearReminder();

				if (Tile.IsPinned)
					Tile.IsDirty = true;

				FireChanged();
			}
		}
		public void DismissReminder()
		{
			if (_reminderInfo == null)
				return;

			// A Disabled reminder matches neither case and is left unchanged.
			switch (_reminderInfo.ReminderKind)
			{
				case ReminderKind.Once:
					// The reminder will be automatically removed by the OS when it goes off.
					// Disable it now, to prevent it from betting rescheduled.
					SetReminder(ReminderKind.Disabled, _reminderInfo.BeginTime.TimeOfDay);
					break;
				case ReminderKind.Daily:
					// Set next occurrence time.
					SetReminder(_reminderInfo.ReminderKind, _reminderInfo.BeginTime.TimeOfDay);
					break;
			}
		}
		/// <summary>
		/// Once and Disabled both schedule a non-recurring reminder and differ only in the
		/// BeginTime that SetReminder chose.
		/// </summary>
		private void InternalSetReminder(ReminderKind reminderKind, DateTime reminderDateTime)
		{
			Reminder reminder = GetReminder();
			bool exists;
			if (reminder == null)
			{
				reminder = new Reminder(ReminderName);
				exists = false;
			}
			else
			{
				exists = true;
			}

			reminder.BeginTime = reminderDateTime;
			switch (reminderKind)
			{
				case ReminderKind.Disabled:
					reminder.RecurrenceType = RecurrenceInterval.None;
					break;
				case ReminderKind.Once:
					reminder.RecurrenceType = RecurrenceInterval.None;
					break;
				case ReminderKind.Daily:
					reminder.RecurrenceType = RecurrenceInterval.Daily;
					break;
			}
			reminder.Title = _text;
			// Content holds the formatted time, with " daily" appended only for daily reminders.
			reminder.Content = Clock.FormatTime(reminderDateTime.TimeOfDay, Model.Current.TimeFormat) + (reminderKind == ReminderKind.Daily ? " daily" : string.Empty);
			reminder.NavigationUri = Tile.NavigationUri;
			
			if (exists)
			{
				try
				{
					// This can throw if it was scheduled
					ScheduledActionService.Replace(reminder);
				}
				catch (InvalidOperationException) { reminder = GetReminder(); }
			}
			else
			{
				// This can throw if we already have too many reminders.
				ScheduledActionService.Add(reminder);
			}

			// The cached info is read back from the reminder that the scheduler holds: the new one,
			// or its own when Replace failed.
			_reminderInfo = Model.GetReminderInfo(reminder);
		}
		private void InternalClearReminder()
		{
			if (_reminderInfo != null)
			{
				try
				{
					// A failed Remove is ignored and the cache is still cleared, so the line
					// reports no reminder either way.
					ScheduledActionService.Remove(ReminderName);
				}
				catch(InvalidOperationException) { }
				_reminderInfo = null;
			}
		}
		public void SwapWith(ReminderLine otherLine)
		{
			SwapNonReminderFieldsWith(otherLine);

			// The clone is taken first because InternalSetOrClearReminder overwrites
			// _reminderInfo, losing this line's reminder before the other line could receive it.
			// Each reminder is then rescheduled under the name of the line that now holds it.
			ReminderInfo cloneOfMyReminderInfo = _reminderInfo != null ? _reminderInfo.Clone() : null;
			InternalSetOrClearReminder(otherLine._reminderInfo);
			otherLine.InternalSetOrClearReminder(cloneOfMyReminderInfo);

			Tile.IsDirty = true;
			FireChanged();
			otherLine.FireChanged();
		}
		/// <summary>
		/// The destination is scheduled before ClearReminder removes this line's reminder and fires
		/// its own change.
		/// </summary>
		public void MoveReminder(ReminderLine destinationLine)
		{
			ReminderInfo cloneOfMyReminderInfo = HasReminder ? _reminderInfo.Clone() : null;
			destinationLine.InternalSetOrClearReminder(cloneOfMyReminderInfo);
			destinationLine.FireChanged();
			ClearReminder();
		}

		/// <summary>
		/// Tile and Index stay unset here; Initialize supplies them after loading.
		/// </summary>
		public ReminderLine(ObjectReader reader)
		{
			_paintIndex = reader.Get<int>((byte)Keys.PaintIndex);
			_text = reader.Get<string>((byte)Keys.Text);
		}
		public void Write(ObjectWriter writer)
		{
			writer.WriteWithKey((byte)Keys.PaintIndex, _paintIndex);
			writer.WriteWithKey((byte)Keys.Text, _text);
		}

		internal void FireChanged()
		{
			Tile.Model.FireReminderLineChanged(this);
		}
		private void SwapNonReminderFieldsWith(ReminderLine otherLine)
		{
			// Only text and paint are swapped directly; reminders are keyed by line name in the
			// scheduler and must be rescheduled.
			Util.Swap(ref _paintIndex, ref otherLine._paintIndex);
			Util.Swap(ref _text, ref otherLine._text);
		}
		private void InternalSetOrClearReminder(ReminderInfo reminderInfo)
		{
			if (reminderInfo != null)
				InternalSetReminder(reminderInfo.ReminderKind, reminderInfo.BeginTime);
			else
				InternalClearReminder();
		}
		private void EnsureHasReminder()
		{
			if (HasReminder == false)
				throw new Exception("This ReminderLine has no reminder");
		}
	}
}
