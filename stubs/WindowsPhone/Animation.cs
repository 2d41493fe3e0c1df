// A plain stand-in for the Windows Phone platform's animation types: Storyboard.Begin sets each
// animation's final value at once and queues Completed on the dispatcher.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
    }

    public struct RepeatBehavior
    {
        public bool IsForever { get; private set; }
        public static RepeatBehavior Forever { get { return new RepeatBehavior { IsForever = true }; } }
    }

    public abstract class Timeline : DependencyObject
    {
        internal FrameworkElement NameScopeOwner;
        public Duration Duration { get; set; } = Duration.Automatic;
        public TimeSpan? BeginTime { get; set; }
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public double SpeedRatio { get; set; } = 1;
        public event EventHandler Completed;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }
        internal virtual object FinalValue { get { return null; } }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        internal override object FinalValue { get { return To; } }
    }

    public class ColorAnimation : Timeline
    {
        public Color? To { get; set; }
        internal override object FinalValue { get { return To; } }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public class LinearDoubleKeyFrame : DoubleKeyFrame { }

    [ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public Collection<DoubleKeyFrame> KeyFrames { get; } = new Collection<DoubleKeyFrame>();
        internal override object FinalValue { get { return KeyFrames.Count == 0 ? null : (object)KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; } }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        int _run;

        public Collection<Timeline> Children { get; } = new Collection<Timeline>();

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.AttachedValues["Target"] = target; }
        public static void SetTargetName(Timeline element, string name) { element.AttachedValues["TargetName"] = name; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.AttachedValues["TargetProperty"] = path; }

        /// <summary>Sets each animation's final value now; Completed follows on the dispatcher unless the storyboard repeats forever or is stopped first.</summary>
        public void Begin()
        {
            // BeginTime, Duration, SpeedRatio and From are not read here, though the platform
            // animates over them, and an AutoReverse child is left unchanged.
            var run = ++_run;
            foreach (var child in Children)
            {
                var value = child.FinalValue;
                if (value == null || child.AutoReverse) continue;
                var target = child.GetAttached<DependencyObject>("Target");
                var name = child.GetAttached<string>("TargetName");
                if (target == null && name != null) target = (DependencyObject)(child.NameScopeOwner ?? NameScopeOwner).FindName(name);
                var path = child.GetAttached<PropertyPath>("TargetProperty");
                if (path.Property != null)
                    target.SetValue(path.Property, value);
                else
                {
                    var property = path.Path.Split('.').Last().Trim('(', ')');
                    target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
                }
            }
            if (!RepeatBehavior.IsForever && Children.All(c => !c.RepeatBehavior.IsForever))
                Threading.Dispatcher.Current.BeginInvoke(() => { if (run == _run) RaiseCompleted(); });
        }

        /// <summary>
        /// Stop only drops the pending Completed and keeps the values Begin set, whereas the
        /// platform's Stop returns targets to their unanimated values.
        /// </summary>
        public void Stop() { _run++; }

        /// <summary>
        /// Pause only drops the pending Completed, with no way to resume, unlike the platform's
        /// paused storyboard.
        /// </summary>
        public void Pause() { _run++; }
    }
}
