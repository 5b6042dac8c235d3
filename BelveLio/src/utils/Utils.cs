/*
 * Static helpers for WinForms code: shrinking a label's font until its text fits, creating and
 * loading XML configuration files with failures logged through NLog, reading one named setting,
 * listing .DAT files, collecting enum values, checking the characters of numeric strings and
 * waiting by polling the clock. The control helpers share one pattern: when called off the
 * control's thread they re-run themselves on it through Control.Invoke, which blocks until the UI
 * thread has done the work.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Reflection;
using NLog;
using System.IO;

namespace BelveLio.utils
{
    public class Utils
    {
        private static Logger _logger = LogManager.GetLogger("*");
        /// <summary>
        /// Shrinks the font by 0.5 point steps until the text fits within the container width minus
        /// 5 pixels. Text that never fits stops at the last size above zero.
        /// </summary>
        public static void CheckTextForFit(Control label, Panel myContainer)
        {
            int availableWidth = myContainer.Width - 5;
            float size = label.Font.Size;
            using (Graphics gr = myContainer.CreateGraphics())
            {
                // Measurement uses the container's Graphics. Each pass swaps in a new Font of the
                // same name and style at the smaller size, so the next check sees the change.
                while (size > 0.5f && (int)gr.MeasureString(label.Text, label.Font).Width >= availableWidth)
                {
                    size -= 0.5f;
                    label.Font = new Font(label.Font.Name, size, label.Font.Style);
                }
            }
        }

        public static JallaNix.XMLConfiguration.Xmlconfig createNewConfiguration(string basePath, string fileName, string rootElement)
        {

            JallaNix.XMLConfiguration.Xmlconfig config = null;

            // check that base path string has trailing backslash
            if (!basePath.EndsWith("\\"))
                basePath += "\\";

            try
            {
                config = new JallaNix.XMLConfiguration.Xmlconfig();
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }
                config.NewXml(rootElement);
                config.Save(basePath + fileName);
            }
            catch (Exception ex)
            {
                _logger.Error("Error creating new configuration: "+ex.Message);
            }

            // After a failure this may be null or an unsaved object, depending on which step
            // threw.
            return config;
        }
        public static JallaNix.XMLConfiguration.Xmlconfig getConfiguration(string basePath, string fileName)
        {

            JallaNix.XMLConfiguration.Xmlconfig config = null;

            // check that base path string has trailing backslash
            if (!basePath.EndsWith("\\"))
                basePath += "\\";

            // Any load failure is logged and turns into a null result.
            try
            {
                config = new JallaNix.XMLConfiguration.Xmlconfig(basePath + fileName, false);
            }
            catch (Exception ex)
            {
                _logger.Error("Error loading configuration from file: "+basePath+fileName+": "+ex.Message);
                config = null;
            }

            return config;
        }

        public static string GetConfigString(JallaNix.XMLConfiguration.ConfigSetting settings, string param)
        {
            IList<JallaNix.XMLConfiguration.ConfigSetting> conSettings = settings.GetNamedChildren(param);

            // Exactly one child named param is expected; two or more throw ApplicationException
            // naming the setting and param.
            if (conSettings.Count > 1)
                throw new ApplicationException(settings.Name + " Configuration Error: cannot have more than " +
                                     "one " + param + " field per configuration!");

            return conSettings[0].Value;
        }
        /// <summary>
        /// Safely reads the text property of a Form control
        /// </summary>
        /// <param name="recip"></param>
        /// <returns></returns>
        public static string GetControlText(Control recip)
        {
            if (recip.InvokeRequired)
            {
                // The anonymous method has no parameter list, so it matches the delegate's
                // signature and ignores the array passed to Invoke; on the UI thread the recursive
                // call reads Text directly.
                GetTextCallback d = delegate { return GetControlText(recip); };
                return (string)recip.Invoke(d, new object[] { recip });
            }
            else
            {
                return recip.Text;
            }
        }

        public static List<String> GetDataFiles(string dataPath, string id, bool includeId, bool includePath)
        {
            List<string> myFiles = new List<string>();
            IEnumerable<String> dataFiles;
            try
            {
                // The match is on the ".DAT" extension and ignores case. A missing folder gives an
                // empty list.
                dataFiles = Directory.GetFiles(dataPath).Where(file => (file.ToUpper().EndsWith(".DAT")));
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                return myFiles;
            }

            // Contains runs on the full path and is case-sensitive, so an id that appears in a
            // folder name matches every file.
            if (includeId) dataFiles = dataFiles.Where(file => (file.Contains(id)));

            myFiles.AddRange(dataFiles);
            if (!includePath)
            {
                // Files come back prefixed with dataPath as given: with "C:\data" the file
                // C:\data\A1.DAT becomes \A1.DAT, and with "C:\data\" it becomes A1.DAT.
                int removePathLen = dataPath.Length;
                for (int i = 0; i < myFiles.Count; i++) myFiles[i] = myFiles[i].Substring(removePathLen);
            }


            return myFiles;
        }

        public static List<T> getEnumValues<T>() where T : new() 
        {
            Type t = typeof(T);
            List<T> enums = new List<T>();

            // An enum's members are its public literal fields, while its instance value field is
            // not literal, so only the members are collected, in reflection order.
            var fields = t.GetFields().Where(field => field.IsLiteral);
            foreach (var field in fields)
            {
                enums.Add((T)field.GetValue(t));
            }
            return enums;
        }
        public static bool IsFloat(string val)
        {
            // Checks characters only, not their order or count, so "1-,2+" passes and an empty
            // string returns true.
            foreach (char c in val.ToCharArray())
            {
                if (!char.IsDigit(c) && c != '.' && c != ',' && c !='+' && c!='-')   return false;
            }
            return true;
        }
        public static bool IsNumber(string val)
        {
            // char.IsDigit accepts any Unicode decimal digit; an empty string returns true.
            foreach (char c in val.ToCharArray())
            {
                if (!char.IsDigit(c)) return false;
            }
            return true;
        }

        public static void Sleep(int delay)
        {
            // Polls DateTime.Now and yields with Sleep(0) until the delay passes, so 50 ms is
            // 500,000 ticks; the thread stays busy and follows changes to the system clock.
            long delayTicks = delay * TimeSpan.TicksPerMillisecond;
            long ticks = DateTime.Now.Ticks;
            while (DateTime.Now.Ticks - ticks < delayTicks)
                System.Threading.Thread.Sleep(0);
        }
        /// <summary>
        /// Safely adds an item to a combo box, clearing its items first if asked
        /// </summary>
        /// <param name="recip"></param>
        /// <param name="val"></param>
        /// <param name="clear"></param>
        public static void UpdateComboItems(Control recip, object val, bool clear)
        {
            if (recip.InvokeRequired)
            {
                SetComboItemCallback d = delegate { UpdateComboItems(recip, val, clear); };
                recip.Invoke(d, new object[] { recip, val, clear });
            }
            else
            {
                // recip must be a ComboBox here, since it is cast without a check.
                if (clear) ((ComboBox)recip).Items.Clear();
                ((ComboBox)recip).Items.Add(val);
            }
        }
        /// <summary>
        /// Safely updates form control's text property with new value
        /// </summary>
        /// <param name="recip">the recipient - which Form control the value will go to</param>
        /// <param name="text">the value to update with</param>
        public static void UpdateResponseText(Control recip, string text)
        {
            if (recip.InvokeRequired)
            {
                SetTextCallback d = delegate { UpdateResponseText(recip, text); };
                recip.Invoke(d, new object[] { recip, text });
            }
            else
            {
                recip.Text = text;
            }
        }
        // Saftely updates the visibility property of a Form control
        public static void UpdateVisibility(Control recip, bool visibility)
        {
            if (recip.InvokeRequired)
            {
                SetControlVisibleCallback d = delegate { UpdateVisibility(recip, visibility); };
                recip.Invoke(d, new object[] { recip, visibility });
            }
            else
            {
                recip.Visible = visibility;
            }
        }

    }
}
