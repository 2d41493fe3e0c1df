/*
 * Pushes a reminder's front and back tile images from isolated storage to a Start-screen tile,
 * updating the given tile or creating a new one when it is null.
 */
using System;
using Microsoft.Phone.Shell;

namespace ReminderTiles
{
    public static class ShellTileExtensions
    {
        public static void CreateOrUpdate(this ShellTile shellTile, ReminderTile frontTile, ReminderTile backTile)
        {
            // Titles and count are blanked so only the images show, and a null or blank back tile
            // gets an empty relative Uri instead of an image.
            StandardTileData tileData = new StandardTileData()
            {
                Title = "",
                BackgroundImage = new Uri("isostore:" + frontTile.ShellTileImagePath, UriKind.Absolute),
                Count = 0,
                BackTitle = "",
                BackBackgroundImage = backTile != null && !backTile.IsBlank() ? new Uri("isostore:" + backTile.ShellTileImagePath, UriKind.Absolute) : new Uri("", UriKind.Relative),
                BackContent = "",
            };

            // An InvalidOperationException from Update or Create is swallowed, so the caller gets
            // no signal.
            try
            {
                if (shellTile != null)
                {
                    shellTile.Update(tileData);
                }
                else
                {
                    ShellTile.Create(frontTile.NavigationUri, tileData);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
