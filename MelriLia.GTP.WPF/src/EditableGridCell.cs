/*
 * Shows a cell's text in the read-only ControlNonEdit and swaps it for the ControlEdit TextBox
 * while editing. Whether the cell is in edit mode comes only from which control is visible. A
 * double click, F2, or a letter or digit key opens the editor. Return, F2 or loss of focus writes
 * the typed text back into Text, and Escape discards it. The StyleEdit and StyleNonEdit properties
 * are bound onto the two controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Data;

namespace MelriLia.GTP
{
    public partial class EditableGridCell : UserControl, IComponentConnector
    {
        public EditableGridCell() : base()
        {
            InitializeComponent();

            // The binding's Source is the cell itself, so setting StyleEdit on the cell restyles
            // the TextBox. The path must match the name registered for StyleEditProperty.
            ControlEdit.SetBinding(TextBox.StyleProperty, new Binding("StyleEdit") { Source = this });

            ControlNonEdit.SetBinding(TextBlock.StyleProperty, new Binding("StyleNonEdit") { Source = this });
        }


        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableGridCell), new UIPropertyMetadata(
            defaultValue: "",
            propertyChangedCallback: new PropertyChangedCallback(OnTextChanged)));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        internal static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableGridCell owner = d as EditableGridCell;

            // While editing, an outside change to Text leaves both controls alone. ApplyEdit later
            // overwrites Text with ControlEdit.Text, and a cancel leaves the old display.
            if (!owner.InEditMode)
            {
                owner.ControlNonEdit.Text = (string)e.NewValue;
                owner.ControlEdit.Text = (string)e.NewValue;
            }
        }

        
        public static readonly DependencyProperty StyleEditProperty = DependencyProperty.Register("StyleEdit", typeof(Style), typeof(EditableGridCell), new UIPropertyMetadata(
            defaultValue: null));

        public Style StyleEdit
        {
            get
            {
                return (Style)GetValue(StyleEditProperty);
            }
            set
            {
                SetValue(StyleEditProperty, value);
            }
        }

        public static readonly DependencyProperty StyleNonEditProperty = DependencyProperty.Register("StyleNonEdit", typeof(Style), typeof(EditableGridCell), new UIPropertyMetadata(
           defaultValue: null));

        public Style StyleNonEdit
        {
            get
            {
                return (Style)GetValue(StyleNonEditProperty);
            }
            set
            {
                SetValue(StyleNonEditProperty, value);
            }
        }

        internal void ControlNonEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The TextBlock takes focus on every click so that later key presses reach the
            // non-edit branch of ControlEdit_PreviewKeyDown.
            Keyboard.Focus(ControlNonEdit);
            if (e.ClickCount == 2)
            {
                e.Handled = true;
                EnterEditMode();
            }
        }
        internal void ControlEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // One handler serves both controls, and the sender picks the branch.
            if (sender == ControlEdit)
            {
                // Editing
                if (e.Key == Key.Escape)
                {
                    CancelEditMode();
                    e.Handled = true;
                }
                else if (e.Key == Key.Return || e.Key == Key.F2)
                {
                    // ApplyEdit checks InEditMode. If moving focus has already applied the edit
                    // through ControlEdit_LostFocus, the second call does nothing.
                    ControlEdit.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    ApplyEdit();
                    e.Handled = true;
                }
            }
            else if (sender == ControlNonEdit)
            {
                // not editing
                if (e.Key == Key.F2)
                {
                    EnterEditMode();
                    e.Handled = true;
                }
                else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key >= Key.A && e.Key <= Key.Z)
                {
                    // e.Handled stays false here, so the key press is not swallowed after the
                    // editor opens with its text selected.
                    EnterEditMode();
                }
            }
        }
        public void ApplyEdit()
        {
            if (InEditMode)
            {
                // InEditMode is still true when Text is set, so OnTextChanged skips its update.
                // The next line copies the value into the TextBlock by hand.
                Text = ControlEdit.Text;
                ControlNonEdit.Text = Text;
                ControlEdit.Visibility = Visibility.Collapsed;
                ControlNonEdit.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Text and the TextBlock keep their old value. The next EnterEditMode reloads the editor
        /// from the TextBlock, so the discarded typing is gone.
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
            // The text is selected so that the first typed character replaces it.
            ControlEdit.SelectAll();
            ControlEdit.Focus();
            Keyboard.Focus(ControlEdit);
        }

        internal void ControlEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyEdit();
        }

        public bool InEditMode
        {
            get { return ControlEdit.Visibility == Visibility.Visible; }
        }


    }
}
