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

		protected override void OnDataSourceChanged(EventArgs e)
		{
			base.OnDataSourceChanged(e);
			if (this.BindingContext != null && this.DataSource != null)
			{
				CurrencyManager cm = (CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
				cm.ItemChanged -= this.ListManager_ItemChanged;
				cm.ItemChanged += this.ListManager_ItemChanged;
				this.ListManager_ItemChanged(cm, null);
			}
		}

		// Under Mono a grid whose view has no new-row line holds no rows while the view is empty
		// (a search or filter with no match, every package deleted, the first start). When rows
		// come back it moves onto the first before it has built it, fails there and from then on
		// ignores every CurrentCell. So the grid follows the position only while it has rows: it
		// builds them on the list's item change, which comes after the position change. A runtime
		// whose grid has no position handler of that name gets null here, and nothing changes.
		private void ListManager_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			CurrencyManager cm = (CurrencyManager)sender;
			EventHandler followPosition = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), this, "OnListManagerPositionChanged", false, false);
			cm.PositionChanged -= followPosition;
			if (cm.Count > 0)
			{
				cm.PositionChanged += followPosition;
			}
		}
	}
}
