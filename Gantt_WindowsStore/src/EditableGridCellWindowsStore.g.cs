// The part of EditableGridCellWindowsStore that the XAML compiler generates from
// EditableGridCellWindowsStore.xaml, written by hand: there is no UWP XAML compiler on the build
// machines.

namespace MelriLia.GTP
{
    partial class EditableGridCellWindowsStore : global::Windows.UI.Xaml.Markup.IComponentConnector
    {
        private global::Windows.UI.Xaml.Controls.TextBlock ControlNonEdit;
        private global::Windows.UI.Xaml.Controls.TextBox ControlEdit;
        private bool _contentLoaded;

        /// <summary>
        /// Loads the page from the package and connects its named controls and their handlers.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Gantt_WindowsStore/EditableGridCellWindowsStore.xaml");
            global::Windows.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Windows.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
            Connect(1, FindName("ControlNonEdit"));
            Connect(2, FindName("ControlEdit"));
        }

        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ControlNonEdit = (global::Windows.UI.Xaml.Controls.TextBlock)target;
                    ControlNonEdit.DoubleTapped += ControlNonEdit_DoubleTapped;
                    ControlNonEdit.KeyDown += ControlNonEdit_KeyDown;
                    break;
                case 2:
                    ControlEdit = (global::Windows.UI.Xaml.Controls.TextBox)target;
                    ControlEdit.KeyDown += ControlNonEdit_KeyDown;
                    ControlEdit.LostFocus += ControlEdit_LostFocus;
                    break;
            }
        }
    }
}
