using System;

namespace Caltetix.Model.Array {
	/// <summary>
	/// Declares an interface needed for communication between a table model and its view.
	/// </summary>
	public interface ArrayDataModelListener
	{
		/// <summary>
		/// Call to inform listeners the data has changed.
		/// </summary>
		void tableChanged(DataArray dataArray, int row);
	}
}
