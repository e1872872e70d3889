// Stand-in for the GridExtensions DateGridFilterControl: an operator choice (none, =, <, >) and a
// date, raising Changed when either changes.
using System;
using System.Windows.Forms;

namespace GridExtensions.GridFilters
{
	public class DateGridFilterControl : UserControl
	{
		private ComboBox operatorBox = new ComboBox();
		private DateTimePicker datePicker = new DateTimePicker();

		public event EventHandler Changed;

		public DateGridFilterControl()
		{
			this.operatorBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.operatorBox.Items.AddRange(new object[] { "", "=", "<", ">" });
			this.operatorBox.SelectedIndex = 0;
			this.operatorBox.Dock = DockStyle.Left;
			this.operatorBox.Width = 40;
			this.datePicker.Format = DateTimePickerFormat.Short;
			this.datePicker.Dock = DockStyle.Fill;
			this.Controls.Add(this.datePicker);
			this.Controls.Add(this.operatorBox);
			this.Size = new System.Drawing.Size(152, 24);
			this.operatorBox.SelectedIndexChanged += new EventHandler(this.onChanged);
			this.datePicker.ValueChanged += new EventHandler(this.onChanged);
		}

		internal string Operator
		{
			get { return (string)this.operatorBox.SelectedItem; }
		}

		internal DateTime Value
		{
			get { return this.datePicker.Value; }
		}

		private void onChanged(object sender, EventArgs e)
		{
			if (this.Changed != null)
			{
				this.Changed(this, EventArgs.Empty);
			}
		}
	}
}
