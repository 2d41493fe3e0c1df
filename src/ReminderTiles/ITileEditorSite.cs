/*
 * Contract for a host that shows or hides a color chooser panel and a reminder panel, and raises
 * Ready.
 */
using System;

namespace ReminderTiles {
  public interface ITileEditorSite {
    bool IsColorChooserPanelShown { get; set; }
    ColorChooserPanel ColorChooserPanel { get; }
    bool IsReminderPanelShown { get; set; }
    ReminderPanel ReminderPanel { get; }
    event EventHandler Ready;
  }
}
