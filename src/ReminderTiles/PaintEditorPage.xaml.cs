/*
 * A page that edits one paint mixture, chosen by the PaintIndex query value. It loads the mixture
 * from Model.Current on arrival and writes it back whenever the page is left. An app bar button
 * clears the mixture, and two menu items either cancel this session's change or restore the
 * default paint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace ReminderTiles {
  public partial class PaintEditorPage {
    private readonly ApplicationBarIconButton ClearButton;
    private readonly ApplicationBarMenuItem CancelThisColorChangeMenuItem;
    private readonly ApplicationBarMenuItem RestoreOriginalColorMenuItem;

    public PaintEditorPage() {
      InitializeComponent();
      var appBarButtons = ApplicationBar.GetButtons();
      // These string keys must match the ones GetButtons and GetMenuItems produce for this page's
      // app bar.
      ClearButton = appBarButtons["清除"];
      ClearButton.Click += ClearButton_Click;
      var appBarMenuItems = ApplicationBar.GetMenuItems();
      CancelThisColorChangeMenuItem = appBarMenuItems["取消颜色更改"];
      CancelThisColorChangeMenuItem.Click += CancelThisColorChangeMenuItem_Click;
      RestoreOriginalColorMenuItem = appBarMenuItems["还原原始颜色"];
      RestoreOriginalColorMenuItem.Click += RestoreOriginalColorMenuItem_Click;
    }

    private int _paintIndex;

    private PaintMixture InitialPaintMixture {
      get { return (PaintMixture) State["InitialPaintMixture"]; }
      set { State["InitialPaintMixture"] = value; }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e) {
      base.OnNavigatedTo(e);
      string paintIndexString;
      // AllowDecimalPoint and AllowThousands let "2.0" or "1,000" parse, while "2.5" fails. A
      // failed parse or an out-of-range index falls back to 0; for example, PaintIndex=3 with
      // PaintCount 3 gives 0.
      if (!NavigationContext.QueryString.TryGetValue("PaintIndex", out paintIndexString)
          || !int.TryParse(paintIndexString,
                System.Globalization.NumberStyles.AllowLeadingSign
              | System.Globalization.NumberStyles.AllowLeadingWhite
              | System.Globalization.NumberStyles.AllowTrailingSign
              | System.Globalization.NumberStyles.AllowTrailingWhite
              | System.Globalization.NumberStyles.AllowDecimalPoint
              | System.Globalization.NumberStyles.AllowThousands,
              System.Globalization.CultureInfo.InvariantCulture,
              out _paintIndex)
          || _paintIndex < 0 || _paintIndex >= Model.Current.PaintCount) {
        _paintIndex = 0;
      }

      PageTitleTextBlock.Text = string.Format("更改涂料 #{0}", _paintIndex + 1);
      ThePaintMixer.PaintMixture = Model.Current.GetPaint(_paintIndex);
      // The snapshot is taken only on a New navigation, so returning to the page keeps the
      // original mixture for cancel.
      if (e.NavigationMode == NavigationMode.New) {
        InitialPaintMixture = ThePaintMixer.PaintMixture;
      }
    }


    protected override void OnNavigatedFrom(NavigationEventArgs e) {
      // This saves whatever the mixer holds, including reverts made just before leaving.
      Model.Current.SetPaint(_paintIndex, ThePaintMixer.PaintMixture);
    }

    private void ClearButton_Click(object sender, EventArgs e) {
      // The storyboard is given to ClearPaintMixture to fill before it is started.
      var storyboard = new Storyboard().For(200);
      ThePaintMixer.ClearPaintMixture(storyboard);
      storyboard.Begin();
    }

    private void CancelThisColorChangeMenuItem_Click(object sender, EventArgs e) {
      // The mixture is reverted before going back so that OnNavigatedFrom saves the initial
      // mixture. When there is no back entry, the page stays open with the reverted mixture.
      ThePaintMixer.PaintMixture = InitialPaintMixture;
      if (NavigationService.CanGoBack) {
        NavigationService.GoBack();
      }
    }

    private void RestoreOriginalColorMenuItem_Click(object sender, EventArgs e) {
      // This changes only the editor; the model is updated when the page is left.
      ThePaintMixer.PaintMixture = Model.GetDefaultPaint(_paintIndex);
    }
  }
}
