using System.Windows.Forms;
using System.Collections;

namespace BelveLio.utils
{
	/// <summary>
	/// Class that wraps a ListView item for sorting
	/// </summary>
	public class SortWrapper
	{
		/// <summary>
		/// Item that we are sorting
		/// </summary>
		internal ListViewItem sortItem;

		/// <summary>
		/// Column we will be sorting on
		/// </summary>
		internal int sortColumn;

		/// <summary>
		/// Create a sort wrapper
		/// </summary>
		/// <param name="Item">Item to wrap</param>
		/// <param name="iColumn">Column to sort on</param>
		public SortWrapper(ListViewItem Item,int iColumn)
		{
			sortItem=Item;
			sortColumn=iColumn;
		}

		/// <summary>
		/// Returns the text from the sort item's appropriate sub item
		/// </summary>
		public string Text{get{return sortItem.SubItems[sortColumn].Text;}}

		/// <summary>
		/// Class to sort two SortWrapper objects. Uses a case sensitive
		/// comparison between the strings returned from the SortWrapper.Text
		/// property.
		/// </summary>
		public class SortComparer : IComparer
		{
			/// <summary>
			/// Are we going to sort ascending or descending?
			/// </summary>
			private	bool ascending;

			/// <summary>
			/// Constructor taking ascending/descending
			/// </summary>
			public SortComparer(bool asc){ascending = asc;}

			/// <summary>
			/// Compares two SortWrapper objects, by their Text property using
			/// a case sensitive comparison
			/// </summary>
			public int Compare(object x,object y)
			{
				// Both arguments must be SortWrapper instances; any other type throws an invalid
				// cast.
				SortWrapper sw1 = (SortWrapper)x;
				SortWrapper sw2 = (SortWrapper)y;
	
				string s1 = sw1.sortItem.SubItems[sw1.sortColumn].Text;
				string s2 = sw2.sortItem.SubItems[sw2.sortColumn].Text;
 
				// CompareTo uses the current culture, so the order is culture-aware rather than
				// ordinal. Multiplying by -1 reverses the order when descending.
				return s1.CompareTo(s2) * (ascending ? 1 : -1);
			} 
		}
	} // end SortWrapper
}
