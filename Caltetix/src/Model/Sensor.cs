/*
 * Wraps one sensor's configuration and does the reading arithmetic on it: an optional temperature
 * correction of the sensor reading, and Celsius-to-Fahrenheit conversion of temperatures. Both
 * methods parse text with en-US rules, so "." is the decimal separator whatever the machine's
 * culture.
 */
using System;
using System.Globalization;

using JallaNix.Workspace;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Models;
using JallaNix.Workspace.Conversions;

namespace Caltetix.Model
{
    public class Sensor : BaseModel
    {
        protected SensorConfig _configuration = null;
        /// <summary>
        /// The ratio 9/5 = 1.8 is used in both directions: multiplied to get Fahrenheit, divided to
        /// get back to Celsius.
        /// </summary>
        protected static double _toFahrenheitConversionFactor = (double)9 / (double)5;
        protected static DecimalFormat _temperatureFormat = new DecimalFormat("#0.0");

        protected CultureInfo _english = new CultureInfo("en-US");

        public Sensor(SensorConfig configuration)
        {
            _configuration = configuration;
        }

        public SensorConfig Configuration
        {
            get
            {
                return _configuration;
            }
        }

        public bool IsConversionToFahrenheitEnabled
        {
            get
            {
                return this._configuration.IsConvertTempToF;
            }
        }

        public string Id
        {
            get
            {
                return this._configuration.Id;
            }
        }

        public int SensorIndex
        {
            get
            {
                return _configuration.SensorIndex;
            }
        }

        public double adjustSensorReading(string temperatureReading, string sensorReading)
        {
            // -999999 is returned whenever no reading can be computed.
            double adjustedSensorReading = -999999;
            if (!string.IsNullOrEmpty(temperatureReading) && !string.IsNullOrEmpty(sensorReading))
            {
                double tempReading = 1;
                double senReading = 1;
                if (_configuration.IsApplyTempCorrection)
                {
                    // A sensor reading of "nan" or one ending in "-" gives -999999. The same
                    // values in the temperature reading give the uncorrected sensor reading
                    // instead.
                    if (sensorReading.EndsWith("-") || sensorReading.Equals("nan"))
                    {
                        return adjustedSensorReading;
                    }
                    double initialTemp = _configuration.InitialTemp;
                    double sensorFactor = _configuration.ConversionFactor;
                    // With Fahrenheit conversion on, the initial temperature is converted back to
                    // Celsius: 68 becomes (68 − 32) / 1.8 = 20. The temperature reading itself is
                    // used as parsed.
                    if (_configuration.IsConvertTempToF)
                    {
                        initialTemp = (initialTemp - 32) / _toFahrenheitConversionFactor;
                    }
                    try
                    {
                        senReading = double.Parse(sensorReading, _english);
                        if (temperatureReading.EndsWith("-") || temperatureReading.Equals("nan"))
                        {
                            return senReading;
                        }
                        tempReading = double.Parse(temperatureReading, _english);
                        // Example: reading 1000, TempFactor 0.5, temperature 25, initial 20 and
                        // conversion factor 1 give 1000 + 0.5 × 5 × 1 = 1002.5.
                        adjustedSensorReading = senReading + _configuration.TempFactor *
                                 (tempReading - initialTemp) * sensorFactor;
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is logged and the result stays -999999.
                        Program.Log.Error(string.Format("Error computing temperature corrected sensor reading: \ngage factor = {0}\nzero reading = {1}\nsensor reading = {2}\ntermal factor = {3}\ntemp reading = {4}\ninitial temp = {5}\nexception: {6}",
                            _configuration.GageFactor, _configuration.ZeroReading, sensorReading, _configuration.TempFactor, temperatureReading, _configuration.InitialTemp, ex));
                    }
                }
                else
                {
                    // Without correction the reading is parsed directly, and a parse failure
                    // throws to the caller.
                    adjustedSensorReading = double.Parse(sensorReading, _english);
                }
                return adjustedSensorReading;
            }
            else
            {
                // Reached when either string is empty. A missing sensor reading gives -999999; a
                // sensor reading without a temperature is parsed and returned uncorrected.
                if (String.IsNullOrEmpty(sensorReading))
                {
                    return adjustedSensorReading;
                }
                else
                {
                    return double.Parse(sensorReading, _english);
                }
            }
        }

        public string convertToFahrenheit(string temperatureReading)
        {
            if (temperatureReading != null && temperatureReading.Length > 0)
            {
                double temperatureInCelsius = double.Parse(temperatureReading, _english);
                // Example: "25" becomes 25 × 1.8 + 32 = 77, which is then formatted with the
                // "#0.0" pattern.
                temperatureInCelsius = temperatureInCelsius * _toFahrenheitConversionFactor + 32;
                return _temperatureFormat.Format(temperatureInCelsius);
            }
            else
            {
                // A null or empty input returns an empty string.
                return string.Empty;
            }
        }
    }
}
