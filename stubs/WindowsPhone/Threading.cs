// A plain stand-in for the Windows Phone platform's dispatcher and input types: one dispatcher on a
// virtual clock, run when the device pumps it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// One dispatcher serves every object on any thread, whereas the platform has one
        /// dispatcher for each UI thread.
        /// </summary>
        internal static Dispatcher Current { get; } = new Dispatcher();

        internal readonly Queue<Action> Queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal TimeSpan Now;

        public void BeginInvoke(Action action) { Queue.Enqueue(action); }

        internal void Reset()
        {
            Queue.Clear();
            Timers.Clear();
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.Current.Now + Interval;
            if (!IsEnabled) Dispatcher.Current.Timers.Add(this);
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.Timers.Remove(this);
        }

        internal void Fire()
        {
            Due += Interval > TimeSpan.Zero ? Interval : TimeSpan.FromTicks(1);
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Input
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum Key { Back = 1, Enter = 3 }

    public enum InputScopeNameValue { Text = 49 }

    public class InputScopeName
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public class InputScope
    {
        public List<InputScopeName> Names { get; } = new List<InputScopeName>();
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
        public bool Handled { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public UIElement ManipulationContainer { get; internal set; }
        public Point ManipulationOrigin { get; internal set; }
        public bool Handled { get; set; }
    }

    public class ManipulationDeltaEventArgs : ManipulationStartedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
    }

    public class ManipulationCompletedEventArgs : ManipulationStartedEventArgs { }

    public static class FocusManager
    {
        internal static object Focused;

        public static object GetFocusedElement() { return Focused; }
    }
}
