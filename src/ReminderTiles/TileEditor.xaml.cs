/*
 * Edits one reminder tile of six lines, where each line has a selector, a background grid, a text
 * box, a clock inside a border and a bell. These controls are held in parallel arrays indexed by
 * the line's Index. Every gesture and panel event goes through SetEditMode, which tears down the
 * current mode (hiding panels, dropping focus, committing or reverting a reminder time), sets up
 * the new mode and repaints the affected lines. Model events repaint lines when their data or
 * paint changes, and TileChanged and LineSelectionChanged notify the host. Initialize must be
 * called and the site must raise Ready before any mode change or model-driven repaint takes
 * effect.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace ReminderTiles
{
	public partial class TileEditor : UserControl
	{
		/// <summary>
		/// Raised only after the Tile setter has switched to a different tile and repainted its
		/// lines.
		/// </summary>
		public event EventHandler TileChanged;
		/// <summary>
		/// Raised by SetEditMode whenever the selected line reference differs before and after the
		/// call, including a change to or from null.
		/// </summary>
		public event EventHandler LineSelectionChanged;

		/// <summary>
		/// Becomes true when the site raises Ready; until then SetEditMode returns false and the
		/// line and paint model handlers ignore events.
		/// </summary>
		bool _isReady = false;
		
		/// <summary>
		/// None and TileColor never have a selected line; the other four modes always act on
		/// _selectedLine.
		/// </summary>
		enum EditMode { None, TileColor, LineSelected, LineText, LineColor, LineReminder }
		
		/// <summary>
		/// Each array is filled in line order 0 to 5 by the constructor, so element i belongs to
		/// the line whose Index is i.
		/// </summary>
		readonly LineSelector[] _lineSelectors;
		readonly Grid[] _lineGrids;
		readonly Border[] _clockBorders;
		readonly Clock[] _clocks;
		readonly TextBox[] _textBoxes;
		readonly Bell[] _bells;
		
		ReminderTile _tile;
		ReminderLine _selectedLine;
		/// <summary>
		/// Non-null only while the selected line's reminder time is being edited.
		/// </summary>
		Clock EditedClock { get { return (_selectedLine != null && _editMode == EditMode.LineReminder) ? _clocks[_selectedLine.Index] : null; } }
		ITileEditorSite _site;
		EditMode _editMode;
		/// <summary>
		/// Callers pass this as force, so when the edited clock shows the invalid-time indicator,
		/// leaving reminder mode reverts the clock to the line's stored time instead of refusing
		/// the change.
		/// </summary>
		bool IsValidationError { get { var c = EditedClock; return c != null && c.ShouldShowInvalidTimeIndicator; } }
		/// <summary>
		/// Handlers are assigned to delegate fields rather than added, so each assignment replaces
		/// whatever this events object held before.
		/// </summary>
		Model.Events _modelEvents;
		
		public TileEditor()
		{
			InitializeComponent();

			// In the designer the arrays stay null and no handlers are wired.
			if (DesignerProperties.IsInDesignTool)
			    return;
		
			// Needs InitializeComponent to have run first, since the named fields are filled
			// there.
			_lineSelectors = new [] { Line0Selector, Line1Selector, Line2Selector, Line3Selector, Line4Selector, Line5Selector };
			_lineGrids = new [] { Line0Grid, Line1Grid, Line2Grid, Line3Grid, Line4Grid, Line5Grid };
			_clockBorders = new [] { Line0ClockBorder, Line1ClockBorder, Line2ClockBorder, Line3ClockBorder, Line4ClockBorder, Line5ClockBorder };
			_clocks = new [] { Line0Clock, Line1Clock, Line2Clock, Line3Clock, Line4Clock, Line5Clock };
			_textBoxes = new [] { Line0TextBox, Line1TextBox, Line2TextBox, Line3TextBox, Line4TextBox, Line5TextBox };
			_bells = new [] { Line0Bell, Line1Bell, Line2Bell, Line3Bell, Line4Bell, Line5Bell };
			
			foreach (var lineSelector in _lineSelectors) {
				lineSelector.Tap += LineSelector_Tap;
				lineSelector.DoubleTap += LineSelector_DoubleTap;
			}
			
			foreach (var textBox in _textBoxes) {
				textBox.InputScope = Util.CreateTextInputScope();
				textBox.GotFocus += TextBox_GotFocus;
				textBox.LostFocus += TextBox_LostFocus;
				textBox.TextChanged += TextBox_TextChanged;
				textBox.KeyDown += TextBox_KeyDown;
			}
			
			foreach (var clock in _clocks) {
				clock.Tap += Clock_Tap;
				clock.ShouldShowInvalidTimeIndicatorChanged += Clock_ShouldShowInvalidTimeIndicatorChanged;
			}
			
			foreach (var bell in _bells) {
				bell.Tap += Bell_Tap;
				bell.DoubleTap += Bell_DoubleTap;
			}

			// HiddenTextBox is the focus target LoseFocus uses to pull focus out of a line's text
			// box.
			HiddenTextBox.GotFocus += HiddenTextBox_GotFocus;
			
			_modelEvents = Model.Current.GetEvents();
			
			_modelEvents.ReminderLineChanged = _modelEvents_ReminderLineChanged;
			_modelEvents.PaintChanged = _modelEvents_PaintChanged;
			_modelEvents.TimeFormatChanged = _modelEvents_TimeFormatChanged;
			// Called once here to apply the current format.
			_modelEvents_TimeFormatChanged();
		}
		
		/// <summary>
		/// The panel handlers are attached inside the Ready callback, so they start working at the
		/// same moment _isReady turns true.
		/// </summary>
		public void Initialize(ITileEditorSite site)
		{
			_site = site;
			
			_site.Ready += (s, e) => {
				_isReady = true;
			    _site.ColorChooserPanel.ClosePanel += ColorChooserPanel_ClosePanel;
			    _site.ReminderPanel.ClockKeyPress += ReminderPanel_ClockKeyPress;
			    _site.ReminderPanel.OkButton.Click += ReminderPanel_OkButton_Click;
			};
		}
		
		public ReminderTile Tile
		{
			get { return _tile; }
			set
			{
				// Assigning the same tile does nothing; otherwise editing ends with force, so an
				// invalid reminder time is reverted rather than blocking the switch.
				if (ReferenceEquals(_tile, value))
					return;
					
				StopEditing(force: true);
				_tile = value;
				
				foreach (var line in _tile.Lines) {
					// Skips a line whose clock is under reminder edit; that state survives here
					// only when StopEditing did nothing because the site is not ready yet.
					if (!ReferenceEquals(line, _selectedLine) || _editMode != EditMode.LineReminder)
						UpdateUiFromModel(line);
				}
				
				if (TileChanged != null)
					TileChanged(this, EventArgs.Empty);
			}
		}

		public bool IsLineSelected
		{
			get { return (_selectedLine != null); }
		}

		public bool CanMoveSelectedLineUp
		{
			// Compared by reference with the tile's first line; CanMoveSelectedLineDown does the
			// same with the last line.
			get { return _selectedLine != null && !ReferenceEquals(_selectedLine, _selectedLine.Tile.FirstLine); }
		}

		public bool CanMoveSelectedLineDown
		{
			get { return _selectedLine != null && !ReferenceEquals(_selectedLine, _selectedLine.Tile.LastLine); }
		}

		public void MoveSelectedLineUp()
		{
			if (_selectedLine == null)
				return;
			
			var line = _selectedLine;
			var otherLine = _selectedLine.PreviousLine;
			if (otherLine == null)
				return;
			
			// The selection moves to the neighbour before the swap. If SetEditMode refuses (site
			// not ready, or a reminder time that cannot be committed), nothing is swapped.
			if (!SetEditMode(EditMode.LineSelected, otherLine, force: IsValidationError))
				return;
				
			line.SwapWith(otherLine);
		}
		
		public void MoveSelectedLineDown()
		{
			if (_selectedLine == null)
				return;
			
			var line = _selectedLine;
			var otherLine = _selectedLine.NextLine;
			if (otherLine == null)
				return;
			
			if (!SetEditMode(EditMode.LineSelected, otherLine, force: IsValidationError))
				return;
				
			line.SwapWith(otherLine);
		}
		
		public void DeleteSelectedLine()
		{
			if (_selectedLine == null)
				return;
			
			// Re-selecting the same line in LineSelected mode closes any open panel and commits a
			// pending reminder before the contents shift.
			if (!SetEditMode(EditMode.LineSelected, _selectedLine, force: IsValidationError))
				return;
				
			// The last line's paint index is saved before the loop and restored after it, so the
			// last slot keeps its colour whatever the swaps move.
			var lastLine = _selectedLine.Tile.LastLine;
			var newPaintIndex = lastLine.PaintIndex;
			
			for (var line = _selectedLine; !ReferenceEquals(line, lastLine); line = line.NextLine)
				line.SwapWith(line.NextLine);

			// The deleted content, now in the last slot, is emptied: text cleared, paint restored
			// and reminder removed.
			lastLine.Text = string.Empty;
			lastLine.PaintIndex = newPaintIndex;
			lastLine.ClearReminder();
		}

		public void ToggleTileColorChooserPanel()
		{
			// TileColor toggles back to None; from any other mode it opens the tile chooser and
			// drops the selected line.
			if (_editMode == EditMode.TileColor) {
				SetEditMode(EditMode.None, null, force: IsValidationError);
			}
			else {
				SetEditMode(EditMode.TileColor, null, force: IsValidationError);
			}
		}
		
		public void ToggleLineColorChooserPanel()
		{
			if (_selectedLine == null)
				return;
				
			// Closing returns to LineSelected on the same line rather than to None.
			if (_editMode == EditMode.LineColor) {
				SetEditMode(EditMode.LineSelected, _selectedLine, force: IsValidationError);
			}
			else {
				if (_selectedLine != null) {
					SetEditMode(EditMode.LineColor, _selectedLine, force: IsValidationError);
				}
			}
		}
		
		public void ToggleReminderSettingsPanel()
		{
			if (_selectedLine == null)
				return;
				
			if (_editMode == EditMode.LineReminder) {
				SetEditMode(EditMode.LineSelected, _selectedLine, force: IsValidationError);
			}
			else {
				SetEditMode(EditMode.LineReminder, _selectedLine, force: IsValidationError);
			}
		}

		/// <summary>
		/// Back closes an open colour or reminder panel and cancels the navigation; in None,
		/// LineSelected and LineText the key passes through.
		/// </summary>
		public void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
		{
			switch (_editMode) {
			case EditMode.TileColor:
				SetEditMode(EditMode.None, null, force: IsValidationError);
				e.Cancel = true;
				break;
			case EditMode.LineColor:
			case EditMode.LineReminder:
				SetEditMode(EditMode.LineSelected, _selectedLine, force: IsValidationError);
				e.Cancel = true;
				break;
			default:
				break;
			}
		}
		
		public void EditReminder(ReminderLine line)
		{
			// Switching tiles first ends any edit on the old tile, then the reminder panel opens
			// for the given line.
			Tile = line.Tile;
			SetEditMode(EditMode.LineReminder, lineToSelect: line, force: IsValidationError);
		}
		
		public void StopEditing(bool force)
		{
			// With force true, an invalid reminder time is reverted instead of refusing the
			// change.
			SetEditMode(EditMode.None, null, force: force);
		}

		/// <summary>
		/// All mode changes funnel through here. It returns true only when the requested mode and
		/// line are both in effect afterwards. noFocus stops SelectTextBox from calling Focus, for
		/// callers reacting to a text box that already has focus.
		/// </summary>
		bool SetEditMode(EditMode newEditMode, ReminderLine lineToSelect, bool force, bool noFocus = false)
		{
			if (!_isReady)
				return false;
			
			// These modes cannot carry a line, so such a request is refused before anything
			// changes.
			if (newEditMode == EditMode.None || newEditMode == EditMode.TileColor) {
				if (lineToSelect != null)
					return false;
			}
			
			var previousSelectedLine = _selectedLine;
			
			SetEditModeCore(newEditMode, lineToSelect, force, noFocus);
			
			// Selector highlighting is refreshed after SetEditModeCore because the inner method can
			// return early, and this way the highlight always matches the final _selectedLine.
			if (previousSelectedLine != null)
				_lineSelectors[previousSelectedLine.Index].IsSelected = false;
			if (_selectedLine != null)
				_lineSelectors[_selectedLine.Index].IsSelected = true;

			if (!ReferenceEquals(previousSelectedLine, _selectedLine) && LineSelectionChanged != null)
				LineSelectionChanged(this, EventArgs.Empty);
			
			// False also covers a reminder commit that was refused or a declined tile-colour
			// prompt, both of which leave the old state in place.
			return (_editMode == newEditMode && ReferenceEquals(_selectedLine, lineToSelect));
		}
		
		/// <summary>
		/// Two paths: the same mode on a different line only retargets the open UI, while a
		/// different mode tears down the old mode and sets up the new one.
		/// </summary>
		void SetEditModeCore(EditMode newEditMode, ReminderLine lineToSelect, bool force, bool noFocus)
		{
			if (_editMode == newEditMode) {
				if (ReferenceEquals(_selectedLine, lineToSelect))
					return;

				// Changing lines within the same mode.
				switch (_editMode) {
				case EditMode.LineText:
					if (!noFocus)
						SelectTextBox(lineToSelect);
					break;
				case EditMode.LineColor:
					_site.ColorChooserPanel.SetChooserTarget(_tile, lineToSelect);
					break;
				case EditMode.LineReminder:
					// The old line's time is committed before the panel is loaded for the new
					// line; a refusal keeps the old line selected.
					if (!CommitOrRevertReminderEdits(force))
						return;
					SetReminderPanelFromReminderLine(lineToSelect);
					break;
				default:
					break;
				}

				// Update which line is selected and the display.
				var previousSelectedLine = _selectedLine;
				_selectedLine = lineToSelect;
				UpdateUiForTwoLines(previousSelectedLine, _selectedLine);
				return;
			}

			// Changing edit modes.
			switch (_editMode) {
			case EditMode.TileColor:
			case EditMode.LineColor:
				if (newEditMode != EditMode.TileColor && newEditMode != EditMode.LineColor)
					_site.IsColorChooserPanelShown = false;
				break;
			case EditMode.LineText:
				LoseFocus();
				break;
			case EditMode.LineReminder:
				// A refused commit returns with mode, line and panel unchanged.
				if (!CommitOrRevertReminderEdits(force))
					return;
				_site.IsReminderPanelShown = false;
				break;
			default:
				break;
			}
				
			switch (newEditMode) {
			// Picking a single tile colour replaces every line colour, so a tile with more than
			// one paint asks first. Any answer other than the first button leaves the mode
			// unchanged, except that a reminder edit, committed and hidden above, ends as
			// LineSelected.
			case EditMode.TileColor:
				{
					var paintIndices = _tile.PaintIndices;
					if (paintIndices.Length > 1) {
						// The result is the index of the pressed button, and 0 is the first one.
						var result = Util.ShowCustomMessageBox("更改瓷砖为单色?", string.Format("这个瓷砖有{0}种颜色.  更改为1种颜色吗?", paintIndices.Length), new [] { "确认", "取消" });
						if (result != 0) {
							if (_editMode == EditMode.LineReminder) {
								_editMode = EditMode.LineSelected;
								// Repainting drops the selected line's clock out of its edit look,
								// because the mode is no longer LineReminder.
								UpdateUiFromModel(_selectedLine);
							}
							return;
						}
					}
				}
				// A null line targets the chooser at the whole tile.
				_site.ColorChooserPanel.SetChooserTarget(_tile, null);
				_site.IsColorChooserPanelShown = true;
				break;
			case EditMode.LineText:
				if (!noFocus)
					SelectTextBox(lineToSelect);
				break;
			case EditMode.LineColor:
				_site.ColorChooserPanel.SetChooserTarget(_tile, lineToSelect);
				_site.IsColorChooserPanelShown = true;
				break;
			case EditMode.LineReminder:
				SetReminderPanelFromReminderLine(lineToSelect);
				_site.IsReminderPanelShown = true;
				break;
			default:
				break;
			}

			// Update which line is selected and the display.
			var previousSelectedLine2 = _selectedLine;
			_editMode = newEditMode;
			_selectedLine = lineToSelect;
			UpdateUiForTwoLines(previousSelectedLine2, _selectedLine);
		}
		
		/// <summary>
		/// Puts the caret at the start with nothing selected, then focuses the box.
		/// </summary>
		void SelectTextBox(ReminderLine line)
		{
			var textBox = _textBoxes[line.Index];
			textBox.SelectionStart = 0;
			textBox.SelectionLength = 0;
			textBox.Focus();
		}

		/// <summary>
		/// A blank clock clears the reminder, and a valid time is stored with the panel's reminder
		/// kind. An invalid time is either reverted or makes the call return false. Outside
		/// reminder mode there is nothing to commit, so the result is true.
		/// </summary>
		bool CommitOrRevertReminderEdits(bool revertOnFailure)
		{
			if (_editMode == EditMode.LineReminder && _selectedLine != null) {
				var clock = _clocks[_selectedLine.Index];
				if (clock.State == ClockState.Blank) {
					_selectedLine.ClearReminder();
				}
				else if (clock.ValidateTime()) {
					_selectedLine.SetReminder(_site.ReminderPanel.ReminderKind, clock.Time);
				}
				else if (revertOnFailure) {
					SetClockFromReminderLine(clock, _selectedLine);
				}
				else {
					return false;
				}
			}
			
			return true;
		}
		
		void _modelEvents_ReminderLineChanged(ReminderLine line)
		{
			if (!_isReady)
				return;
			
			// Changes to lines of other tiles are ignored.
			if (!ReferenceEquals(line.Tile, Tile)) {
				return;
			}

			UpdateUiFromModel(line);
		}
		
		void _modelEvents_PaintChanged(int paintIndex)
		{
			if (!_isReady)
				return;
			
			// Repaints every line of the current tile that uses the changed paint.
			foreach (var line in _tile.Lines) {
				if (line.PaintIndex == paintIndex)
					UpdateUiFromModel(line);
			}
		}

		void _modelEvents_TimeFormatChanged()
		{
			// Not gated by _isReady, so the constructor can call it to set the initial format.
			foreach (var clock in _clocks)
				clock.TimeFormat = Model.Current.TimeFormat;
		}

		void UpdateUiForTwoLines(ReminderLine line1, ReminderLine line2)
		{
			if (line1 != null)
				UpdateUiFromModel(line1);

			// When both arguments are the same line, it is repainted only once.
			if (!ReferenceEquals(line1, line2) && line2 != null)
				UpdateUiFromModel(line2);
		}

		void UpdateUiFromModel(ReminderLine line)
		{
			// Derives every colour from the line colour: the foreground is black or white by
			// NeedWhiteForeground. The selection colours invert the line, with the foreground as
			// background and the line colour as selection text.
			var selected = ReferenceEquals(line, _selectedLine);
			var grid = _lineGrids[line.Index];
			var textBox = _textBoxes[line.Index];
			var clockBorder = _clockBorders[line.Index];
			var clock = _clocks[line.Index];
			var bell = _bells[line.Index];
			var whiteForeground = Util.NeedWhiteForeground(line.Color);
			
			textBox.Foreground = textBox.SelectionBackground = (whiteForeground ? Util.WhiteBrush : Util.BlackBrush);
			textBox.CaretBrush = new SolidColorBrush(whiteForeground ? Colors.White : Colors.Black);
			textBox.Background = new SolidColorBrush(Colors.Transparent);
			grid.Background = textBox.SelectionForeground = new SolidColorBrush(line.Color);
			textBox.Text = line.Text;
			
			// While its reminder is edited, the clock stays visible even with no reminder, so a
			// time can be typed. It is drawn inverted, in the line colour on a foreground-coloured
			// background.
			if (selected && _editMode == EditMode.LineReminder) {
				clockBorder.Visibility = Visibility.Visible;
				clock.Brush = textBox.SelectionForeground;
				clockBorder.Background = textBox.SelectionBackground;
			}
			else {
				// Otherwise the clock shows only when the line has a reminder, in the foreground
				// colour with no fill.
				clockBorder.SetVisible(line.HasReminder);
				clock.Brush = textBox.Foreground;
				clockBorder.Background = null;
			}
			clockBorder.BorderBrush = grid.Background;
			SetClockFromReminderLine(clock, line);
			
			// The bell is hidden for a missing or disabled reminder; Bell_Tap tests exactly this
			// opacity of 1.0.
			bell.Opacity = (line.HasReminder && line.ReminderKind != ReminderKind.Disabled) ? 1.0 : 0.0;
			bell.IsRinging = line.IsReminderRinging;
		}
		
		void SetClockFromReminderLine(Clock clock, ReminderLine line)
		{
			// Without a reminder the clock is set to Blank, which CommitOrRevertReminderEdits
			// reads as clearing the reminder.
			if (line.HasReminder) {
				clock.Time = line.ReminderTime;
			}
			else {
				clock.State = ClockState.Blank;
			}
		}

		ReminderLine GetLine(FrameworkElement element)
		{
			return _tile.GetLine(int.Parse(element.Tag.ToString(), CultureInfo.InvariantCulture));
		}

		void ColorChooserPanel_ClosePanel(object sender, System.EventArgs e)
		{
			if (_editMode == EditMode.TileColor) {
				// Closing from the panel always forces the change, so it cannot be refused by a
				// reminder commit.
				SetEditMode(EditMode.None, null, force: true);
			}
			else if (_editMode == EditMode.LineColor) {
				SetEditMode(EditMode.LineSelected, _selectedLine, force: true);
			}
		}

		void ReminderPanel_ClockKeyPress(object sender, ClockKeyPressEventArgs e)
		{
			// Keys typed on the reminder panel's keypad go to the selected line's clock.
			if (_selectedLine != null)
				_clocks[_selectedLine.Index].EnterKey(e.Key);
		}
		
		void ReminderPanel_OkButton_Click(object sender, RoutedEventArgs e)
		{
			if (_editMode == EditMode.LineReminder && _selectedLine != null) {
				// OK commits by leaving reminder mode for LineSelected on the same line.
				SetEditMode(EditMode.LineSelected, _selectedLine, force: IsValidationError);
			}
		}
		
		void LineSelector_Tap(object sender, GestureEventArgs e)
		{
			var lineSelector = (LineSelector)sender;
			var line = GetLine(lineSelector);
			// None becomes LineSelected and TileColor becomes LineColor. Any other mode is kept
			// and moves to the tapped line; in LineReminder that commits the current time first.
			var editMode = (_editMode == EditMode.None) ? EditMode.LineSelected :
				(_editMode == EditMode.TileColor) ? EditMode.LineColor : _editMode;
			SetEditMode(editMode, line, force: IsValidationError);
		}
		
		void LineSelector_DoubleTap(object sender, GestureEventArgs e)
		{
			// Double tapping selects the line and switches to editing the line color right away.
			var lineSelector = (LineSelector)sender;
			var line = GetLine(lineSelector);
			SetEditMode(EditMode.LineColor, line, force: IsValidationError);
		}
		
		void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			var line = GetLine(textBox);
			// Enters LineText for this line without refocusing. If that switch was refused, focus
			// is pulled back to the hidden box.
			SetEditMode(EditMode.LineText, line, force: IsValidationError, noFocus: true);
			if (_editMode != EditMode.LineText || !ReferenceEquals(_selectedLine, line))
				LoseFocus();
			UpdateUiFromModel(line);
		}
		
		void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			// Clears the selection so a later Back key test sees a collapsed caret.
			textBox.SelectionStart = textBox.SelectionLength = 0;
		}
		
		void LoseFocus()
		{
			// Moves focus to the hidden box only if some element currently has focus.
			var focusedElement = FocusManager.GetFocusedElement();
			if (focusedElement != null)
				HiddenTextBox.Focus();
		}

		void HiddenTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// WORKAROUND: Losing focus when an edit box has focus is tricky.
			// This trick was suggested by http://developer.nokia.com/Community/Wiki/UI_flickering_on_hiding_the_software_keyboard
			HiddenTextBox.Visibility = Visibility.Collapsed;
			HiddenTextBox.Visibility = Visibility.Visible;
		}
		
		void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			var textBox = (TextBox)sender;
			var line = GetLine(textBox);
			// Each edit is written to the model immediately.
			line.Text = textBox.Text;
		}
		
		void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Back at the very start of a line merges it into the previous line, and Enter splits
			// a line at the caret.
			switch (e.Key) {
			case Key.Back:
				{
					var textBox = (TextBox)sender;
					var line = GetLine(textBox);
					// Acts only when the caret is at position 0 with no selection; otherwise Back
					// edits normally.
					if (textBox.SelectionStart != 0 || textBox.SelectionLength != 0)
						return;
					var otherLine = line.PreviousLine;
					if (otherLine == null)
						return;
					// When the previous line has a reminder, the user confirms first; any answer
					// but the first button cancels.
					if (otherLine.HasReminder) {
						var result = Util.ShowCustomMessageBox("删除时间?", string.Format("退格键将删除时间, \"{0}\".  继续吗?", Clock.FormatTime(otherLine.ReminderTime, Model.Current.TimeFormat)), new [] { "确认", "取消" });
						if (result != 0)
							return;
					}
					// DeleteSelectedLine removes this line, which is the selected one because its
					// focus put it in LineText. For example, "Buy " plus "milk" gives "Buy milk"
					// with the caret at 4.
					e.Handled = true;
					line.MoveReminder(otherLine);
					var otherLength = otherLine.Text.Length;
					otherLine.Text += line.Text;
					DeleteSelectedLine();
					// Forced, so the merge always ends in text mode on the previous line.
					SetEditMode(EditMode.LineText, otherLine, force: true);
					var otherTextBox = _textBoxes[otherLine.Index];
					otherTextBox.Select(otherLength, 0);
					otherTextBox.Focus();
				}
				break;
			case Key.Enter:
				{
					// Handled in every case, so Enter never inserts a newline into the box.
					e.Handled = true;
					var textBox = (TextBox)sender;
					var line = GetLine(textBox);
					var lastLine = line.Tile.LastLine;
					if (ReferenceEquals(line, lastLine))
						return; // nothing to do
					// find last blank line
					var tempLine = line.NextLine;
					ReminderLine blankLine = null;
					while (true) {
						if (tempLine.IsBlank)
							blankLine = tempLine;
						if (ReferenceEquals(tempLine, lastLine))
							break;
						tempLine = tempLine.NextLine;
					}
					// With no blank line below, Enter is swallowed and nothing changes.
					if (blankLine == null)
						return; // there aren't any more lines
					// shift everything down by one
					var shiftingLine = blankLine.PreviousLine;
					var cleanupLine = blankLine;
					while (!ReferenceEquals(shiftingLine, line)) {
						shiftingLine.SwapWith(cleanupLine);
						shiftingLine = shiftingLine.PreviousLine;
						cleanupLine = cleanupLine.PreviousLine;
					}
					var text = line.Text;
					var head = text.Substring(0, textBox.SelectionStart);
					// Any selected text is dropped; the head stays and the tail moves to the next
					// line.
					var tail = text.Substring(textBox.SelectionStart + textBox.SelectionLength);
					line.Text = head;
					line.NextLine.Text = tail;
					var nextTextBox = _textBoxes[line.NextLine.Index];
					nextTextBox.Select(0, 0);
					nextTextBox.Focus();
				}
				break;
			}
		}
		
		void Clock_Tap(object sender, GestureEventArgs e)
		{
			var clock = (Clock)sender;
			var line = GetLine(clock);
			SetEditMode(EditMode.LineReminder, line, force: IsValidationError);
		}

		void Clock_ShouldShowInvalidTimeIndicatorChanged(object sender, EventArgs e)
		{
			var clock = (Clock)sender;
			// The panel's invalid-time flag mirrors whichever clock raised the change.
			_site.ReminderPanel.IsInvalidTime = clock.ShouldShowInvalidTimeIndicator;
		}

		void Bell_Tap(object sender, GestureEventArgs e)
		{
			var bell = (Bell)sender;
			var line = GetLine(bell);
			
			// A visible bell dismisses a ringing reminder or else opens reminder editing; tapping
			// a hidden bell ends all editing.
			if (bell.Opacity == 1.0) {
				if (line.IsReminderRinging) {
					line.DismissReminder();
				}
				else {
					SetEditMode(EditMode.LineReminder, line, force: IsValidationError);
				}
			}
			else {
				StopEditing(force: IsValidationError);
			}
		}
		
		void Bell_DoubleTap(object sender, GestureEventArgs e)
		{
			var bell = (Bell)sender;
			var line = GetLine(bell);
			
			// A double tap always opens reminder editing for the line.
			SetEditMode(EditMode.LineReminder, line, force: IsValidationError);
		}
		
		void SetReminderPanelFromReminderLine(ReminderLine line)
		{
			if (!line.HasReminder) {
				// A new reminder starts as Once unless the model setting turns new reminders off
				// by default.
				_site.ReminderPanel.ReminderKind = Model.Current.DisableNewRemindersByDefault ? ReminderKind.Disabled : ReminderKind.Once;
			}
			else {
				_site.ReminderPanel.ReminderKind = line.ReminderKind;
			}
			// Any invalid-time indicator left from the previous line is cleared.
			_site.ReminderPanel.IsInvalidTime = false;
		}

		/// <summary>
		/// Loads the markup once, guarded by _contentLoaded, and looks up each named element into
		/// the fields below.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			global::System.Windows.Application.LoadComponent(this, new global::System.Uri("/ReminderTiles;component/TileEditor.xaml", global::System.UriKind.Relative));
			this.LayoutRoot = ((global::System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
			this.HiddenTextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("HiddenTextBox")));
			this.Line0Selector = ((ReminderTiles.LineSelector)(this.FindName("Line0Selector")));
			this.Line0Grid = ((global::System.Windows.Controls.Grid)(this.FindName("Line0Grid")));
			this.Line0TextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("Line0TextBox")));
			this.Line0ClockBorder = ((global::System.Windows.Controls.Border)(this.FindName("Line0ClockBorder")));
			this.Line0Clock = ((ReminderTiles.Clock)(this.FindName("Line0Clock")));
			this.Line0Bell = ((ReminderTiles.Bell)(this.FindName("Line0Bell")));
			this.Line1Selector = ((ReminderTiles.LineSelector)(this.FindName("Line1Selector")));
			this.Line1Grid = ((global::System.Windows.Controls.Grid)(this.FindName("Line1Grid")));
			this.Line1TextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("Line1TextBox")));
			this.Line1ClockBorder = ((global::System.Windows.Controls.Border)(this.FindName("Line1ClockBorder")));
			this.Line1Clock = ((ReminderTiles.Clock)(this.FindName("Line1Clock")));
			this.Line1Bell = ((ReminderTiles.Bell)(this.FindName("Line1Bell")));
			this.Line2Selector = ((ReminderTiles.LineSelector)(this.FindName("Line2Selector")));
			this.Line2Grid = ((global::System.Windows.Controls.Grid)(this.FindName("Line2Grid")));
			this.Line2TextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("Line2TextBox")));
			this.Line2ClockBorder = ((global::System.Windows.Controls.Border)(this.FindName("Line2ClockBorder")));
			this.Line2Clock = ((ReminderTiles.Clock)(this.FindName("Line2Clock")));
			this.Line2Bell = ((ReminderTiles.Bell)(this.FindName("Line2Bell")));
			this.Line3Selector = ((ReminderTiles.LineSelector)(this.FindName("Line3Selector")));
			this.Line3Grid = ((global::System.Windows.Controls.Grid)(this.FindName("Line3Grid")));
			this.Line3TextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("Line3TextBox")));
			this.Line3ClockBorder = ((global::System.Windows.Controls.Border)(this.FindName("Line3ClockBorder")));
			this.Line3Clock = ((ReminderTiles.Clock)(this.FindName("Line3Clock")));
			this.Line3Bell = ((ReminderTiles.Bell)(this.FindName("Line3Bell")));
			this.Line4Selector = ((ReminderTiles.LineSelector)(this.FindName("Line4Selector")));
			this.Line4Grid = ((global::System.Windows.Controls.Grid)(this.FindName("Line4Grid")));
			this.Line4TextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("Line4TextBox")));
			this.Line4ClockBorder = ((global::System.Windows.Controls.Border)(this.FindName("Line4ClockBorder")));
			this.Line4Clock = ((ReminderTiles.Clock)(this.FindName("Line4Clock")));
			this.Line4Bell = ((ReminderTiles.Bell)(this.FindName("Line4Bell")));
			this.Line5Selector = ((ReminderTiles.LineSelector)(this.FindName("Line5Selector")));
			this.Line5Grid = ((global::System.Windows.Controls.Grid)(this.FindName("Line5Grid")));
			this.Line5TextBox = ((global::System.Windows.Controls.TextBox)(this.FindName("Line5TextBox")));
			this.Line5ClockBorder = ((global::System.Windows.Controls.Border)(this.FindName("Line5ClockBorder")));
			this.Line5Clock = ((ReminderTiles.Clock)(this.FindName("Line5Clock")));
			this.Line5Bell = ((ReminderTiles.Bell)(this.FindName("Line5Bell")));
		}
		internal global::System.Windows.Controls.Grid LayoutRoot;
		internal global::System.Windows.Controls.TextBox HiddenTextBox;
		/// <summary>
		/// Line fields for indexes 0 to 5 are grouped by the constructor into the per-line arrays.
		/// </summary>
		internal ReminderTiles.LineSelector Line0Selector;
		internal global::System.Windows.Controls.Grid Line0Grid;
		internal global::System.Windows.Controls.TextBox Line0TextBox;
		internal global::System.Windows.Controls.Border Line0ClockBorder;
		internal ReminderTiles.Clock Line0Clock;
		internal ReminderTiles.Bell Line0Bell;
		internal ReminderTiles.LineSelector Line1Selector;
		internal global::System.Windows.Controls.Grid Line1Grid;
		internal global::System.Windows.Controls.TextBox Line1TextBox;
		internal global::System.Windows.Controls.Border Line1ClockBorder;
		internal ReminderTiles.Clock Line1Clock;
		internal ReminderTiles.Bell Line1Bell;
		internal ReminderTiles.LineSelector Line2Selector;
		internal global::System.Windows.Controls.Grid Line2Grid;
		internal global::System.Windows.Controls.TextBox Line2TextBox;
		internal global::System.Windows.Controls.Border Line2ClockBorder;
		internal ReminderTiles.Clock Line2Clock;
		internal ReminderTiles.Bell Line2Bell;
		internal ReminderTiles.LineSelector Line3Selector;
		internal global::System.Windows.Controls.Grid Line3Grid;
		internal global::System.Windows.Controls.TextBox Line3TextBox;
		internal global::System.Windows.Controls.Border Line3ClockBorder;
		internal ReminderTiles.Clock Line3Clock;
		internal ReminderTiles.Bell Line3Bell;
		internal ReminderTiles.LineSelector Line4Selector;
		internal global::System.Windows.Controls.Grid Line4Grid;
		internal global::System.Windows.Controls.TextBox Line4TextBox;
		internal global::System.Windows.Controls.Border Line4ClockBorder;
		internal ReminderTiles.Clock Line4Clock;
		internal ReminderTiles.Bell Line4Bell;
		internal ReminderTiles.LineSelector Line5Selector;
		internal global::System.Windows.Controls.Grid Line5Grid;
		internal global::System.Windows.Controls.TextBox Line5TextBox;
		internal global::System.Windows.Controls.Border Line5ClockBorder;
		internal ReminderTiles.Clock Line5Clock;
		internal ReminderTiles.Bell Line5Bell;
		/// <summary>
		/// Set on the first InitializeComponent call so that later calls return at once.
		/// </summary>
		private bool _contentLoaded;
	}
}
