// Stand-in for the GridExtensions TextGridFilter: the column as text LIKE the box's text, which
// the caller has already escaped; an empty box, a lone "*" (or no box) filters nothing.
using System.Windows.Forms;

namespace GridExtensions.GridFilters
{
	public class TextGridFilter : GridFilterBase
	{
		private TextBox textBox;

		public TextGridFilter(TextBox textBox)
		{
			this.textBox = textBox;
		}

		public override string GetFilter(string columnName)
		{
			if (this.textBox == null || this.textBox.Text.Length == 0 || this.textBox.Text == "*")
			{
				return "";
			}
			return "Convert(" + QuoteColumn(columnName) + ", 'System.String') LIKE '" + this.textBox.Text + "'";
		}
	}
}
