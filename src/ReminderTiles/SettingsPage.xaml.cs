/*
 * Binds four pickers to Model.Current settings with BindByTag. Each binding gets the current value
 * and a callback that parses the chosen tag string, as a boolean or a TimeFormat name, and stores
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;

namespace ReminderTiles {
  public partial class SettingsPage {
    public SettingsPage() {
      InitializeComponent();
      DoubleSidedPicker.BindByTag(
          Model.Current.AreTilesDoubleSided,
          s => {
            Model.Current.AreTilesDoubleSided = s.ParseInvariantBoolean();
            // Switching between single- and double-sided changes every tile's look, so all tiles
            // are marked dirty.
            foreach (var tile in Model.Current.Tiles) {
              tile.IsDirty = true;
            }
          });
      TimeFormatPicker.BindByTag(
          Model.Current.TimeFormat,
          s => {
            Model.Current.TimeFormat = s.ParseEnum<TimeFormat>();
          });
       ShowSecondsPicker.BindByTag(
          Model.Current.CurrentTimeClockShowsSeconds,
          s => {
            Model.Current.CurrentTimeClockShowsSeconds = s.ParseInvariantBoolean();
          });
       DisableRemindersPicker.BindByTag(
          Model.Current.DisableNewRemindersByDefault,
          s => {
            Model.Current.DisableNewRemindersByDefault = s.ParseInvariantBoolean();
          });
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e) {
      base.OnNavigatedFrom(e);
      // Update any shell tiles that are bound to the reminder tiles
      Model.Current.UpdateShellTiles();
    }
  }
}
