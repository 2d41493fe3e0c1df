/*
 * Holds a fixed snapshot of one reminder: its kind, start time, scheduled flag and ringing state,
 * all set when the object is built. The constructor derives the ringing state from the clock.
 * Equals, GetHashCode and the == operators compare all four fields, so two instances for the same
 * reminder built at different moments may compare unequal.
 */
using System;
using System.Diagnostics;

namespace ReminderTiles
{
    [DebuggerDisplay("{BeginTime} ({ReminderKind})")]
    public class ReminderInfo
    {
        public readonly ReminderKind ReminderKind;
        public readonly DateTime BeginTime;
        public readonly bool IsScheduled;
        public readonly bool IsRinging;

        public ReminderInfo(ReminderKind reminderKind, DateTime beginTime, bool isScheduled)
        {
            this.ReminderKind = reminderKind;
            this.BeginTime = beginTime;
            this.IsScheduled = isScheduled;

            // IsRinging reads DateTime.Now once here and is never refreshed. For example, built at
            // 9:05, a Once reminder starting at 9:00 rings only if it is scheduled, a Daily one
            // rings whether or not it is scheduled, and any other kind never rings.
            switch (this.ReminderKind)
            {
                case ReminderKind.Once:
                    this.IsRinging = this.BeginTime <= DateTime.Now && this.IsScheduled;
                    break;

                case ReminderKind.Daily:
                    this.IsRinging = this.BeginTime <= DateTime.Now;
                    break;

                default:
                    this.IsRinging = false;
                    break;
            }
        }

        #region Object Clone

        /// <summary>
        /// All fields are value types, so the shallow copy is fully independent and keeps the
        /// original IsRinging rather than recomputing it.
        /// </summary>
        public ReminderInfo Clone()
        {
            return (ReminderInfo)this.MemberwiseClone();
        }

        #endregion

        #region Object Equality

        public override bool Equals(object obj)
        {
            var other = obj as ReminderInfo;

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return
                this.ReminderKind == other.ReminderKind &&
                this.BeginTime == other.BeginTime &&
                this.IsScheduled == other.IsScheduled &&
                this.IsRinging == other.IsRinging;
        }

        public override int GetHashCode()
        {
            return
                this.ReminderKind.GetHashCode() ^
                this.BeginTime.GetHashCode() ^
                this.IsScheduled.GetHashCode() ^
                this.IsRinging.GetHashCode();
        }

        public static bool operator ==(ReminderInfo a, ReminderInfo b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }

            if (ReferenceEquals(b, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(ReminderInfo a, ReminderInfo b)
        {
            return !(a == b);
        }

        #endregion
    }
}
