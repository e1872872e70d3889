// Stand-in for the GridExtensions DataGridFilterExtender component: one filter is made per column
// of the grid's table style (when the style is added, through FilterFactory); RefreshFilters joins
// their criteria with AND and sets them as RowFilter of the DataView the grid shows. The other
// properties are only held.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using GridExtensions.GridFilterFactories;
using GridExtensions.GridFilters;

namespace GridExtensions
{
	public class DataGridFilterExtender : Component, ISupportInitialize
	{
		private RefreshMode autoRefreshMode;
		private FilterErrorModes consoleErrorMode;
		private DataGrid dataGrid;
		private FilterPosition filterBoxPosition;
		private DefaultGridFilterFactory filterFactory = new DefaultGridFilterFactory();
		private bool filterTextVisible;
		private GridMode gridMode;
		private List<KeyValuePair<string, GridFilterBase>> filters;

		public DataGridFilterExtender(IContainer container)
		{
			container.Add(this);
		}

		public RefreshMode AutoRefreshMode
		{
			get { return this.autoRefreshMode; }
			set { this.autoRefreshMode = value; }
		}

		public FilterErrorModes ConsoleErrorMode
		{
			get { return this.consoleErrorMode; }
			set { this.consoleErrorMode = value; }
		}

		public DataGrid DataGrid
		{
			get { return this.dataGrid; }
			set
			{
				this.dataGrid = value;
				this.dataGrid.TableStyles.CollectionChanged += new CollectionChangeEventHandler(this.tableStylesChanged);
			}
		}

		public FilterPosition FilterBoxPosition
		{
			get { return this.filterBoxPosition; }
			set { this.filterBoxPosition = value; }
		}

		public DefaultGridFilterFactory FilterFactory
		{
			get { return this.filterFactory; }
			set { this.filterFactory = value; }
		}

		public bool FilterTextVisible
		{
			get { return this.filterTextVisible; }
			set { this.filterTextVisible = value; }
		}

		public GridMode GridMode
		{
			get { return this.gridMode; }
			set { this.gridMode = value; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		// The filters exist as soon as the grid has the table style of the data it shows.
		private void tableStylesChanged(object sender, CollectionChangeEventArgs e)
		{
			if (this.filters == null)
			{
				this.RefreshFilters();
			}
		}

		public void RefreshFilters()
		{
			DataView view = this.dataGrid.DataSource as DataView;
			if (view == null)
			{
				return;
			}
			if (this.filters == null)
			{
				DataGridTableStyle tableStyle = this.dataGrid.TableStyles[view.Table.TableName];
				if (tableStyle == null)
				{
					return;
				}
				this.filters = new List<KeyValuePair<string, GridFilterBase>>();
				foreach (DataGridColumnStyle column in tableStyle.GridColumnStyles)
				{
					this.filters.Add(new KeyValuePair<string, GridFilterBase>(column.MappingName, this.filterFactory.CreateGridFilter(column.MappingName)));
				}
			}
			string rowFilter = "";
			foreach (KeyValuePair<string, GridFilterBase> filter in this.filters)
			{
				string criterion = filter.Value.GetFilter(filter.Key);
				if (criterion.Length > 0)
				{
					rowFilter += (rowFilter.Length > 0 ? " AND " : "") + "(" + criterion + ")";
				}
			}
			try
			{
				view.RowFilter = rowFilter;
			}
			catch (InvalidExpressionException e)
			{
				if (this.consoleErrorMode == FilterErrorModes.General)
				{
					Console.WriteLine("Filter expression " + rowFilter + " failed: " + e.Message);
				}
				view.RowFilter = "";
			}
		}
	}
}
