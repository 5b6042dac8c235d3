/*
 * Carries descriptive data about a data set in two shapes, each filled by one constructor: report
 * layout (metadata rows, two header rows, date and time formats) or logger context (workspace,
 * project, logger, scan interval, last collection date, sensor count). Fields that a constructor
 * does not touch keep their initializers, so strings are empty, counts are zero and Delimiter and
 * ReportMetaDataRows are null until set. Formats, header rows, metadata rows and the sensor count
 * are fixed once the object is built; the rest can be changed through setters.
 */
namespace BelveLio.utils
{
    public class MetaData
    {
        string _delimiter = null;
        bool _dataContainsName = false;
        /// <summary>
        /// Both stay 0 until their setters run.
        /// </summary>
        int _rawReadStartCol = 0;
        int _rawReadEndColumn = 0;
        int _numberOfSensors = 0;

        string _scanInterval = "";
        /// <summary>
        /// These defaults survive only the logger constructor; the report constructor overwrites
        /// both formats with its arguments, null included.
        /// </summary>
        string _dateFormat = "yyyy,ddd";
        string _timeFormat = "HH:mm:ss";
        string[] _reportMetaDataRows = null;
        string _headerRow1 = "";
        string _headerRow2 = "";
        string _objectType = "";
        string _objectName = "";
        string _objectModel = "";
        string _projectName = "";
        string _loggerName = "";
        string _workspaceName = "";
        string _probeLibName = "";
        string _dataCollectionDate = "";

        public MetaData(string[] metaDataRows, string header1, string header2, string df, string tf)
        {
            // The array is kept by reference, so later changes to the caller's array show through
            // ReportMetaDataRows.
            _reportMetaDataRows = metaDataRows;
            _headerRow1 = header1;
            _headerRow2 = header2;
            _dateFormat = df;
            _timeFormat = tf;
        }

        /// <summary>
        /// Leaves the formats at their defaults and ReportMetaDataRows null.
        /// </summary>
        public MetaData(string wrkSpcName, string projName, string loggerName, string scanInterval, string lastCollectDate, int sensors)
        {
            _projectName = projName;
            _loggerName = loggerName;
            _workspaceName = wrkSpcName;
            _dataCollectionDate = lastCollectDate;
            _scanInterval = scanInterval;
            _numberOfSensors = sensors;
        }

        public string DataCollectionDate
        {
            get { return _dataCollectionDate; }
            set { _dataCollectionDate = value; }
        }

        /// <summary>
        /// False unless set; neither constructor changes it.
        /// </summary>
        public bool DataContainsName
        {
            get { return _dataContainsName; }
            set { _dataContainsName = value; }
        }
        
        public string DateFormat
        {
            get { return _dateFormat; }
        }

        public string Delimiter
        {
            get => _delimiter;
            set => _delimiter = value;
        }
        public string HeaderRow1
        {
            get { return _headerRow1; }
        }
        public string HeaderRow2
        {
            get { return _headerRow2; }
        }

        public string LoggerName
        {
            get { return _loggerName; }
            set { _loggerName = value; }
        }
        /// <summary>
        /// Only the logger constructor sets this; with the report constructor it stays 0.
        /// </summary>
        public int NumberOfSensors
        {
            get { return _numberOfSensors; }
        }
        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        public string ObjectModel
        {
            get { return _objectModel; }
            set { _objectModel = value; }
        }
        public string ProbeLibName
        {
            get { return _probeLibName; }
            set { _probeLibName = value; }
        }
        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }
        public int RawReadEndColumn
        {
            get { return _rawReadEndColumn; }
            set { _rawReadEndColumn = value; }
        }
        public int RawReadStartCol
        {
            get { return _rawReadStartCol; }
            set { _rawReadStartCol = value; }
        }
        public string[] ReportMetaDataRows
        {
            get { return _reportMetaDataRows; }
        }
        public string ScanInterval
        {
            get { return _scanInterval; }
            set { _scanInterval = value; }
        }
        public string TimeFormat
        {
            get { return _timeFormat; }
        }
        public string WorkspaceName
        {
            get { return _workspaceName; }
            set { _workspaceName = value; }
        }
    }// end MetaData Class
}
