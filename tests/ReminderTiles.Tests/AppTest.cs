/*
 * Gives every test class the same fresh start: the user's isolated store is removed, Model's
 * cached instance is dropped through reflection, and a new Device is created. Launch and
 * WaitUntilReady start App at a page URI and pump the Device until MainPage is ready. Dispose
 * fails the test if the Device recorded any unhandled exception. Parallel test runs are turned off
 * because all tests share the one store and Model's static cache. PageExtensions finds thumbnails
 * and palette chips on a MainPage.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using ReminderTiles;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReminderTiles.Tests
{
    /// <summary>Each test starts from an empty isolated store and an empty phone; what app code lets escape fails it.</summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly Device Device;

        protected AppTest()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
            ClearCachedModel();
            Device = new Device();
        }

        /// <summary>A relaunch is a new process: the app's cached model goes.</summary>
        protected static void ClearCachedModel()
        {
            // Reflection reaches the private static _model field and sets it to null. If that
            // field is renamed, GetField returns null and this line throws NullReferenceException.
            typeof(Model).GetField("_model", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        protected MainPage Launch(string uri = "/MainPage.xaml")
        {
            // Dropping the cache first means Model.Current has to be read back from the store, as
            // it would be in a new process.
            ClearCachedModel();
            Device.Launch<App>(uri);
            return WaitUntilReady();
        }

        protected MainPage WaitUntilReady()
        {
            // This tries at most 20 pumps. If the page is still not ready it returns anyway, and
            // the cast fails whenever another page is showing.
            for (var i = 0; i < 20 && !(Device.Page is MainPage && ((ITileEditorSite)Device.Page).ReminderPanel != null); i++)
                Device.Pump();
            return (MainPage)Device.Page;
        }

        public virtual void Dispose()
        {
            Assert.Empty(Device.UnhandledExceptions);
        }
    }
}

namespace ReminderTiles.Tests
{
    static class PageExtensions
    {
        public static TileThumbnail Thumbnail(this MainPage page, int index) { return page.Thumbnails()[index]; }

        /// <summary>The palette's chip for that paint.</summary>
        public static PaintChip Chip(this MainPage page, int paintIndex)
        {
            // Chips are matched by a string Tag equal to the paint index. Single throws when no
            // chip or more than one chip has that tag.
            return ((ITileEditorSite)page).ColorChooserPanel.PaintChipParent.Children.OfType<PaintChip>().Single(c => (string)c.Tag == paintIndex.ToString());
        }

        public static TileThumbnail[] Thumbnails(this MainPage page)
        {
            return new[] { page.Thumbnail0, page.Thumbnail1, page.Thumbnail2, page.Thumbnail3, page.Thumbnail4, page.Thumbnail5 };
        }
    }
}
