// Stand-in for the GridExtensions DefaultGridFilterFactory: makes a DefaultGridFilterType filter
// with no control (it filters nothing) for a column and lets GridFilterCreated replace it. The
// other properties are only held.
using System;
using GridExtensions.GridFilters;

namespace GridExtensions.GridFilterFactories
{
	public class DefaultGridFilterFactory
	{
		private bool createDistinctGridFilters;
		private Type defaultGridFilterType = typeof(TextGridFilter);
		private bool defaultShowDateInBetweenOperator;
		private bool defaultShowNumericInBetweenOperator;
		private bool handleEnumerationTypes;
		private int maximumDistinctValues;

		public event EventHandler<GridFilterEventArgs> GridFilterCreated;

		public bool CreateDistinctGridFilters
		{
			get { return this.createDistinctGridFilters; }
			set { this.createDistinctGridFilters = value; }
		}

		public Type DefaultGridFilterType
		{
			get { return this.defaultGridFilterType; }
			set { this.defaultGridFilterType = value; }
		}

		public bool DefaultShowDateInBetweenOperator
		{
			get { return this.defaultShowDateInBetweenOperator; }
			set { this.defaultShowDateInBetweenOperator = value; }
		}

		public bool DefaultShowNumericInBetweenOperator
		{
			get { return this.defaultShowNumericInBetweenOperator; }
			set { this.defaultShowNumericInBetweenOperator = value; }
		}

		public bool HandleEnumerationTypes
		{
			get { return this.handleEnumerationTypes; }
			set { this.handleEnumerationTypes = value; }
		}

		public int MaximumDistinctValues
		{
			get { return this.maximumDistinctValues; }
			set { this.maximumDistinctValues = value; }
		}

		internal GridFilterBase CreateGridFilter(string columnName)
		{
			GridFilterBase filter = (GridFilterBase)Activator.CreateInstance(this.defaultGridFilterType, new object[] { null });
			GridFilterEventArgs args = new GridFilterEventArgs(columnName, filter);
			if (this.GridFilterCreated != null)
			{
				this.GridFilterCreated(this, args);
			}
			return args.GridFilter;
		}
	}
}
