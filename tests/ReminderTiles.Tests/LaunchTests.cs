/*
 * Launches App from tile URIs and checks the default model of six tiles, six lines each and 20
 * paints. It also checks which tile the editor and thumbnails select, that typed lines outlive
 * deactivation and a relaunch, and that a store file with a foreign header is refused.
 */
using System.IO;
using System.Linq;
using System.Windows;
using Xunit;

namespace ReminderTiles.Tests
{
    public class LaunchTests : AppTest
    {
        /// <summary>
        /// Every tile index that is not a number, or falls outside 0–5, falls back to tile 0. For
        /// example, "Tile=6" and "Tile=-1" both select tile 0.
        /// </summary>
        [Theory]
        [InlineData("/MainPage.xaml", 0)]
        [InlineData("/MainPage.xaml?Tile=3", 3)]
        [InlineData("/MainPage.xaml?Tile=x", 0)]
        [InlineData("/MainPage.xaml?Tile=6", 0)]
        [InlineData("/MainPage.xaml?Tile=-1", 0)]
        public void LaunchShowsTheRequestedTileInTheEditorWithItsSixLines(string uri, int tile)
        {
            var page = Launch(uri);

            Assert.Equal(6, Model.Current.TileCount);
            Assert.All(Model.Current.Tiles, t => Assert.Equal(6, t.LineCount));
            Assert.Equal(20, Model.Current.PaintCount);
            Assert.Same(Model.Current.GetTile(tile), page.TheTileEditor.Tile);
            Assert.True(page.Thumbnail(tile).IsSelected);
            Assert.Equal(1, page.Thumbnails().Count(t => t.IsSelected));
            // Same checks identity, so the selected thumbnail's border has to use the
            // application's accent brush object itself, not a copy.
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], page.Thumbnail(tile).LayoutRoot.BorderBrush);
        }

        [Fact]
        public void TypedLinesAreSavedOnDeactivationAndComeBackOnTheNextLaunch()
        {
            var page = Launch("/MainPage.xaml?Tile=2");
            Device.Type(page.TheTileEditor.Line0TextBox, "milk");
            Device.Type(page.TheTileEditor.Line1TextBox, "bread");
            Device.Deactivate();

            // Launch drops the cached model, so the lines asserted below can only have come back
            // through what Deactivate saved.
            page = Launch("/MainPage.xaml?Tile=2");

            Assert.Equal("milk", page.TheTileEditor.Line0TextBox.Text);
            Assert.Equal("bread", page.TheTileEditor.Line1TextBox.Text);
            Assert.Contains("milk", Device.ScreenText());
        }

        public static TheoryData<byte[]> ForeignStoreFiles()
        {
            var data = new TheoryData<byte[]>();
            data.Add(Header("SomethingElse", 1));
            data.Add(Header("ReminderTiles", 2));
            // A valid header is 23 bytes: 1 length byte and 13 name bytes, then two 4-byte ints,
            // then 1 byte. Taking 16 bytes cuts it inside the major number.
            data.Add(Header("ReminderTiles", 1).Take(16).ToArray());
            return data;
        }

        /// <summary>
        /// The header is written as a length-prefixed string, the major number, an Int32 0 and a
        /// byte 0.
        /// </summary>
        static byte[] Header(string name, int major)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(name);
            writer.Write(major);
            writer.Write(0);
            writer.Write((byte)0);
            return stream.ToArray();
        }

        [Theory]
        [MemberData(nameof(ForeignStoreFiles))]
        public void AStoreFileThatIsNotThisAppsModelIsRefusedRatherThanReplacedByDefaults(byte[] file)
        {
            Util.SaveBufferToIsolatedStorageFile(file, "Model");

            // Reading such a file has to throw an ObjectReaderException. Falling back to a new
            // default model would count as a failure.
            Assert.ThrowsAny<ObjectReaderException>(() => Model.Current);
        }
    }
}
