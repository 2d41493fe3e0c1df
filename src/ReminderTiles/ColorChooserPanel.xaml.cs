/*
 * Lets the user pick a paint for a reminder tile or for one of its lines by touching or dragging
 * across a row of paint chips, and writes each pick straight into that target. Each chip's Tag
 * holds its slot number, and that number indexes the chip array, the model's paints and the
 * target's PaintIndex alike. SetChooserTarget has to run before any chip is touched, because a
 * selection is written to the line if one is set and otherwise to the tile. An edit toggle changes
 * what lifting the finger does: normally it closes the panel, while in edit mode it closes the
 * panel and raises EditPaint for the chip under the finger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using VelleRo;
using Microsoft.Phone.Tasks;
using System.Windows.Threading;
using System.Globalization;
using System.Windows.Media.Animation;
using ReminderTiles;

namespace ReminderTiles
{
    public partial class ColorChooserPanel : UserControl
    {
        /// <summary>
        /// Slot i holds the chip whose Tag parses to i, so a Tag outside 0 to ExpectedPaintCount -
        /// 1 makes the constructor throw.
        /// </summary>
        private readonly PaintChip[] _paintChips = new PaintChip[Model.ExpectedPaintCount];

        private ReminderTile _tile;
        private ReminderLine _line;
        private Model.Events _modelEvents;

        /// <summary>
        /// -1 means no chip is highlighted; any other value must be a valid slot in _paintChips.
        /// </summary>
        private int _selectedPaintIndex = -1;
        /// <summary>
        /// Moves the highlight from the old chip to the new one and stores a non-negative index on
        /// the line, or on the tile when no line is set. Going from 3 to 5 clears chip 3, marks
        /// chip 5 and writes 5 to the target; setting -1 only clears the highlight and leaves the
        /// target's index alone.
        /// </summary>
        private int SelectedPaintIndex
        {
            get { return _selectedPaintIndex; }
            set
            {
                if (_selectedPaintIndex != value)
                {
                    if (_selectedPaintIndex >= 0)
                    {
                        _paintChips[_selectedPaintIndex].IsSelected = false;
                    }

                    _selectedPaintIndex = value;

                    if (_selectedPaintIndex >= 0)
                    {
                        _paintChips[_selectedPaintIndex].IsSelected = true;
                        if (_line != null)
                            _line.PaintIndex = _selectedPaintIndex;
                        else
                            _tile.PaintIndex = _selectedPaintIndex;
                    }
                }
            }
        }

        /// <summary>
        /// The edit button's reversed look is the mode flag itself, so there is no separate field
        /// to keep in step. Entering the mode fades the help text in, and leaving it hides the text
        /// at once.
        /// </summary>
        private bool IsChoosePaintToEditMode
        {
            get { return EditColorButton.IsReversed; }
            set
            {
                if (EditColorButton.IsReversed != value)
                {
                    EditColorButton.IsReversed = value;
                    if (value)
                    {
                        var storyboard = new Storyboard().For(500);
                        storyboard.Animate(EditColorHelpText, TextBlock.OpacityProperty, 1.0);
                        storyboard.Begin();
                    }
                    else
                    {
                        EditColorHelpText.Opacity = 0.0;
                    }
                }
            }
        }

        public event EventHandler ClosePanel;
        public event EventHandler<EditPaintEventArgs> EditPaint;

        public ColorChooserPanel()
        {
            InitializeComponent();

            EditColorHelpText.Opacity = 0.0;

            // Chips are found by walking PaintChipParent's children rather than by name, so a chip
            // only needs a numeric Tag; slots at or past the model's PaintCount get a blank chip
            // instead of a paint.
            foreach (var element in PaintChipParent.Children)
            {
                var paintChip = element as PaintChip;
                if (paintChip != null)
                {
                    var paintIndex = GetPaintIndex(paintChip);
                    _paintChips[paintIndex] = paintChip;
                    if (paintIndex < Model.Current.PaintCount)
                    {
                        paintChip.SetPaintMixture(Model.Current.GetPaint(paintIndex));
                    }
                    else
                    {
                        paintChip.IsBlank = true;
                    }
                    paintChip.IsSelected = false;
                    paintChip.ManipulationStarted += paintChip_ManipulationStarted;
                    paintChip.ManipulationDelta += paintChip_ManipulationDelta;
                    paintChip.ManipulationCompleted += paintChip_ManipulationCompleted;
                }
            }

            // The handlers are assigned, not added, so they replace whatever that events object
            // held for these two callbacks.
            _modelEvents = Model.Current.GetEvents();
            _modelEvents.ReminderLineChanged = _modelEvents_ReminderLineChanged;
            _modelEvents.PaintChanged = _modelEvents_PaintChanged;
            EditColorButton.Tap += EditColorButton_Tap;
        }

        public void SetChooserTarget(ReminderTile tile, ReminderLine line)
        {
            // Returning early for the same target keeps edit mode and the current highlight as
            // they are.
            if (_tile == tile && _line == line) return;

            _tile = tile;
            _line = line;
            // For a tile alone with more than one paint index, its PaintIndex is set to the first
            // of them (indices {4, 2} give 4) before the highlight is read back.
            if (line == null)
            {
                var paintIndices = tile.PaintIndices;
                if (paintIndices.Length > 1)
                {
                    tile.PaintIndex = paintIndices[0];
                }
            }

            IsChoosePaintToEditMode = false;
            UpdateUiFromModel();
        }

        private void _modelEvents_ReminderLineChanged(ReminderLine line)
        {
            if (line == _line)
                UpdateUiFromModel();
        }

        /// <summary>
        /// Refreshes only the chip whose Tag matches the changed paint and leaves the selection as
        /// it is.
        /// </summary>
        private void _modelEvents_PaintChanged(int paintIndex)
        {
            foreach (var paintChip in _paintChips)
            {
                var chipIndex = GetPaintIndex(paintChip);
                if (chipIndex == paintIndex)
                    paintChip.SetPaintMixture(Model.Current.GetPaint(paintIndex));
            }
        }

        private void EditColorButton_Tap(object sender, GestureEventArgs e)
        {
            IsChoosePaintToEditMode = !IsChoosePaintToEditMode;
        }

        private void UpdateUiFromModel()
        {
            // When the index differs from the current one, the setter also writes it back to the
            // target it was just read from, which stores the same value again.
            if (_tile != null)
            {
                if (_line != null)
                {
                    SelectedPaintIndex = _line.PaintIndex; //paint index could be =HiddenIndex (-1), indicating no selection
                }
                else
                {
                    SelectedPaintIndex = _tile.PaintIndex; //paint index could be =HiddenIndex (-1), indicating no selection
                }
            }
            else
            {
                SelectedPaintIndex = -1;
            }
        }

        /// <summary>
        /// A touch selects the chip in either mode, so the target's paint changes even while the
        /// user is choosing a paint to edit.
        /// </summary>
        private void paintChip_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            SelectedPaintIndex = GetPaintIndex((PaintChip)sender);
        }

        private void paintChip_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Hit-tests the finger inside PaintChipParent, so dragging moves the selection from
            // chip to chip; over a gap or outside the row the last chip stays selected.
            var fingerLocation = e.GetFingerLocation(Application.Current.RootVisual);
            foreach (var uiElement in VisualTreeHelper.FindElementsInHostCoordinates(fingerLocation, PaintChipParent))
            {
                var paintChip = uiElement as PaintChip;
                if (paintChip != null)
                {
                    SelectedPaintIndex = GetPaintIndex(paintChip);
                    break;
                }
            }
        }

        /// <summary>
        /// In edit mode nothing happens unless EditPaint has a handler and the finger lifts over a
        /// chip; then edit mode ends, ClosePanel is raised first and EditPaint second. Lifting over
        /// empty space leaves the panel open and still in edit mode.
        /// </summary>
        private void paintChip_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (IsChoosePaintToEditMode)
            {
                if (EditPaint != null)
                {
                    var fingerLocation = e.GetFingerLocation(Application.Current.RootVisual);
                    foreach (var uiElement in VisualTreeHelper.FindElementsInHostCoordinates(fingerLocation, PaintChipParent))
                    {
                        var paintChip = uiElement as PaintChip;
                        if (paintChip != null)
                        {
                            IsChoosePaintToEditMode = false;
                            if (ClosePanel != null)
                            {
                                ClosePanel(this, EventArgs.Empty);
                            }
                            EditPaint(this, new EditPaintEventArgs {PaintIndex = GetPaintIndex(paintChip)});
                            break;
                        }
                    }
                }
            }
            else
            {
                if (ClosePanel != null)
                {
                    ClosePanel(this, EventArgs.Empty);
                }
            }
        }

        private int GetPaintIndex(FrameworkElement element)
        {
            // A Tag that is not an integer string makes int.Parse throw; the invariant culture
            // makes parsing independent of the device locale.
            return int.Parse(element.Tag.ToString(), CultureInfo.InvariantCulture);
        }

        public class EditPaintEventArgs : EventArgs
        {
            public int PaintIndex;
        }
    }
}
