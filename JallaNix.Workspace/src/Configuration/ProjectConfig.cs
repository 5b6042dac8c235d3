/*
 * Loads a project's configuration from an XML settings file, holds its data loggers, holes,
 * addressable strings and modems, and writes changes back. The private constructor reads each
 * child's id from the project file and builds the child from its own file in a subfolder named by
 * that id. Each child is kept twice: in a per-type Hashtable keyed by id, used for duplicate
 * checks, and in one ordered list that drives every lookup, property and save. The Add methods
 * write the child's own file first, then append it to the list and record its id in the project
 * file. save rebuilds the project file from the ordered list and renumbers every child's ordinal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JallaNix.XMLConfiguration;
using JallaNix.Workspace.Models;

namespace JallaNix.Workspace.Configuration
{
    /// <summary>
    /// Configuration for an entire project
    /// </summary>
    public class ProjectConfig: BaseConfigObject
    {
        /// <summary>
        /// Only stored and returned through IsExpanded; nothing else in this class reads it.
        /// </summary>
        protected bool _isExpanded = false;

        /// <summary>
        /// Null for a project built with the public constructor until saveAsNewConfiguration
        /// creates it; the Add methods and AddNewChild dereference it without a check, and save
        /// throws when it is null.
        /// </summary>
        protected JallaNix.XMLConfiguration.Xmlconfig _projectConfiguration = null;

        /// <summary>
        /// Map of logger ids to logger configuration objects
        /// </summary>
        private Hashtable     _loggerList      = new Hashtable();
        /// <summary>
        /// Holes keyed by id; AddHole checks it for duplicate ids and scans its values for
        /// duplicate names.
        /// </summary>
        private Hashtable     _holeList        = new Hashtable();
        /// <summary>
        /// Modems keyed by id; AddModem uses it for duplicate id and name checks.
        /// </summary>
        private Hashtable     _modemList       = new Hashtable();
        /// <summary>
        /// Addressable strings keyed by id; AddString uses it for duplicate id and name checks.
        /// </summary>
        private Hashtable     _stringList      = new Hashtable();

        /// <summary>
        /// Every child of every type in display order; the typed properties, the Find methods and
        /// save all read this list rather than the hashtables. The 30 is only an initial capacity.
        /// </summary>
        private List<ProjectChildConfig> _orderedList = new List<ProjectChildConfig>(30);

        /// <summary>
        /// Filters the ordered list to holes each time it is read, so the result is a new list in
        /// display order and adding to it does not change the project.
        /// </summary>
        public List<HoleConfig> Holes
        {
            get
            {
                List<HoleConfig> holeConfigs = new List<HoleConfig>(_orderedList.Count);
                foreach (ProjectChildConfig child in _orderedList)
                {
                    if (child.ConfigType == ConfigurationType.HOLE)
                    {
                        holeConfigs.Add((HoleConfig)child);
                    }
                }
                return holeConfigs;
            }
        }

        /// <summary>
        /// Same filtering as Holes, for children whose ConfigType is MODEM.
        /// </summary>
        public List<ModemConfig> Modems
        {
            get
            {
                List<ModemConfig> modemConfigs = new List<ModemConfig>(_orderedList.Count);
                foreach (ProjectChildConfig child in _orderedList)
                {
                    if (child.ConfigType == ConfigurationType.MODEM)
                    {
                        modemConfigs.Add((ModemConfig)child);
                    }
                }
                return modemConfigs;
            }
        }

        /// <summary>
        /// Same filtering as Holes, for children whose ConfigType is ADDR_STRING.
        /// </summary>
        public List<AddressableStringConfig> AddrStrings
        {
            get
            {
                List<AddressableStringConfig> list = new List<AddressableStringConfig>(_orderedList.Count);
                foreach (ProjectChildConfig child in _orderedList)
                {
                    if (child.ConfigType == ConfigurationType.ADDR_STRING)
                    {
                        list.Add((AddressableStringConfig)child);
                    }
                }
                return list;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; }
        }

        /// <summary>
        /// A null id is replaced with a time-based id from generateNewId; an empty string is kept
        /// as given.
        /// </summary>
        public ProjectConfig(string id): base(id, ConfigurationType.PROJECT)
        {
            if (null == id)
                Id = generateNewId();
        }

        /// <summary>
        /// Chains to the public constructor with the id stored in the file, then copies the
        /// remaining project properties and loads the children in the order loggers, holes,
        /// strings, modems before sorting them.
        /// </summary>
        private ProjectConfig(Xmlconfig projectConfiguration): this(projectConfiguration.Settings[CFG_ID].Value)
        {
            _projectConfiguration = projectConfiguration;

            FullPath           = projectConfiguration.GetPath();
            // A trailing backslash is forced so that child paths can be built as FullPath + id;
            // for example "projects\alpha" becomes "projects\alpha\" and a hole "h1" is read from
            // "projects\alpha\h1".
            FullPath           = FullPath.EndsWith("\\") ? FullPath : FullPath + "\\";
            Name               = projectConfiguration.Settings[CFG_NAME].Value;
            Description        = projectConfiguration.Settings[CFG_DESCRIPTION].Value;
            DateCreated        = projectConfiguration.Settings[CFG_CREATION_DATE].Value;
            OrdinalPosition    = projectConfiguration.Settings[CFG_ORDINAL_POSITION].IntValue;

            // get the project's loggers
            var dataLoggerList = projectConfiguration.Settings["dataLoggers"].GetNamedChildren("dataLogger");
            foreach (var dataLogger in dataLoggerList)
            {
                var loggerChild = dataLogger.GetNamedChildren("id");
                // Only more than one id is rejected; the id is then taken from the first entry.
                if (loggerChild.Count > 1)
                    throw new ApplicationException("Project configuration error: cannot have more than one id field per datalogger");

                var id = loggerChild[0].Value;

                // A logger id listed twice in the project file is loaded once and later repeats
                // are skipped silently. In this class the logger map is only queried by key, so
                // its value here being the name rather than the config object is not read.
                if (!_loggerList.ContainsKey(id))
                {
                    string path = this.FullPath + id;
                    // Each logger has its own settings file in its subfolder; name, description
                    // and model are copied from it onto a new DataLoggerConfig.
                    Xmlconfig loggerConfig = ConfigUtils.getConfiguration(path, DATA_LOGGER_CONFIG_FILE);
                    String name = loggerConfig.Settings[CFG_NAME].Value;
                    String description = loggerConfig.Settings[CFG_DESCRIPTION].Value;
                    String model = loggerConfig.Settings[CFG_MODEL].Value;

                    _loggerList.Add(id, name);
                    var mD3Config = new DataLoggerConfig(id, path);
                    mD3Config.Name = name;
                    mD3Config.Model = DataLoggerModel.fromString(model);
                    mD3Config.Description = description;

                    _orderedList.Add(mD3Config);
                }
            }

            // get the project's holes
            var holeList = projectConfiguration.Settings["Holes"].GetNamedChildren("hole");
            foreach (var holeSetting in holeList)
            {
                var holeChild = holeSetting.GetNamedChildren("id");
                if (holeChild.Count > 1)
                    throw new ApplicationException("Project configuration error: cannot have more than one id field per hole");

                var id = holeChild[0].Value;

                // create hole config object
                string path = this.FullPath + id;
                // A null result means the hole could not be loaded, and the hole is left out of
                // both collections without an error.
                HoleConfig holeConfig = HoleConfig.createFromConfiguration(path);
                if (null != holeConfig)
                {
                    // Hashtable.Add throws ArgumentException for a key already present, so two
                    // holes that load with the same id stop the whole project load; unlike
                    // loggers, no ContainsKey check comes first.
                    _holeList.Add(holeConfig.Id, holeConfig);
                    try
                    {
                        _orderedList.Add(holeConfig);
                    }
                    catch (IndexOutOfRangeException outOfRange)
                    {
                        Log.Error("Error initializing project: " + this.Name + " - invalid hole ordinal position." + outOfRange.Message);
                        _orderedList.Add(holeConfig);
                    }
                    
                }
            }

            // get the project's strings
            var stringList = projectConfiguration.Settings["Strings"].GetNamedChildren("String");
            foreach (var stringSetting in stringList)
            {
                var stringChild = stringSetting.GetNamedChildren("id");
                if (stringChild.Count > 1)
                    throw new ApplicationException("String configuration error: cannot have more than one id field per hole");


                var id = stringChild[0].Value;
                string path = this.FullPath + id;
                // As with holes, a null result drops the string, and a repeated id throws from
                // Hashtable.Add.
                AddressableStringConfig addrConfig = AddressableStringConfig.createFromConfiguration(path);
                if (null != addrConfig)
                {
                    _stringList.Add(addrConfig.Id, addrConfig);
                    try
                    {
                        _orderedList.Add(addrConfig);
                    }
                    catch (IndexOutOfRangeException outOfRange)
                    {
                        Log.Error("Error initializing project: " + this.Name + " - invalid string ordinal position." + outOfRange.Message);
                        _orderedList.Add(addrConfig);
                    }
                }
            }

            // get the project's modems
            var modemList = projectConfiguration.Settings["modems"].GetNamedChildren("modem");
            foreach (var modemSetting in modemList)
            {
                // Modems read their id through ConfigUtils.GetConfigString instead of checking for
                // more than one id entry.
                var id = ConfigUtils.GetConfigString(modemSetting, "id");
                ModemConfig modemConfig = ModemConfig.createFromConfiguration(this.FullPath + id);
                if (null != modemConfig)
                {
                    _modemList.Add(modemConfig.Id, modemConfig);
                    _orderedList.Add(modemConfig);
                }
            }

            // List.Sort with no comparer uses the ordering ProjectChildConfig defines, so the
            // mixed children are rearranged into that order rather than left grouped by type.
            _orderedList.Sort();
        }

        /// <summary>
        /// Add a new logger to the project, and save the logger configuration file to the project directory.
        /// </summary>
        /// <param name="dataLogger">the D3 configuration to be added</param>
        public void addDataLogger(DataLoggerConfig dataLogger)
        {
            // Loggers are checked for a missing or empty id and a duplicate id only; unlike the
            // other Add methods, no name check is made.
            if (null == dataLogger.Id || dataLogger.Id.Length == 0)
            {
                throw new CaltetixConfigurationException("Invalid Datalogger ID: " + dataLogger.Id);
            }

            if (this._loggerList.ContainsKey(dataLogger.Id))
            {
                throw new CaltetixConfigurationException("DataLogger with ID: " + dataLogger.Id + " already exists");
            }

            // The logger's own file is written before any in-memory change, so an exception thrown
            // here leaves the project unchanged.
            dataLogger.saveAsNewConfiguration(this.FullPath + dataLogger.Id);
            this._loggerList.Add(dataLogger.Id, dataLogger);
            // The new logger goes to the end of the list with an ordinal equal to the previous
            // count; with five children it gets ordinal 5.
            int ordinal = _orderedList.Count;
            _orderedList.Add(dataLogger);
            dataLogger.SetOrdinal(ordinal);

            // maintain record in the project config file
            ConfigSetting setting = this._projectConfiguration.Settings["dataLoggers/dataLogger##"];
            setting["id"].Value = dataLogger.Id;

            try
            {
                this._projectConfiguration.Commit();
            }
            catch (Exception e)
            {
                Log.Error("ERROR saving new Datalogger in Project configuration: ", e);
            }    
        }

        /// <summary>
        /// Add new hole to project
        /// </summary>
        /// <param name="hole"></param>
        public void AddHole(HoleConfig hole)
        {
            // Same sequence as addDataLogger, with an extra check that no existing hole already
            // has this name; names are compared with case-sensitive string equality.
            if (null == hole.Id || hole.Id.Length == 0)
            {
                throw new CaltetixConfigurationException("Invalid Hole ID!");
            }

            if (this._holeList.ContainsKey(hole.Id))
            {
                throw new CaltetixConfigurationException("Hole with ID: " + hole.Id + " already exists");
            }

            foreach (var configObject in this._holeList.Values)
            {
                var existingHole = (HoleConfig)configObject;
                if (existingHole.Name.Equals(hole.Name))
                {
                    throw new CaltetixConfigurationException("Hole with name: " + hole.Name + " already exists");
                }
            }

            // The hole's file is written only after all three checks pass, so a rejected hole
            // leaves nothing on disk.
            hole.saveAsNewConfiguration(this.FullPath + hole.Id);
            this._holeList.Add(hole.Id, hole);

            // Appended last with the previous count as its ordinal; a later save renumbers all
            // children in list order anyway.
            int ordinal = _orderedList.Count;
            _orderedList.Add(hole);
            hole.SetOrdinal(ordinal);

            // A commit failure is logged and not rethrown, so callers see success while the
            // project file may lack this hole's id.
            ConfigSetting setting = this._projectConfiguration.Settings["Holes/hole##"];
            setting["id"].Value = hole.Id;

            try
            {
                this._projectConfiguration.Commit();
            }
            catch (Exception e)
            {
                Log.Error("ERROR saving new hole in Project configuration: ", e);
            }  
        }

        /// <summary>
        /// Add new modem to project
        /// </summary>
        /// <param name="modem">the modem to be added</param>
        public void AddModem(ModemConfig modem)
        {
            // Same checks and order of steps as AddHole, applied to the modem map.
            if (null == modem.Id || modem.Id.Length == 0)
            {
                throw new CaltetixConfigurationException("Invalid Modem ID!");
            }

            if (this._modemList.ContainsKey(modem.Id))
            {
                throw new CaltetixConfigurationException("Modem with ID: " + modem.Id + " already exists");
            }

            foreach (var configObject in this._modemList.Values)
            {
                var existingModem = (ModemConfig)configObject;
                if (existingModem.Name.Equals(modem.Name))
                {
                    throw new CaltetixConfigurationException("Modem with name: " + modem.Name + " already exists");
                }
            }

            modem.saveAsNewConfiguration(this.FullPath + modem.Id);
            this._modemList.Add(modem.Id, modem);

            // The new modem is placed last in display order.
            int ordinal = _orderedList.Count;
            _orderedList.Add(modem);
            modem.SetOrdinal(ordinal);

            // Recorded under modems in the project file; a commit failure is only logged.
            ConfigSetting setting = this._projectConfiguration.Settings["modems/modem##"];
            setting["id"].Value = modem.Id;

            try
            {
                this._projectConfiguration.Commit();
            }
            catch (Exception e)
            {
                Log.Error("ERROR saving new modem in Project configuration: ", e);
            }
        }

        /// <summary>
        /// Add new addressable string to project
        /// </summary>
        /// <param name="addr"></param>
        public void AddString(AddressableStringConfig addr)
        {
            // Same checks and order of steps as AddHole, applied to the string map.
            if (null == addr.Id || addr.Id.Length == 0)
            {
                throw new CaltetixConfigurationException("Invalid String ID!");
            }

            if (this._stringList.ContainsKey(addr.Id))
            {
                throw new CaltetixConfigurationException("String with ID: " + addr.Id + " already exists");
            }

            foreach (var configObject in this._stringList.Values)
            {
                var existingString = (AddressableStringConfig)configObject;
                if (existingString.Name.Equals(addr.Name))
                {
                    throw new CaltetixConfigurationException("String with name: " + addr.Name + " already exists");
                }
            }

            addr.saveAsNewConfiguration(this.FullPath + addr.Id);
            this._stringList.Add(addr.Id, addr);

            // The new string is placed last in display order.
            int ordinal = _orderedList.Count;
            _orderedList.Add(addr);
            addr.SetOrdinal(ordinal);

            // Recorded under Strings in the project file; a commit failure is only logged.
            ConfigSetting setting = this._projectConfiguration.Settings["Strings/String##"];
            setting["id"].Value = addr.Id;

            try
            {
                this._projectConfiguration.Commit();
            }
            catch (Exception e)
            {
                Log.Error("ERROR saving new String in Project configuration: ", e);
            }
        }

        /// <summary>
        /// Returns null and logs an error when the project file cannot be loaded; otherwise the
        /// private constructor does all the parsing and may throw on malformed child entries.
        /// </summary>
        public static ProjectConfig createFromConfiguration(string projectConfigPath)
        {
            Xmlconfig projCfg = ConfigUtils.getConfiguration(projectConfigPath, PROJ_CONFIG_FILE);
            if (null == projCfg)
            {
                Log.Error("Error Project load failure due to invalid project configuration. ");
                return null;
            }

            return new ProjectConfig(projCfg);
        }

        /// <summary>
        /// Removes the child from its type's map and from the ordered list, then rewrites the
        /// project file with save. Returns true in every case, including an unknown type and a
        /// failed save, so callers can't tell whether anything was deleted.
        /// </summary>
        public override bool delete(BaseConfigObject childObject)
        {
            switch (childObject.ConfigType)
            {
                case ConfigurationType.DATA_LOGGER:
                    try
                    {
                        var dataLogger = (DataLoggerConfig)childObject;
                        _loggerList.Remove(dataLogger.Id);
                        // Loggers are matched by id and only the first match in the list is
                        // removed.
                        int i = 0;
                        for (; i < _orderedList.Count; ++i)
                        {
                            if (_orderedList[i].Id == dataLogger.Id)
                            {
                                _orderedList.RemoveAt(i);
                                break;
                            }
                        }
                        // Only CaltetixConfigurationException is caught, which save throws when no
                        // project configuration exists; other exceptions from save or the cast
                        // propagate.
                        save();
                    }
                    catch (CaltetixConfigurationException e)
                    {
                        Log.Error("Logger delete failed: " + e.Message);
                    }
                    break;
                // Network children are not removed here; nothing is changed and nothing is saved.
                case ConfigurationType.NETWORK:
                    break;
                case ConfigurationType.HOLE:
                    try
                    {
                        var hole = (HoleConfig)childObject;
                        _holeList.Remove(hole.Id);
                        // Holes, modems and strings are removed by reference, so a separate
                        // instance with an equal id stays in the ordered list unless
                        // ProjectChildConfig defines its own equality.
                        _orderedList.Remove(hole);
                        save();
                    }
                    catch (CaltetixConfigurationException e)
                    {
                        Log.Error("Hole delete failed: " + e.Message);
                    }
                    break;
                case ConfigurationType.MODEM:
                    try
                    {
                        var modem = (ModemConfig)childObject;
                        _modemList.Remove(modem.Id);
                        _orderedList.Remove(modem);
                        save();
                    }
                    catch (CaltetixConfigurationException e)
                    {
                        Log.Error("Modem delete failed: " + e.Message);
                    }
                    break;
                case ConfigurationType.ADDR_STRING:
                    try
                    {
                        var addrString = (AddressableStringConfig)childObject;
                        _stringList.Remove(addrString.Id);
                        _orderedList.Remove(addrString);
                        save();
                    }
                    catch (CaltetixConfigurationException e)
                    {
                        Log.Error("String delete failed: " + e.Message);
                    }
                    break;
                default:
                    Log.Error("Node delete failed: wrong object type: " + childObject.GetType().Name);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns a list of the data logger configurations
        /// </summary>
        /// <returns></returns>
        public List<DataLoggerConfig> getDataLoggers()
        {
            // Filters the ordered list to top-level loggers in display order; loggers found only
            // inside a network are not included.
            List<DataLoggerConfig> dataLoggerConfigs = new List<DataLoggerConfig>(_orderedList.Count);
            foreach (ProjectChildConfig projChild in _orderedList)
            {
                if (projChild.ConfigType == ConfigurationType.DATA_LOGGER)
                {
                    dataLoggerConfigs.Add((DataLoggerConfig)projChild);
                }
            }
            return dataLoggerConfigs;
        }

        public static string generateNewId()
        {
            // Built from the local time to one-second resolution, so two calls within the same
            // second return the same id.
            return "proj_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }

        public string GetHoleId(string holeName)
        {
            // Compares the name of every child in list order, whatever its type, with ordinal
            // string equality, and returns the first match's id; an empty string means no child
            // has that name.
            foreach (var projChild in _orderedList)
                if (projChild.Name == holeName)
                    return projChild.Id;

            return "";
        }

        public override string GetLabel()
        {
            return this.Name;
        }

        /// <summary>
        /// Get the list of nodes in the project in the order determined by user
        /// </summary>
        /// <returns></returns>
        public List<ProjectChildConfig> getOrderedChildList()
        {
            // Returns the live list, so callers that reorder or change it change this project's
            // display order and what save writes.
            return this._orderedList;
        }

        /// <summary>
        /// Find the datalogger configuration by the given ID.
        /// If A logger is not found with this ID, NULL is returned.
        /// </summary>
        /// <param name="loggerID">The ID for the datalogger</param>
        /// <returns>the configuration for the matching datalogger, otherwise NULL if no match is found</returns>
        public DataLoggerConfig findDataLogger(string loggerID)
        {
            // Returns the first match in display order. A top-level logger is matched by id, and
            // each network child is searched through its own findDataLogger; a match found either
            // way ends the loop.
            DataLoggerConfig retVal = null;
            bool found = false;
            foreach (ProjectChildConfig projChild in _orderedList)
            {
                switch (projChild.ConfigType)
                {
                    case ConfigurationType.DATA_LOGGER:
                        if (projChild.Id.Equals(loggerID))
                        {
                            retVal = (DataLoggerConfig)projChild;
                            found = true;
                        }
                        else
                        {
                            // Inside the switch, continue moves straight to the next child,
                            // skipping the found check.
                            continue;
                        }
                        break;
                    case ConfigurationType.NETWORK:
                        NetworkConfig net = (NetworkConfig)projChild;
                        DataLoggerConfig d3 = net.findDataLogger(loggerID);
                        if (null != d3)
                        {
                            retVal = d3;
                            found  = true;
                        }
                        else
                        {
                            continue;
                        }
                        break;
                }
                if (found)
                {
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Find the Hole configuration by the given ID.
        /// If a hole is not found with this ID, NULL is returned.
        /// </summary>
        /// <param name="holeID"></param>
        /// <returns></returns>
        public HoleConfig FindHole(string holeID)
        {
            HoleConfig hole = null;
            // Linear scan of the ordered list using ordinal string equality; returns null when no
            // hole has the id.
            foreach (ProjectChildConfig projChild in _orderedList)
            {
                if (projChild.ConfigType == ConfigurationType.HOLE)
                {
                    if (projChild.Id == holeID)
                    {
                        hole = (HoleConfig)projChild;
                        break;
                    }
                }
            }
            return hole;
        }

        /// <summary>
        /// Find the addressable string configuration by the given ID.
        /// If a AddressableString is not found with this ID, NULL is returned.
        /// </summary>
        /// <param name="stringID"></param>
        /// <returns></returns>
        public AddressableStringConfig FindString(string stringID)
        {
            AddressableStringConfig addrString = null;
            // Linear scan like FindHole, restricted to ADDR_STRING children; returns null when no
            // string has the id.
            foreach (ProjectChildConfig projChild in _orderedList)
            {
                if (projChild.ConfigType == ConfigurationType.ADDR_STRING)
                {
                    if (projChild.Id == stringID)
                    {
                        addrString = (AddressableStringConfig)projChild;
                        break;
                    }
                }
            }
            return addrString;
        }

        public void moveChildNodeUp(ProjectChildConfig childConfig)
        {
            // The child swaps places with the one before it; save numbers the ordinals in list
            // order.
            int ordinal = _orderedList.IndexOf(childConfig) - 1;
            // IndexOf returns -1 for a child not in the list, giving -2, so both the first child
            // (-1) and an absent child are left alone. For a child at index 3, ordinal is 2: it is
            // removed and reinserted at 2, pushing the old index-2 child to 3.
            if (ordinal >= 0)
            {
                _orderedList.Remove(childConfig);
                childConfig.SetOrdinal(ordinal);
                _orderedList.Insert(ordinal, childConfig);
            }
        }

        public void moveChildNodeDown(ProjectChildConfig childConfig)
        {
            // A child whose stored ordinal is negative is never moved, even if it is in the list.
            if (!(childConfig.OrdinalPosition < 0))
            {
                try
                {
                    // The child swaps places with the one after it; the last child, or one not in
                    // the list, stays where it is.
                    int ordinal = _orderedList.IndexOf(childConfig);
                    // For a child at index 2 in a list of 5, ordinal becomes 3; after removal and
                    // reinsertion at 3, the old index-3 child moves to 2. The bound Count - 1
                    // keeps the insert index within the shortened list.
                    if (ordinal >= 0 && ordinal < _orderedList.Count - 1)
                    {
                        ordinal++;
                        _orderedList.Remove(childConfig);
                        childConfig.SetOrdinal(ordinal);
                        _orderedList.Insert(ordinal, childConfig);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    _orderedList.Add(childConfig);
                }
            }
        }

        /// <summary>
        /// Rebuilds the project file from memory: clears it, rewrites the project properties,
        /// empties all five child sections, then walks the ordered list. Throws when no
        /// configuration has been loaded or created.
        /// </summary>
        public override void save()
        {
            if (null == _projectConfiguration)
            {
                throw new CaltetixConfigurationException("Invalid save operation.  Configuration does not exist for this project.");
            }

            // reset the  entire configuration (careful!)
            _projectConfiguration.Clean();
            // Properties are written back immediately after Clean, so the project's id and name
            // survive the reset.
            SetProperties(_projectConfiguration);

            // now update the children
            _projectConfiguration.Settings["dataLoggers"].RemoveChildren();
            _projectConfiguration.Settings["networks"].RemoveChildren();
            _projectConfiguration.Settings["Holes"].RemoveChildren();
            _projectConfiguration.Settings["modems"].RemoveChildren();
            _projectConfiguration.Settings["Strings"].RemoveChildren();
            
            // Ordinals are renumbered 0, 1, 2 and so on in list order, so any gaps left by deletes
            // or moves are closed here.
            int ordinal = 0;
            foreach (ProjectChildConfig projChild in _orderedList)
            {
                // For each child an id entry goes into its type's section, committed at once by
                // AddNewChild, and then the child writes its own file; children of any other type
                // get a new ordinal but no entry.
                projChild.SetOrdinal(ordinal++);
                // save the child node 
                switch (projChild.ConfigType)
                {
                    case ConfigurationType.DATA_LOGGER:
                        AddNewChild("dataLoggers/dataLogger##", "id", projChild.Id);
                        projChild.save();
                        break;
                    case ConfigurationType.NETWORK:
                        AddNewChild("networks/network##", "id", projChild.Id);
                        projChild.save();
                        break;
                    case ConfigurationType.HOLE:
                        AddNewChild("Holes/hole##", "id", projChild.Id);
                        projChild.save();
                        break;
                    case ConfigurationType.MODEM:
                        AddNewChild("modems/modem##", "id", projChild.Id);
                        projChild.save();
                        break;
                    case ConfigurationType.ADDR_STRING:
                        AddNewChild("Strings/String##", "id", projChild.Id);
                        projChild.save();
                        break;
                }
            }

            // project will be saved in its existing location
            try
            {
                // Writes to the same folder and file the configuration was loaded from. Only
                // CaltetixConfigurationException is caught and logged; other failures propagate to
                // the caller.
                _projectConfiguration.Save(_projectConfiguration.GetPath() + _projectConfiguration.GetFile());
            }
            catch (CaltetixConfigurationException cfgExc)
            {
                Log.Error("Error saving existing project configuration: " + cfgExc.Message);
            }
        }

        /// <summary>
        /// Creates or resets the project's own settings file and writes only the project
        /// properties; no child entries are written here.
        /// </summary>
        public void saveAsNewConfiguration(String projectConfigPath)
        {
            // create a new configuration object for this project
            if (null == _projectConfiguration)
            {
                // First save of a project made with the public constructor: a new file is created
                // under projectConfigPath with a root setting named "configuration".
                _projectConfiguration = ConfigUtils.createNewConfiguration(projectConfigPath, PROJ_CONFIG_FILE, "configuration");
            }
            else
            {
                // An existing configuration keeps its location and has its children under
                // "configuration" removed before the properties are written again.
                _projectConfiguration.Settings["configuration"].RemoveChildren();
            }

            // The creation date is reset to now on every call, even for a project that already had
            // one.
            DateCreated = getCurrentDate();

            SetProperties(_projectConfiguration);

            // FullPath is taken from the configuration's path, not from projectConfigPath, and
            // gets a trailing backslash so later child paths can be FullPath + id.
            FullPath = _projectConfiguration.GetPath();
            FullPath = FullPath.EndsWith("\\") ? FullPath : FullPath + "\\";

            // project will be saved in its new location
            try
            {
                // A save failure of this exception type is only logged, leaving FullPath and
                // DateCreated already updated in memory.
                _projectConfiguration.Save(FullPath + _projectConfiguration.GetFile());
            }
            catch (CaltetixConfigurationException cfgExc)
            {
                Log.Log(NLog.LogLevel.Error, "Error saving new project configuration: " + cfgExc.Message);
            }
        }

        public void SetOrdinal(int ord)
        {
            this.OrdinalPosition = ord;
        }

        /// <summary>
        /// Lower-case name, so it is a separate method from object.ToString, and string formatting
        /// or concatenation of the object does not call it.
        /// </summary>
        public String toString()
        {
            return Name;
        }

        /// <summary>
        /// Writes val into property under the child path and commits at once; returns false after
        /// logging if the commit throws. save calls it once per child, so each child entry is
        /// committed on its own.
        /// </summary>
        private bool AddNewChild(string child, string property, string val)
        {
            ConfigSetting setting = _projectConfiguration.Settings[child];
            setting[property].Value = val;
            try
            {
                _projectConfiguration.Commit();
            }
            catch (Exception e)
            {
                Log.Error("ERROR saving new child in project configuration: ", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the five project-level properties into the given configuration without
        /// committing; the callers then save the file.
        /// </summary>
        private void SetProperties(Xmlconfig projectConfiguration)
        {
            projectConfiguration.Settings[CFG_ID].Value = this.Id;
            projectConfiguration.Settings[CFG_NAME].Value = this.Name;
            projectConfiguration.Settings[CFG_DESCRIPTION].Value = this.Description;
            projectConfiguration.Settings[CFG_CREATION_DATE].Value = this.DateCreated;
            projectConfiguration.Settings[CFG_ORDINAL_POSITION].IntValue = this.OrdinalPosition;        
        }
    }
}
