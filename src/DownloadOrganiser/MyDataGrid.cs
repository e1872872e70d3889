using System;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	/// <summary>
	/// The package grid. In browser style (the default) a click on a cell selects its whole row
	/// and makes it current, Ctrl adding it to the selection, so the context menu acts on the
	/// rows that were clicked; a right click on a selected row changes nothing.
	/// </summary>
	public class MyDataGrid : DataGrid
	{
		public bool disableBrowserStyleGrid = false;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			DataGrid.HitTestInfo hit = this.HitTest(e.X, e.Y);
			if (this.disableBrowserStyleGrid || hit.Type != DataGrid.HitTestType.Cell)
			{
				base.OnMouseDown(e);
				return;
			}
			// A right click on a selected row leaves the selection and the current row to the
			// context menu, which acts on every selected row.
			if (e.Button == MouseButtons.Right && this.IsSelected(hit.Row))
			{
				return;
			}
			if ((Control.ModifierKeys & Keys.Control) == 0)
			{
				this.ResetSelection();
			}
			this.CurrentCell = new DataGridCell(hit.Row, hit.Column);
			this.Select(hit.Row);
		}
	}
}
