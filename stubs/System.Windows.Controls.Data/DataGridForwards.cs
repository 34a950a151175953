// Stand-in for Silverlight's System.Windows.Controls.Data: the DataGrid types are forwarded to WPF's.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(System.Windows.Controls.DataGrid))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.DataGridTextColumn))]
