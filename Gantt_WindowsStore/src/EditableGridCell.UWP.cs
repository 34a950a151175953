/*
 * Shows a text value as a TextBlock that switches to a TextBox for in-place editing, while the
 * Text dependency property holds the committed value. Double-tap, F2, or a letter or digit key on
 * the TextBlock enters edit mode. In the editor, Enter or F2 commits, Escape cancels and losing
 * focus commits. Edit mode has no flag of its own; it is read from the TextBox visibility, so the
 * order of text copies and visibility changes decides which path runs.
 */
using Windows.UI.StartScreen;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Text;

using Platform = Windows;
using Windows.System;    // for virtual key
using Windows.UI.Xaml.Markup;    // for XAML connection

// 🚀 Text editing for Windows Store app

namespace MelriLia.GTP {
    public sealed partial class EditableGridCellWindowsStore : UserControl
    {
        public static readonly DependencyProperty
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableGridCellWindowsStore), new PropertyMetadata("", OnTextChanged));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Copies a new Text into both inner controls, but only outside edit mode, so a change that
        /// arrives while the user is typing does not overwrite the TextBox.
        /// </summary>
        internal static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableGridCellWindowsStore egc = d as EditableGridCellWindowsStore;
            if (egc.InEditMode==false)
            {
                egc.ControlNonEdit.Text = (string)e.NewValue;
                egc.ControlEdit.Text = (string)e.NewValue;
            }
        }

        public static readonly DependencyProperty
            StyleEditProperty = DependencyProperty.Register("StyleEdit", typeof(Style), typeof(EditableGridCellWindowsStore), null);

        public Style StyleEdit {
            get { return (Style)GetValue(StyleEditProperty); }
            set{ SetValue(StyleEditProperty, value); }
        }

        public static readonly DependencyProperty
            StyleNonEditProperty = DependencyProperty.Register("StyleNonEdit", typeof(Style), typeof(EditableGridCellWindowsStore), null);

        public Style StyleNonEdit
        {
            get{ return(Style)GetValue(StyleNonEditProperty);}
            set{ SetValue(StyleNonEditProperty, value); }
        }


        public EditableGridCellWindowsStore()
        {
            this.InitializeComponent();

            // Binds each inner control's Style to this control's StyleEdit or StyleNonEdit, so
            // setting those properties restyles the two views.
            ControlEdit.SetBinding(TextBox.StyleProperty, new Binding { Path=new PropertyPath("StyleEdit"), Source=this });
            ControlNonEdit.SetBinding(TextBlock.StyleProperty, new Binding { Path = new PropertyPath("StyleNonEdit"), Source = this });
        }
        private void ControlNonEdit_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            e.Handled = true;
            EnterEditMode();
        }

        private void ControlNonEdit_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (sender == ControlEdit)
            {
                if (e.Key == VirtualKey.Escape)
                {
                    CancelEditMode();
                    e.Handled = true;
                }

                if (e.Key == VirtualKey.Enter || e.Key == VirtualKey.F2)
                {
                    ApplyEdit();
                    e.Handled = true;
                }
            }
            else if (sender == ControlNonEdit)
            {
                if (e.Key == VirtualKey.F2)
                {
                    EnterEditMode();
                    e.Handled = true;
                }
                else if ((e.Key >= VirtualKey.A && e.Key <= VirtualKey.Z) || (e.Key >= VirtualKey.Number0 && e.Key <= VirtualKey.Number9))
                {
                    // Letter and digit keys open the editor but leave Handled false, so the key
                    // event keeps routing.
                    EnterEditMode();
                }
            }
        }
        public void ApplyEdit()
        {
            if (InEditMode)
            {
                // Text is set while the TextBox is still visible, so OnTextChanged sees edit mode
                // and skips its copy; the next line updates the TextBlock itself.
                Text = ControlEdit.Text;
                ControlNonEdit.Text = Text;

                ControlEdit.Visibility = Visibility.Collapsed;
                ControlNonEdit.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Only swaps visibility and leaves Text unchanged; the TextBox keeps the discarded edits
        /// until EnterEditMode reloads it from the TextBlock.
        /// </summary>
        public void CancelEditMode()
        {
            ControlEdit.Visibility = Visibility.Collapsed;
            ControlNonEdit.Visibility = Visibility.Visible;
        }
        public TextBlock TextBlock
        {
            get { return ControlNonEdit; }
        }
        public TextBox TextBox
        {
            get { return ControlEdit; }
        }
        public void EnterEditMode()
        {
            ControlEdit.Text = ControlNonEdit.Text;

            ControlEdit.Visibility = Visibility.Visible;
            ControlNonEdit.Visibility = Visibility.Collapsed;

            // Selecting all text lets the first keystroke replace the old value.
            ControlEdit.SelectAll();
            ControlEdit.Focus(FocusState.Programmatic);
        }
        private void ControlEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // If focus leaves after Escape, InEditMode is already false and ApplyEdit does
            // nothing, so the cancel stands.
            ApplyEdit();
        }
        public bool InEditMode
        {
            get { return ControlEdit.Visibility == Visibility.Visible; }
        }
    }

}
