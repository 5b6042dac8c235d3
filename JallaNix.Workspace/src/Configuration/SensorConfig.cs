/*
 * Loads one gage's settings from its configuration file into typed fields, exposes them read-only
 * (apart from the Fahrenheit flag), and writes them back. createFromConfiguration is the only way
 * to build an instance: it reads the file through ConfigUtils and passes it to the private
 * constructor, which copies the common settings into the base properties and the gage settings
 * into fields. save rewrites the loaded file in place, while saveAsNewConfiguration switches the
 * object to a fresh file at another location and writes it there. Both save paths go through
 * SetProperties, which writes the same keys the constructor reads.
 */
using System;
using System.Collections.Generic;
using JallaNix.XMLConfiguration;
using JallaNix.Workspace.Models;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// One gage. It lives in its own folder under its logger or string (FullPath + id) in a .gage
    /// file. Its position in the owner's list is its channel order.
    /// </summary>
    public class SensorConfig : ProjectChildConfig {
        /// <summary>
        /// These key names are what the file holds; renaming one means the constructor no longer
        /// finds the value stored under the old name in existing files.
        /// </summary>
        private const string CFG_SENSOR_ENABLED = "sensorEnabled";
        private const string CFG_CHANNEL_NUMBER = "channelNumber";
        private const string CFG_SENSOR_INDEX = "sensorIndex";
        private const string CFG_LINEAR = "linear";
        private const string CFG_OUTPUT_CALC_TYPE = "outputCalcType";
        private const string CFG_GAGE_FACTOR = "gageFactor";
        private const string CFG_CONVERSION_FACTOR = "conversionFactor";
        private const string CFG_ZERO_READING = "zeroReading";
        private const string CFG_OFFSET = "offset";
        private const string CFG_POLY_A = "polynomialCoefficientA";
        private const string CFG_POLY_B = "polynomialCoefficientB";
        private const string CFG_POLY_C = "polynomialCoefficientC";
        private const string CFG_CONVERT_TEMP_TO_F = "convertTempToF";
        private const string CFG_APPLY_TEMP_CORRECTION = "applyTempCorrection";
        private const string CFG_INITIAL_TEMP = "initialTemp";
        private const string CFG_TEMP_FACTOR = "tempFactor";

        /// <summary>
        /// These initial values are what a sensor holds before loading, and the constructor passes
        /// each one to its reader as the second argument.
        /// </summary>
        private String _model = "";
        private bool _isSensorEnabled = true;
        private int _channelNumber = 0;
        private int _sensorIndex = 0;
        private bool _isLinear = true;
        // READ_0_HIGH leaves the gage factor unchanged; NONE would block the upload.
        private OutputCalculation.Type _outputCalcType = OutputCalculation.Type.READ_0_HIGH;
        private double _gageFactor = 0;
        private double _conversionFactor = 1;
        private double _zeroReading = 0;
        private double _offset = 0;
        private double _polyA = 0;
        private double _polyB = 0;
        private double _polyC = 0;
        private bool _isConvertTempToF = false;
        private bool _isApplyTempCorrection = false;
        private double _initialTemp = 0;
        private double _tempFactor = 0;

        //--- Not to be stored in the sensor configuration
        private Xmlconfig _sensorConfiguration = null;

        /// <summary>
        /// The id is taken from the file before any check; an empty id still builds an object here,
        /// and createFromConfiguration then discards it.
        /// </summary>
        private SensorConfig( Xmlconfig sensorConfiguration )
            : base( sensorConfiguration.Settings[ CFG_ID ].Value, ConfigurationType.SENSOR ) {

            _sensorConfiguration = sensorConfiguration;

            FullPath = sensorConfiguration.GetPath();

            Name = sensorConfiguration.Settings[ CFG_NAME ].Value;
            Description = sensorConfiguration.Settings[ CFG_DESCRIPTION ].Value;
            DateCreated = sensorConfiguration.Settings[ CFG_CREATION_DATE ].Value;
            OrdinalPosition = sensorConfiguration.Settings[ CFG_ORDINAL_POSITION ].ValueToInt( 0 );

            // Short alias so each of the gage reads below fits on one line; it is the same
            // settings object, not a copy.
            ConfigSetting s = sensorConfiguration.Settings;
            _model = ConfigValues.GetString( s[ CFG_MODEL ], _model );
            _isSensorEnabled = ConfigValues.GetBool( s[ CFG_SENSOR_ENABLED ], _isSensorEnabled );
            _channelNumber = s[ CFG_CHANNEL_NUMBER ].ValueToInt( _channelNumber );
            _sensorIndex = s[ CFG_SENSOR_INDEX ].ValueToInt( _sensorIndex );
            _isLinear = ConfigValues.GetBool( s[ CFG_LINEAR ], _isLinear );
            // The enum is read back from the member name that SetProperties stores, so renaming an
            // OutputCalculation.Type member breaks files already written with the old name.
            _outputCalcType = ConfigValues.GetEnum( s[ CFG_OUTPUT_CALC_TYPE ], _outputCalcType );
            _gageFactor = ConfigValues.GetDouble( s[ CFG_GAGE_FACTOR ], _gageFactor );
            _conversionFactor = ConfigValues.GetDouble( s[ CFG_CONVERSION_FACTOR ], _conversionFactor );
            _zeroReading = ConfigValues.GetDouble( s[ CFG_ZERO_READING ], _zeroReading );
            _offset = ConfigValues.GetDouble( s[ CFG_OFFSET ], _offset );
            _polyA = ConfigValues.GetDouble( s[ CFG_POLY_A ], _polyA );
            _polyB = ConfigValues.GetDouble( s[ CFG_POLY_B ], _polyB );
            _polyC = ConfigValues.GetDouble( s[ CFG_POLY_C ], _polyC );
            _isConvertTempToF = ConfigValues.GetBool( s[ CFG_CONVERT_TEMP_TO_F ], _isConvertTempToF );
            _isApplyTempCorrection = ConfigValues.GetBool( s[ CFG_APPLY_TEMP_CORRECTION ], _isApplyTempCorrection );
            _initialTemp = ConfigValues.GetDouble( s[ CFG_INITIAL_TEMP ], _initialTemp );
            _tempFactor = ConfigValues.GetDouble( s[ CFG_TEMP_FACTOR ], _tempFactor );
        }

        /// <summary>
        /// Writes back every key the constructor reads, base settings first, so a load followed by
        /// save keeps the same set of keys in the file.
        /// </summary>
        private void SetProperties( Xmlconfig sensorConfiguration ) {
            ConfigSetting s = sensorConfiguration.Settings;
            s[ CFG_ID ].Value = Id;
            s[ CFG_NAME ].Value = Name;
            s[ CFG_DESCRIPTION ].Value = Description;
            s[ CFG_CREATION_DATE ].Value = DateCreated;
            s[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;

            s[ CFG_MODEL ].Value = _model;
            ConfigValues.Set( s[ CFG_SENSOR_ENABLED ], _isSensorEnabled );
            s[ CFG_CHANNEL_NUMBER ].IntValue = _channelNumber;
            s[ CFG_SENSOR_INDEX ].IntValue = _sensorIndex;
            ConfigValues.Set( s[ CFG_LINEAR ], _isLinear );
            // Enum ToString gives the member name, for example READ_0_HIGH, which is what GetEnum
            // in the constructor parses.
            s[ CFG_OUTPUT_CALC_TYPE ].Value = _outputCalcType.ToString();
            ConfigValues.Set( s[ CFG_GAGE_FACTOR ], _gageFactor );
            ConfigValues.Set( s[ CFG_CONVERSION_FACTOR ], _conversionFactor );
            ConfigValues.Set( s[ CFG_ZERO_READING ], _zeroReading );
            ConfigValues.Set( s[ CFG_OFFSET ], _offset );
            ConfigValues.Set( s[ CFG_POLY_A ], _polyA );
            ConfigValues.Set( s[ CFG_POLY_B ], _polyB );
            ConfigValues.Set( s[ CFG_POLY_C ], _polyC );
            ConfigValues.Set( s[ CFG_CONVERT_TEMP_TO_F ], _isConvertTempToF );
            ConfigValues.Set( s[ CFG_APPLY_TEMP_CORRECTION ], _isApplyTempCorrection );
            ConfigValues.Set( s[ CFG_INITIAL_TEMP ], _initialTemp );
            ConfigValues.Set( s[ CFG_TEMP_FACTOR ], _tempFactor );
        }

        // ----------------------------

        /// <summary>
        /// The gage code text, see SensorModel.getSensorCode.
        /// </summary>
        public String Model { get { return _model; } }
        /// <summary>
        /// Every gage setting except IsConvertTempToF is read-only, so it can only change through
        /// the file.
        /// </summary>
        public bool IsSensorEnabled { get { return _isSensorEnabled; } }
        public int ChannelNumber { get { return _channelNumber; } }
        public int SensorIndex { get { return _sensorIndex; } }
        public bool IsLinear { get { return _isLinear; } }
        public OutputCalculation.Type OutputCalcType { get { return _outputCalcType; } }
        public double GageFactor { get { return _gageFactor; } }
        public double ConversionFactor { get { return _conversionFactor; } }
        public double ZeroReading { get { return _zeroReading; } }
        public double Offset { get { return _offset; } }
        public double PolynomialCoefficientA { get { return _polyA; } }
        public double PolynomialCoefficientB { get { return _polyB; } }
        public double PolynomialCoefficientC { get { return _polyC; } }
        public bool IsApplyTempCorrection { get { return _isApplyTempCorrection; } }
        /// <summary>
        /// In °F when IsConvertTempToF is set.
        /// </summary>
        public double InitialTemp { get { return _initialTemp; } }
        public double TempFactor { get { return _tempFactor; } }

        /// <summary>
        /// The only writable setting; a change lives in memory until save or saveAsNewConfiguration
        /// writes it through SetProperties.
        /// </summary>
        public bool IsConvertTempToF {
            get { return _isConvertTempToF; }
            set { _isConvertTempToF = value; }
        }

        //-------------------------------

        /// <summary>
        /// Returns null when the file cannot be read or has no id.
        /// </summary>
        public static SensorConfig createFromConfiguration( String sensorConfigPath ) {
            // Stays null when ConfigUtils returns no configuration, so an unreadable folder yields
            // null without throwing here.
            SensorConfig sensor = null;

            Xmlconfig sensorConfiguration = ConfigUtils.getConfiguration( sensorConfigPath, SENSOR_CONFIG_FILE );
            if( null != sensorConfiguration ) {
                sensor = new SensorConfig( sensorConfiguration );
                // A file that loads but has an empty id is rejected, so callers see the same null
                // as for a missing file.
                if( sensor.Id == "" ) return null;
            }

            return sensor;
        }

        /// <summary>
        /// A sensor has no children.
        /// </summary>
        public override bool delete( BaseConfigObject childObject ) {
            // Always false, so asking a sensor to delete a child never changes anything.
            return false;
        }

        public override String GetLabel() {
            // The label is the fixed prefix plus Name, so an empty name gives just "GAGE: ".
            return "GAGE: " + Name;
        }

        public override void save() {
            if( null == _sensorConfiguration ) {
                throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this Sensor." );
            }

            try {
                // Clean, SetProperties and Save all run inside the try, so a failure in any of
                // them reaches the caller as a CaltetixConfigurationException.
                _sensorConfiguration.Clean();
                SetProperties( _sensorConfiguration );
                _sensorConfiguration.Save( _sensorConfiguration.GetPath() + _sensorConfiguration.GetFile() );
            } catch( CaltetixConfigurationException ) {
                // Rethrowing keeps the original exception and stack instead of wrapping an already
                // typed error a second time.
                throw;
            } catch( Exception e ) {
                // Other failures are wrapped with the sensor id and kept as the inner exception;
                // unlike saveAsNewConfiguration, this method throws rather than only logging.
                throw new CaltetixConfigurationException( "Error saving Sensor configuration " + Id + ": " + e.Message, e );
            }
        }

        /// <summary>
        /// Save the current configuration as a new configuration in the supplied location.
        /// </summary>
        public void saveAsNewConfiguration( String sensorConfigPath ) {
            // A new configuration is made even when one is loaded, so the file is written at the
            // supplied location and the old one is left as it is.
            _sensorConfiguration = ConfigUtils.createNewConfiguration( sensorConfigPath, SENSOR_CONFIG_FILE, "configuration" );

            // The creation date is reset even when a loaded configuration had one, because the
            // file written here counts as new.
            DateCreated = getCurrentDate();

            // Runs after DateCreated is set so the new date is the one written to the file.
            SetProperties( _sensorConfiguration );
            // FullPath follows the new location; SetProperties does not write FullPath, so this
            // order does not change the file's content.
            FullPath = _sensorConfiguration.GetPath();

            //--- Save this new configuration immediately.
            try {
                // By this point the object already refers to the new configuration, so if this
                // save fails and is only logged, a later save() still targets the new location.
                _sensorConfiguration.Save( _sensorConfiguration.GetPath() + _sensorConfiguration.GetFile() );
            } catch( Exception e ) {
                Log.Error( "Error saving new Sensor configuration: " + e );
            }
        }
    }
}
