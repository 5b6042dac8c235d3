/*
 * Keeps the data arrays shown in a six-column table and maps table cells onto array slots. Each
 * table column reads the array slot one higher, because slot 0 of every array holds the array
 * number. getValueAtTrueLocation reads a slot without that shift. Each appended array is reported
 * to the registered listeners together with its new row index. Two temperature column headers, and
 * the unit string, switch between Celsius and Fahrenheit on request. A failed cell read is logged
 * and returns null instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace Caltetix.Model.Array
{
    public class ArrayDataModel
    {
        /// <summary>
        /// Indexes 3 and 5 are the two temperature columns that setTemperatureUnitsDisplay
        /// relabels. The array is created for each instance, so relabelling one model leaves other
        /// models unchanged.
        /// </summary>
        string[] columnNames = { "Date", "Time", "Battery Voltage", "Logger Temp (C)", "Sensor Reading", "Sensor Temp (C)" };
        string temperatureUnits = "C";
        List<DataArray> dataArrayList = new List<DataArray>();
        List<ArrayDataModelListener> arrayDataModelListeners = new List<ArrayDataModelListener>();

        public ArrayDataModel(bool isConversionToFahrenheitEnabled)
        {
            setTemperatureUnitsDisplay(isConversionToFahrenheitEnabled);
        }

        /// <summary>
        /// Changes only the two header texts and the unit string returned by getTemperatureUnits.
        /// Stored values are not converted, and no listener is notified.
        /// </summary>
        public void setTemperatureUnitsDisplay(bool isConversionToFahrenheitEnabled)
        {
            if (isConversionToFahrenheitEnabled)
            {
                columnNames[3] = "Logger Temp (F)";
                columnNames[5] = "Sensor Temp (F)";
                temperatureUnits = "F";
            }
            else
            {
                columnNames[3] = "Logger Temp (C)";
                columnNames[5] = "Sensor Temp (C)";
                temperatureUnits = "C";
            }
        }

        public void addArrayDataModelListener(ArrayDataModelListener listener)
        {
            // A listener that is already registered is ignored, so each listener is called once
            // per addArray.
            if (!arrayDataModelListeners.Contains(listener))
            {
                arrayDataModelListeners.Add(listener);
            }
        }

        /**
         * Removes the specified listener from being notified of
         * changes to this metadata collection.
         *
         * @param listener the listener to remove
         */
        public void removeArrayDataModelListener(ArrayDataModelListener listener)
        {
            arrayDataModelListeners.Remove(listener);
        }


        /** Adds a new Array to the end of the list and triggers an update.
           */
        public void addArray(DataArray dataArray)
        {
            dataArrayList.Add(dataArray);
            foreach (ArrayDataModelListener listener in arrayDataModelListeners)
            {
                // The index passed is the row just appended: 0 for the first array, 4 for the
                // fifth.
                listener.tableChanged(dataArray, dataArrayList.Count - 1);
            }
        }

        /**
        * column count is fixed so we can return constant value.
        */
        public int getColumnCount()
        {
            return 6;
        }

        /**
         * Returns name for column col.
         */
        public string getColumnName(int col)
        {
            // col must be 0 to 5. Any other value throws from the array index.
            return columnNames[col];
        }

        public int getRowCount()
        {
            return dataArrayList.Count;
        }

        /**
        * Returns the displayed value; the column is shifted by one past the array number.
        */
        public object getValueAt(int row, int col)
        {
            object value = null;
            try
            {
                // For example, table column 0 (Date) reads array slot 1, and column 5 reads slot
                // 6.
                value = dataArrayList[row].getValueAt(col + 1); //0 is Array Number
            }
            catch (Exception e)
            {
                // Any failure, such as a row past the end, is logged and the method returns null.
                Program.Log.Error(string.Format("getValueAt() error: {0} ", e.Message));
            }
            return value;
        }

        /**
            * Returns the value at the unshifted array location.
            */
        public object getValueAtTrueLocation(int row, int col)
        {
            object value = null;
            try
            {
                // Same error handling as getValueAt, but col is used as given, so col 0 returns
                // the array number.
                value = dataArrayList[row].getValueAt(col);
            }
            catch (Exception e)
            {
                Program.Log.Error(string.Format("GetValueAt error: {0}", e.Message));
            }
            return value;
        }

        public void clear()
        {
            // No listener is notified when the rows are cleared.
            if (dataArrayList != null && dataArrayList.Count > 0)
            {
                dataArrayList.Clear();
            }
        }

        public DataArray getLastDataArray()
        {
            if (dataArrayList.Count > 0)
            {
                // Returns the most recently added array, or null when the list is empty.
                return dataArrayList[dataArrayList.Count - 1];
            }
            else
            {
                return null;
            }
        }

        public string getTemperatureUnits()
        {
            return temperatureUnits;
        }
    }
}
