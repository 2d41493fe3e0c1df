// The host example: starts the app on the stand-in phone (stubs/WindowsPhone), as the phone's
// Start screen does, prints what the main page shows, then closes the app.
using System;
using System.Linq;
using WindowsPhone;

namespace ReminderTiles
{
    static class Program
    {
        static int Main(string[] args)
        {
            var device = new Device();
            device.Launch<App>(args.Length > 0 ? args[0] : "/MainPage.xaml");
            // The main page builds its panels after its first layout; it is ready once the editor is.
            for (var i = 0; i < 100 && !(device.Page is MainPage && ((ITileEditorSite)device.Page).ReminderPanel != null); i++)
                device.Pump();
            Console.WriteLine(device.ScreenText());
            var page = device.Page as MainPage;
            if (page != null && page.TheTileEditor.Tile != null)
                Console.WriteLine("(the selected thumbnail and editor: tile {0})", page.TheTileEditor.Tile.Index);
            device.Close();
            foreach (var ex in Device.UnhandledExceptions)
                Console.Error.WriteLine(ex);
            return Device.UnhandledExceptions.Any() ? 1 : 0;
        }
    }
}
