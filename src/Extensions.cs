using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;

/// <summary>
/// Provides quick and useful extensions to existing .NET data structures and Silverlight classes
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Gets the buttons for the application bar as a dictionary based by their button text.
    /// This allows you to change the buttons multiple times without rebuilding the button collection,
    /// which is either inefficient or does not work in all cases. Additionally, you can use the dictionary
    /// to quickly reference the button without a search.
    /// </summary>
    /// <param name="applicationBar">Application Bar to read buttons from</param>
    /// <returns>An initialized dictionary containing the existing buttons</returns>
    public static Dictionary<string, ApplicationBarIconButton> GetButtons(this IApplicationBar applicationBar)
    {
        // Keys are the button Text, so two buttons with the same text make Add throw
        // ArgumentException; renaming a button after this call leaves its old key in place.
        var buttons = new Dictionary<string, ApplicationBarIconButton>(applicationBar.Buttons.Count);

        foreach (var item in applicationBar.Buttons)
        {
            // The cast throws InvalidCastException if the Buttons collection holds anything other
            // than an ApplicationBarIconButton.
            buttons.Add(((ApplicationBarIconButton)item).Text, (ApplicationBarIconButton)item);
        }

        return buttons;
    }

    /// <summary>
    /// Gets the menu items for the application bar as a dictionary based by their button text.
    /// This allows you to change the menu item multiple times without rebuilding the menu item collection,
    /// which is either inefficient or does not work in all cases. Additionally, you can use the dictionary
    /// to quickly reference the menu item without a search.
    /// </summary>
    /// <param name="applicationBar">Application bar to read menu items from</param>
    public static Dictionary<string, ApplicationBarMenuItem> GetMenuItems(this IApplicationBar applicationBar)
    {
        // Keys are the menu item Text, so duplicate texts make Add throw; an empty MenuItems
        // collection yields an empty dictionary.
        var menuItems = new Dictionary<string, ApplicationBarMenuItem>(applicationBar.MenuItems.Count);

        foreach (var item in applicationBar.MenuItems)
        {
            menuItems.Add(((ApplicationBarMenuItem)item).Text, (ApplicationBarMenuItem)item);
        }

        return menuItems;
    }

    /// <summary>
    /// Gets an item as a string, if it's not a string return null.
    /// </summary>
    public static string Get(this IDictionary<string, object> dictionary, string key)
    {
        object result;

        if (dictionary.TryGetValue(key, out result))
        {
            // A stored value that is not a string gives null, the same as a missing key, so
            // callers cannot tell the two apart.
            return result as string;
        }

        return null;
    }

    /// <summary>
    /// Returns a specified object cast as to the type. Returns null otherwise.
    /// </summary>
    public static T Get<T>(this IDictionary<string, object> dictionary, string key)
    {
        object result;
        T typedResult;

        if (dictionary.TryGetValue(key, out result))
        {
            // A failed cast falls back to default(T) rather than throwing. For a value type this
            // means 0 or false, which also cannot be told apart from a missing key. The cast only
            // unboxes to the exact type, so a boxed int read as long gives default.
            try
            {
                typedResult = (T)result;
            }
            catch (InvalidCastException)
            {
                typedResult = default(T);
            }
        }
        else
        {
            return default(T);
        }
        
        return typedResult;
    }

    /// <summary>
    /// Sets the duration of the animations in the storyboard
    /// </summary>
    /// <param name="milliseconds">Time of the animation in milliseconds</param>
    public static Storyboard For(this Storyboard storyboard, int milliseconds)
    {
        // A negative duration becomes Forever, which makes the Animate overloads that take no
        // duration apply values instantly instead of adding animations.
        if (milliseconds < 0)
        {
            storyboard.Duration = Duration.Forever;
        }
        else
        {
            storyboard.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
        }

        return storyboard;
    }

    /// <summary>
    /// Animates a dependency object to a new value over a specific duration.
    /// </summary>
    /// <param name="objectToAnimate">Object with the property to animate</param>
    /// <param name="propertyToAnimate">Property of the object to animate</param>
    /// <param name="toValue">New Property Value</param>
    /// <param name="milliseconds">Time of the animation in milliseconds</param>
    public static DoubleAnimation Animate(this Storyboard storyboard, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, double toValue, int milliseconds)
    {
        // A negative time, or no storyboard, sets the value at once and returns null, so callers
        // must handle a null animation.
        if (storyboard == null || milliseconds < 0)
        { // No animation if no Storyboard is provided
            objectToAnimate.SetValue(propertyToAnimate, toValue);
            return null;
        }
        else
        {
            return Animate(storyboard, objectToAnimate, propertyToAnimate, toValue, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
        }
    }

    /// <summary>
    /// Animates a dependency object to a new value over a specific duration.
    /// </summary>
    /// <param name="objectToAnimate">Object with the property to animate</param>
    /// <param name="propertyToAnimate">Property of the object to animate</param>
    /// <param name="toValue">New Property Value</param>
    public static DoubleAnimation Animate(this Storyboard storyboard, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
    {
        // When there is no storyboard, Forever is passed so the final overload sets the value
        // directly.
        return Animate(storyboard, objectToAnimate, propertyToAnimate, toValue, storyboard == null ? Duration.Forever : storyboard.Duration);
    }

    /// <summary>
    /// Animates a dependency object to a new value over a specific duration.
    /// </summary>
    /// <param name="objectToAnimate">Object with the property to animate</param>
    /// <param name="propertyToAnimate">Property of the object to animate</param>
    /// <param name="toValue">New Property Value</param>
    public static DoubleAnimation Animate(this Storyboard storyboard, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, double toValue, Duration duration)
    {
        // The animation is always built and targeted, even when it is not used, so callers get a
        // non-null object from this overload.
        DoubleAnimation animation = new DoubleAnimation() { To = toValue, Duration = duration };
        Storyboard.SetTarget(animation, objectToAnimate);
        Storyboard.SetTargetProperty(animation, new PropertyPath(propertyToAnimate));

        // Forever is treated as a request for no animation, and the target jumps to toValue
        // immediately.
        if (storyboard == null || duration == Duration.Forever)
        {
            objectToAnimate.SetValue(propertyToAnimate, toValue);
        }
        else
        {
            storyboard.Children.Add(animation);
        }

        return animation;
    }

    /// <summary>
    /// Animates a dependency object to a new value over a specific duration.
    /// </summary>
    /// <param name="objectToAnimate">Object with the property to animate</param>
    /// <param name="propertyToAnimate">Property of the object to animate</param>
    /// <param name="toValue">New Property Value</param>
    /// <param name="milliseconds">Time of the animation in milliseconds</param>
    public static ColorAnimation Animate(this Storyboard storyboard, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue, int milliseconds)
    {
        // This matches the double overload: a negative time or a null storyboard sets the color
        // directly and returns null.
        if (storyboard == null || milliseconds < 0)
        { // No animation if no Storyboard is provided
            objectToAnimate.SetValue(propertyToAnimate, toValue);
            return null;
        }
        else
        {
            return Animate(storyboard, objectToAnimate, propertyToAnimate, toValue, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
        }
    }

    /// <summary>
    /// Animates a dependency object to a new value over a specific duration.
    /// </summary>
    /// <param name="objectToAnimate">Object with the property to animate</param>
    /// <param name="propertyToAnimate">Property of the object to animate</param>
    /// <param name="toValue">New Property Value</param>
    public static ColorAnimation Animate(this Storyboard storyboard, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue)
    {
        return Animate(storyboard, objectToAnimate, propertyToAnimate, toValue, storyboard != null ? storyboard.Duration : Duration.Forever);
    }

    /// <summary>
    /// Animates a dependency object to a new value over a specific duration.
    /// </summary>
    /// <param name="objectToAnimate">Object with the property to animate</param>
    /// <param name="propertyToAnimate">Property of the object to animate</param>
    /// <param name="toValue">New Property Value</param>
    public static ColorAnimation Animate(this Storyboard storyboard, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue, Duration duration)
    {
        ColorAnimation animation = new ColorAnimation() { To = toValue, Duration = duration };
        Storyboard.SetTarget(animation, objectToAnimate);
        Storyboard.SetTargetProperty(animation, new PropertyPath(propertyToAnimate));

        // As in the double version, Forever or a null storyboard applies the color at once instead
        // of animating it.
        if (storyboard == null || duration == Duration.Forever)
        {
            objectToAnimate.SetValue(propertyToAnimate, toValue);
        }
        else
        {
            storyboard.Children.Add(animation);
        }

        return animation;
    }

    /// <summary>
    /// Sets the Visibility property of a UIElement as a bool
    /// </summary>
    public static void SetVisible(this UIElement element, bool isVisible)
    {
        // Collapsed is used rather than Hidden, so a hidden element also gives up its layout
        // space.
        element.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Gets the Visibility property of a UIELement as a bool
    /// </summary>
    public static bool GetVisible(this UIElement element)
    {
        return element.Visibility == Visibility.Visible;
    }

    /// <summary>
    /// Checks if a double is near another value with a specific tolerance.
    /// </summary>
    public static bool IsNear(this double a, double b, double tolerance)
    {
        // The tolerance is inclusive, so a difference exactly equal to it counts as near.
        return Math.Abs(a - b) <= tolerance;
    }

    /// <summary>
    /// Inverts the colors in a WriteableBitmap. If you need this function, you should really use a shader.
    /// </summary>
    public static void InvertColors(this WriteableBitmap bitmap)
    {
        int[] pixels = bitmap.Pixels;
        var length = pixels.Length;

        for (int i = 0; i < length; i++)
        {
            // Pixels hold premultiplied ARGB, so each channel is subtracted from alpha rather than
            // from 255. This keeps every channel no greater than alpha. For example, with a=128
            // and r=100, the new r is 28, and a fully transparent pixel stays at 0.
            var pixel = (uint)pixels[i];
            var a = (pixel >> 24);
            var r = ((pixel >> 16) & 0xFF);
            var g = ((pixel >> 8) & 0xFF);
            var b = (pixel & 0xFF);

            pixels[i] = (int)(a << 24 | ((a - r) << 16) | ((a - g) << 8) | (a - b));
        }

        // Invalidate is required for the changed Pixels array to be redrawn.
        bitmap.Invalidate();
    }

    /// <summary>
    /// Gets the location of the fingers during a phone manipulation in terms of the specified element.
    /// </summary>
    public static Point GetFingerLocation(this ManipulationStartedEventArgs value, UIElement relativeTo)
    {
        // ManipulationOrigin is relative to ManipulationContainer, so it is mapped into the
        // coordinates of relativeTo.
        return value.ManipulationContainer.TransformToVisual(relativeTo).Transform(value.ManipulationOrigin);
    }

    /// <summary>
    /// Gets the location of the fingers during a phone manipulation in terms of the specified element.
    /// </summary>
    public static Point GetFingerLocation(this ManipulationDeltaEventArgs value, UIElement relativeTo)
    {
        return value.ManipulationContainer.TransformToVisual(relativeTo).Transform(value.ManipulationOrigin);
    }

    /// <summary>
    /// Gets the location of the fingers during a phone manipulation in terms of the specified element.
    /// </summary>
    public static Point GetFingerLocation(this ManipulationCompletedEventArgs value, UIElement relativeTo)
    {
        return value.ManipulationContainer.TransformToVisual(relativeTo).Transform(value.ManipulationOrigin);
    }

    /// <summary>
    /// Calls the action only if it's not null.
    /// </summary>
    public static void Call(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Calls the action only if it's not null.
    /// </summary>
    public static void Call<ArgType>(this Action<ArgType> action, ArgType arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }

    /// <summary>
    /// Calls the action only if it's not null.
    /// </summary>
    public static void Call<Arg1Type, Arg2Type>(this Action<Arg1Type, Arg2Type> action, Arg1Type arg1, Arg2Type arg2)
    {
        if (action != null)
        {
            action(arg1, arg2);
        }
    }

    /// <summary>
    /// Calls the action only if it's not null.
    /// </summary>
    public static void Call<Arg1Type, Arg2Type, Arg3Type>(this Action<Arg1Type, Arg2Type, Arg3Type> action, Arg1Type arg1, Arg2Type arg2, Arg3Type arg3)
    {
        if (action != null)
        {
            action(arg1, arg2, arg3);
        }
    }

    public static TimeSpan GetHoursAndMinutes(this TimeSpan timeSpan)
    {
        // Days and seconds are dropped. For example, 1.02:30:45 becomes 02:30:00.
        return new TimeSpan(timeSpan.Hours, timeSpan.Minutes, 0);
    }

    public static TimeSpan GetHoursMinutesSeconds(this TimeSpan timeSpan)
    {
        // The Days part is dropped, so 1.02:30:45 becomes 02:30:45.
        return new TimeSpan(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    public static void NavigateToPage(this PhoneApplicationPage currentPage, string pageUrl)
    {
        currentPage.NavigationService.Navigate(new Uri(pageUrl, UriKind.Relative));
    }

    public static void SelectByTag(this ListPicker listPicker, string tagValue)
    {
        // Every item must be a ListPickerItem whose Tag is a string, or the cast throws.
        var item = listPicker.Items.FirstOrDefault(t => (string)((ListPickerItem)t).Tag == tagValue);

        if (item == null)
        {
            // When no tag matches, the first item is chosen, so an unknown stored value quietly
            // falls back to the first choice.
            listPicker.SelectedIndex = 0;
        }
        else
        {
            listPicker.SelectedItem = item;
        }
    }

    public static void BindByTag(this ListPicker listPicker, object initialValue, Action<string> setter)
    {
        // The initial selection is made before the handler is attached, so setter is not called
        // for the starting value. initialValue must not be null.
        listPicker.SelectByTag(initialValue.ToString());
        listPicker.SelectionChanged += (_, __) => setter((string)((ListPickerItem)listPicker.SelectedItem).Tag);
    }

    public static T ParseEnum<T>(this string stringValue)
    {
        // Matching is case-sensitive, and an unknown name throws ArgumentException.
        return (T)Enum.Parse(typeof(T), stringValue, false);
    }

    public static bool ParseInvariantBoolean(this string stringValue)
    {
        // Only the exact strings "True" and "False" are accepted. "true" or surrounding spaces
        // throw FormatException.
        if (stringValue == bool.TrueString)
            return true;
        if (stringValue == bool.FalseString)
            return false;
        throw new FormatException("Expected \"" + bool.TrueString + "\" or \"" + bool.FalseString + "\"");
    }
}
