using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalraNo.Utils
{
    /// <summary>
    /// A class that makes accessing and updating Windows Forms controls easier in
    /// multithreaded applications.  The DLL import functions use the pinvoke window
    /// messages because standard scrollbar functions aren't thread-safe.
    /// </summary>
    public static class InvokeHelper
    {
        #region ----- Delegates used with BeginInvoke -----

        /// <summary>
        /// Delegate for the AddItem function
        /// </summary>
        private delegate void AddItemDelegate(ComboBox cb, object item);

        /// <summary>
        /// Delegate for the SetItem function
        /// </summary>
        private delegate bool SetItemDelegate(ComboBox cb, object item, int index);

        /// <summary>
        /// Delegate for the GetSelectedItem function
        /// </summary>
        private delegate object GetSelectedItemDelegate(ComboBox cb);

        /// <summary>
        /// Delegate for the Show function
        /// </summary>
        private delegate void ShowDelegate(Control c);

        /// <summary>
        /// Delegate for the Focus function
        /// </summary>
        private delegate void FocusDelegate(Control c);

        /// <summary>
        /// Delegate for the Select function
        /// </summary>
        private delegate void SelectDelegate(Control c);

        /// <summary>
        /// Delegate for the SetSelectedItem function
        /// </summary>
        private delegate void SetSelectedItemDelegate(ComboBox cb, object newSelectedItem);

        /// <summary>
        /// Delegate for the SetSelectedIndex function
        /// </summary>
        private delegate void SetSelectedIndexDelegate(ComboBox c, int newIndex);

        /// <summary>
        /// Delegate for the SetText function
        /// </summary>
        private delegate void SetTextDelegate(Control c, string newText);

        /// <summary>
        /// Delegate for the SetChecked function
        /// </summary>
        private delegate void SetCheckedValueDelegate(CheckBox c, bool value);

        /// <summary>
        /// Delegate for the SetChecked function
        /// </summary>
        private delegate void SetRadioCheckedValueDelegate(RadioButton c, bool value);

        /// <summary>
        /// Delegate for the SetEnabled function
        /// </summary>
        private delegate void SetEnabledValueDelegate(Control c, bool value);

        /// <summary>
        /// Delegate for the SetVisible function
        /// </summary>
        private delegate void SetVisibleValueDelegate(Control c, bool value);

        /// <summary>
        /// Delegate for the Update function
        /// </summary>
        private delegate void UpdateDelegate(Control c);

        /// <summary>
        /// Delegate for the Refresh function
        /// </summary>
        private delegate void RefreshDelegate(Control c);

        /// <summary>
        /// Delegate for the SetValue function
        /// </summary>
        private delegate void ProgressbarValueDelegate(ProgressBar pb, int i);

        /// <summary>
        /// Delegate for the Tab Page functions
        /// </summary>
        private delegate void TabPageDelegate(TabControl tc, TabPage p);

        /// <summary>
        /// Delegate for the ForeColor function
        /// </summary>
        private delegate void SetForeColorDelegate(Control c, Color color);

        /// <summary>
        /// Delegate for the BackColor function
        /// </summary>
        private delegate void SetBackColorDelegate(Control c, Color color);

        /// <summary>
        /// Delegate for the AppendText function
        /// </summary>
        private delegate void AppendTextRichTextBoxDelegate(RichTextBox rtb, string s);

        /// <summary>
        /// Delegate for the SetSelectionColor function
        /// </summary>
        private delegate void SetSelectionColorRichTextBoxDelegate(RichTextBox c, Color color);

        /// <summary>
        /// Delegate for the SetValue function
        /// </summary>
        private delegate void SetNumericUpDownValueDelegate(NumericUpDown c, decimal d);

        /// <summary>
        /// Delegate for the SetHeight function
        /// </summary>
        private delegate void SetHeightDelegate(Control c, int i);

        /// <summary>
        /// Delegate for the SetBorderColor function
        /// </summary>
        private delegate void SetBorderColorTextBoxDelegate(BorderSettableTextBox t, Color c);

        /// <summary>
        /// Delegate for the SetImage function
        /// </summary>
        private delegate void SetPictureBoxImageDelegate(PictureBox pb, Image i);

        /// <summary>
        /// Delegate for the GetScrollPos fucntion
        /// </summary>
        private delegate int GetScrollPosDelegate(TextBox textBox, int nBar);

        /// <summary>
        /// Delegate for the GetScrollSize function
        /// </summary>
        private delegate int GetScrollSizeDelegate(TextBox textBox, int nBar);

        /// <summary>
        /// Delegate for the CreateGraphics function
        /// </summary>
        private delegate Graphics GetGraphicsDelegate(Control c);

        /// <summary>
        /// Delegate for the ScrollToCaret function
        /// </summary>
        private delegate void ScrollToCaretDelegate(RichTextBox c);

        #endregion

        #region ----- Externs -----

        /// <summary>
        /// Gets the scroll position for the textBox control.
        /// </summary>
        /// <param name="hWnd">Control handle.</param>
        /// <param name="nBar">'0' for horizontal scroll, '1' for vertical bar.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern int GetScrollPos(System.IntPtr hWnd, int nBar);

        /// <summary>
        /// Gets the scroll range for the textBox control.
        /// </summary>
        /// <param name="hWnd">Control handle.</param>
        /// <param name="nBar">'0' for horizontal scroll, '1' for vertical bar.</param>
        /// <param name="lpMinPos">Minimum scroll position.</param>
        /// <param name="lpMaxPos">Maximum scroll position.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool GetScrollRange(System.IntPtr hWnd, int nBar, out int lpMinPos, out int lpMaxPos);

        /// <summary>
        /// Gets the scroll size for the textBox control: the width of its scroll range. user32
        /// exports no GetScrollSize.
        /// </summary>
        /// <param name="hWnd">Control handle.</param>
        /// <param name="nBar">'0' for horizontal scroll, '1' for vertical bar.</param>
        /// <returns></returns>
        public static int GetScrollSize(System.IntPtr hWnd, int nBar)
        {
            int min, max;
            GetScrollRange(hWnd, nBar, out min, out max);
            return max - min;
        }
        #endregion

        #region ----- ComboBox -----

        /// <summary>
        /// Adds an item to the combobox in a thread-safe manner
        /// </summary>
        /// <param name="cb">The combobox control to affect</param>
        /// <param name="item">The item to add</param>
        public static void AddItem(ComboBox cb, object item)
        {
            // BeginInvoke followed at once by EndInvoke blocks the calling thread until the UI
            // thread has run the delegate, so the item is in the list when this returns. If the UI
            // thread is itself waiting on this caller, the call deadlocks.
            if (cb.InvokeRequired)
            {
                // The delegate points back at this method, so on the UI thread InvokeRequired is
                // false and the else branch does the work. Exceptions thrown there are rethrown
                // here by EndInvoke.
                cb.EndInvoke(cb.BeginInvoke(new AddItemDelegate(AddItem), cb, item));
            }
            else
            {
                cb.Items.Add(item);
            }

        }

        /// <summary>
        /// Sets an item within the combobox in a thread-safe manner.
        /// Returns true if the item was set, otherwise returns false.
        /// </summary>
        /// <param name="cb">The combobox control to affect</param>
        /// <param name="item">The item to add</param>
        /// <param name="index">The index of the item to set</param>
        public static bool SetItem(ComboBox cb, object item, int index)
        {
            // The bool result comes back through EndInvoke as an object and has to be unboxed.
            if (cb.InvokeRequired)
            {
                return (bool)cb.EndInvoke(cb.BeginInvoke(new SetItemDelegate(SetItem), cb, item, index));
            }
            else
            {
                if (index >= 0 && cb.Items.Count > index)
                {
                    // This replaces an existing slot and never grows the list, so an index equal
                    // to Count returns false.
                    cb.Items[index] = item;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the combobox's selected item in a thread-safe manner
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>        
        public static object GetSelectedItem(ComboBox cb)
        {
            if (cb.InvokeRequired)
            {
                // SelectedItem is read on the UI thread so the value matches the control's state
                // at that moment. It is null when nothing is selected.
                return cb.EndInvoke(cb.BeginInvoke(new GetSelectedItemDelegate(GetSelectedItem), cb));
            }
            else
            {
                return cb.SelectedItem;
            }
        }

        /// <summary>
        /// Sets the combobox's selected item in a thread-safe manner
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="newSelectedItem"></param>
        public static void SetSelectedItem(ComboBox cb, object newSelectedItem)
        {
            if (cb.InvokeRequired)
            {
                cb.EndInvoke(cb.BeginInvoke(new SetSelectedItemDelegate(SetSelectedItem), cb, newSelectedItem));
            }
            else
            {
                // An item not present in Items does not become the selection.
                cb.SelectedItem = newSelectedItem;
            }
        }

        #endregion

        #region ----- Control -----

        /// <summary>
        /// Gets a graphics instance for the control in a thread-safe manner. Use with care.
        /// </summary>
        /// <param name="c"></param>
        public static Graphics GetGraphics(Control c)
        {
            // The Graphics is created on the UI thread but returned to the caller, who owns it and
            // must dispose it. Drawing with it from another thread is not marshalled.
            if (c.InvokeRequired)
            {
                return (Graphics)c.EndInvoke(c.BeginInvoke(new GetGraphicsDelegate(GetGraphics), c));
            }
            else
            {
                // This Graphics is not kept by the control. Anything drawn with it is lost on the
                // next repaint.
                return c.CreateGraphics();
            }
        }

        /// <summary>
        /// Shows the specified control in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        public static void Show(Control c)
        {
            // Control.Invoke blocks until the UI thread finishes, the same as the
            // BeginInvoke/EndInvoke pair used elsewhere. The two forms are interchangeable here.
            if (c.InvokeRequired)
            {
                c.Invoke(new ShowDelegate(Show), c);
            }
            else
            {
                c.Show();
            }
        }

        /// <summary>
        /// Calls the focus function on the specified control in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        public static void Focus(Control c)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(new FocusDelegate(Focus), c);
            }
            else
            {
                c.Focus();
            }
        }

        /// <summary>
        /// Calls the select function on the specified control in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        public static void Select(Control c)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(new SelectDelegate(Select), c);
            }
            else
            {
                c.Select();
            }
        }

        /// <summary>
        /// Updates the specified control in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        public static void Update(Control c)
        {
            // Update repaints only regions that are already invalid, whereas Refresh below
            // invalidates the whole control first.
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new UpdateDelegate(Update), c));
            }
            else
            {
                c.Update();
            }
        }

        /// <summary>
        /// Refreshes the specified control in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        public static void Refresh(Control c)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new RefreshDelegate(Refresh), c));
            }
            else
            {
                c.Refresh();
            }
        }

        /// <summary>
        /// Sets the control's text in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="newText"></param>
        public static void SetText(Control c, string newText)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetTextDelegate(SetText), c, newText));
            }
            else
            {
                c.Text = newText;
            }
        }

        /// <summary>
        /// Sets the control's selected index in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="newIndex"></param>
        public static void SetSelectedIndex(ComboBox c, int newIndex)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetSelectedIndexDelegate(SetSelectedIndex), c, newIndex));
            }
            else
            {
                // The value must be -1 or a valid index, otherwise the setter throws on the UI
                // thread and EndInvoke rethrows it here.
                c.SelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// Sets the control's checked value in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="value"></param>
        public static void SetCheckedValue(CheckBox c, bool value)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetCheckedValueDelegate(SetCheckedValue), c, value));
            }
            else
            {
                c.Checked = value;
            }
        }

        /// <summary>
        /// Sets the control's checked value in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="value"></param>
        public static void SetCheckedValue(RadioButton c, bool value)
        {
            // This overload has its own delegate type because the parameter is a RadioButton. A
            // checked radio button clears its siblings in the same container.
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetRadioCheckedValueDelegate(SetCheckedValue), c, value));
            }
            else
            {
                c.Checked = value;
            }
        }

        /// <summary>
        /// Sets the control's enabled value in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="value"></param>
        public static void SetEnabledValue(Control c, bool value)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetEnabledValueDelegate(SetEnabledValue), c, value));
            }
            else
            {
                c.Enabled = value;
            }
        }

        /// <summary>
        /// Sets the control's visible value in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="value"></param>
        public static void SetVisibleValue(Control c, bool value)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetVisibleValueDelegate(SetVisibleValue), c, value));
            }
            else
            {
                c.Visible = value;
            }
        }

        /// <summary>
        /// Sets the control's foreground color in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="color"></param>
        public static void SetForeColor(Control c, Color color)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetForeColorDelegate(SetForeColor), c, color));
            }
            else
            {
                c.ForeColor = color;
            }
        }

        /// <summary>
        /// Sets the control's background color in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="color"></param>
        public static void SetBackColor(Control c, Color color)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetBackColorDelegate(SetBackColor), c, color));
            }
            else
            {
                c.BackColor = color;
            }
        }

        /// <summary>
        /// Sets the control's height in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="i"></param>
        public static void SetHeight(Control c, int i)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetHeightDelegate(SetHeight), c, i));
            }
            else
            {
                c.Height = i;
            }
        }
        #endregion

        #region ----- ProgressBar -----

        /// <summary>
        /// Sets the progressbar value in a thread-safe manner
        /// </summary>
        /// <param name="pb"></param>
        /// <param name="i"></param>
        public static void SetProgressBarValue(ProgressBar pb, int i)
        {
            if (pb.InvokeRequired)
            {
                pb.EndInvoke(pb.BeginInvoke(new ProgressbarValueDelegate(SetProgressBarValue), pb, i));
            }
            else
            {
                // The value must lie between Minimum and Maximum, otherwise the setter throws and
                // EndInvoke rethrows it here.
                pb.Value = i;
            }
        }

        #endregion

        #region ----- TabControl -----

        /// <summary>
        /// Adds a tab page to the tab control in a thread-safe manner
        /// </summary>
        /// <param name="tc"></param>
        /// <param name="p"></param>
        public static void AddTabPage(TabControl tc, TabPage p)
        {
            if (tc.InvokeRequired)
            {
                tc.EndInvoke(tc.BeginInvoke(new TabPageDelegate(AddTabPage), tc, p));
            }
            else
            {
                tc.TabPages.Add(p);
            }
        }

        /// <summary>
        /// Removes a tab page from a tab control in a thread-safe manner
        /// </summary>
        /// <param name="tc"></param>
        /// <param name="p"></param>
        public static void RemoveTabPage(TabControl tc, TabPage p)
        {
            if (tc.InvokeRequired)
            {
                tc.EndInvoke(tc.BeginInvoke(new TabPageDelegate(RemoveTabPage), tc, p));
            }
            else
            {
                // Removing a page that is not in the control has no effect, and the page is not
                // disposed.
                tc.TabPages.Remove(p);
            }
        }
        #endregion

        #region ----- RichTextBox -----

        /// <summary>
        /// Appends text to a RichTextBox control in a thread-safe manner
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="s"></param>
        public static void AppendTextRichTextBox(RichTextBox rtb, string s)
        {
            if (rtb.InvokeRequired)
            {
                // Call SetSelectionColorRichTextBox before this so the appended text takes the
                // colour, because AppendText inserts at the end using the current selection
                // formatting.
                rtb.EndInvoke(rtb.BeginInvoke(new AppendTextRichTextBoxDelegate(AppendTextRichTextBox), rtb, s));
            }
            else
            {
                rtb.AppendText(s);
            }
        }

        /// <summary>
        /// Sets the RichTextBox control's selection color in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="color"></param>
        public static void SetSelectionColorRichTextBox(RichTextBox c, Color color)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetSelectionColorRichTextBoxDelegate(SetSelectionColorRichTextBox), c, color));
            }
            else
            {
                // This changes only the current selection or the insertion point, not existing
                // text outside it.
                c.SelectionColor = color;
            }
        }

        /// <summary>
        /// Scrolls to the caret's position in the RichTextBox control in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>        
        public static void ScrollToCaret(RichTextBox c)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new ScrollToCaretDelegate(ScrollToCaret), c));
            }
            else
            {
                c.ScrollToCaret();
            }
        }
        #endregion

        #region ----- NumericUpDownControl -----

        /// <summary>
        /// Sets the NumericUpDown control's value in a thread-safe manner
        /// </summary>
        /// <param name="c"></param>
        /// <param name="d"></param>
        public static void SetNumericUpDownValue(NumericUpDown c, decimal d)
        {
            if (c.InvokeRequired)
            {
                c.EndInvoke(c.BeginInvoke(new SetNumericUpDownValueDelegate(SetNumericUpDownValue), c, d));
            }
            else
            {
                // The value must lie between Minimum and Maximum, otherwise the setter throws.
                c.Value = d;
            }
        }
        #endregion

        #region ----- Misc -----

        /// <summary>
        /// Sets the specified textbox's border color in a thread-safe manner
        /// </summary>
        /// <param name="t"></param>
        /// <param name="c"></param>
        public static void SetBorderColorTextBox(BorderSettableTextBox t, Color c)
        {
            // BorderSettableTextBox is the application's own control, so only its BorderColor
            // property is set here.
            if (t.InvokeRequired)
            {
                t.EndInvoke(t.BeginInvoke(new SetBorderColorTextBoxDelegate(SetBorderColorTextBox), t, c));
            }
            else
            {
                t.BorderColor = c;
            }
        }

        /// <summary>
        /// Sets the specified pictureBox's image in a thread-safe manner
        /// </summary>
        /// <param name="pb"></param>
        /// <param name="i"></param>
        public static void SetPictureBoxImage(PictureBox pb, Image i)
        {
            if (pb.InvokeRequired)
            {
                pb.EndInvoke(pb.BeginInvoke(new SetPictureBoxImageDelegate(SetPictureBoxImage), pb, i));
            }
            else
            {
                pb.Image = i;
            }
        }

        /// <summary>
        /// Gets the scroll position of the TextBox control in a thread-safe manner
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="nBar"></param>
        /// <returns></returns>
        public static int GetScrollPosition(TextBox textBox, int nBar)
        {
            // Reading Handle from a non-UI thread could create the window handle on the wrong
            // thread. Marshalling first keeps the handle access on the UI thread.
            if (textBox.InvokeRequired)
            {
                return (int)textBox.EndInvoke(textBox.BeginInvoke(new GetScrollPosDelegate(GetScrollPosition), textBox, nBar));
            }
            else
            {
                // GetScrollPos comes from user32 and takes a bar code. The existing docs give 1 as
                // the vertical bar.
                return GetScrollPos(textBox.Handle, nBar);
            }
        }

        /// <summary>
        /// Gets the scroll size of the TextBox control in a thread-safe manner
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="nBar"></param>
        /// <returns></returns>
        public static int GetScrollSize(TextBox textBox, int nBar)
        {
            if (textBox.InvokeRequired)
            {
                return (int)textBox.EndInvoke(textBox.BeginInvoke(new GetScrollSizeDelegate(GetScrollSize), textBox, nBar));
            }
            else
            {
                // This call matches the IntPtr overload, not this method, because the first
                // argument is an IntPtr.
                return GetScrollSize(textBox.Handle, nBar);
            }
        }

        #endregion
    }
}
