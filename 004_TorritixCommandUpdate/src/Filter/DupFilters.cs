/*
 * Narrows a list of ComponentInfo through up to four predicates, applied one after another:
 * component type, device category, criticality, and then an optional custom predicate. Each of the
 * first three stages uses the caller's predicate when its property is set, and a default
 * otherwise. The defaults read boolean user settings found by name prefix. Settings set true
 * become include keywords and settings set false become exclude keywords, each taken from the
 * lower-cased text after the underscore in the setting name. Errors are logged through the shared
 * Logger and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Filter
{
    public class DupFilters
    {
        #region Private Variables

        /// <summary>
        /// Held by reference, not copied, so GetFilteredComponents sees whatever the list holds
        /// when it is called. A null list makes the first filter stage throw.
        /// </summary>
        private List<ComponentInfo> _components;
        private Predicate<ComponentInfo> _filterComponentType;
        private Predicate<ComponentInfo> _filterDeviceCategory;
        private Predicate<ComponentInfo> _filterCriticalityFilter;
        /// <summary>
        /// Applied last, and only when set. Unlike the other three stages it has no default.
        /// </summary>
        private Predicate<ComponentInfo> _filterCustom;
        #endregion
        #region Public Properties
        public Predicate<ComponentInfo> FilterComponentType
        {
            get { return _filterComponentType; }
            set { _filterComponentType = value; }
        }
        public Predicate<ComponentInfo> FilterDeviceCategory
        {
            get { return _filterDeviceCategory; }
            set { _filterDeviceCategory = value; }
        }
        public Predicate<ComponentInfo> FilterCriticalityFilter
        {
            get { return _filterCriticalityFilter; }
            set { _filterCriticalityFilter = value; }
        }
        public Predicate<ComponentInfo> FilterCustom
        {
            get { return _filterCustom; }
            set { _filterCustom = value; }
        }
        #endregion
        #region Constructors
        private Logger _logger = new Logger();
        public DupFilters(List<ComponentInfo> components)
        {
            try
            {
                _components = components;
            }
            catch(Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// GetFilteredComponents
        /// </summary>
        /// <returns></returns>
        public List<ComponentInfo> GetFilteredComponents()
        {
            try
            {
                // The defaults are bound first. Each one is replaced only when its property is
                // non-null, so assigning null to a property restores its default.
                Predicate<ComponentInfo> _componentTypeFilter = DefaultFilterComponentType;
                Predicate<ComponentInfo> _deviceCategoryFilter = DefaultFilterDeviceCategory;
                Predicate<ComponentInfo> _criticalityFilter = DefaultFilterComponentUrgency;

                if ((this.FilterComponentType != null))
                    _componentTypeFilter = this.FilterComponentType;

                // Each stage filters the output of the one before it, so a component is returned
                // only if it passes every stage.
                List<ComponentInfo> _filteredComponents = FilterWithPredicate(_components, _componentTypeFilter);

                if (this.FilterDeviceCategory != null)
                    _deviceCategoryFilter = this.FilterDeviceCategory;
                _filteredComponents = FilterWithPredicate(_filteredComponents, _deviceCategoryFilter);

                if (this.FilterCriticalityFilter != null)
                    _criticalityFilter = this.FilterCriticalityFilter;
                _filteredComponents = FilterWithPredicate(_filteredComponents, _criticalityFilter);

                if (this.FilterCustom != null)
                    _filteredComponents = FilterWithPredicate(_filteredComponents, this.FilterCustom);

                return _filteredComponents;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }
        public List<ComponentInfo> FilterWithPredicate(List<ComponentInfo> components, Predicate<ComponentInfo> filter)
        {
            try
            {

                // With a null filter, the input list instance itself is returned, not a copy.
                var filteredComponentInfo = components;
                if (filter != null)
                    filteredComponentInfo = (from bc in components.AsParallel() where filter(bc) select bc).ToList();

                return filteredComponentInfo;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }
        #endregion

        #region Private Methods
        private bool DefaultFilterComponentUrgency(ComponentInfo subject)
        {
            // The includes are read from settings again for every component. The match is exact on
            // the lower-cased Urgency text and there is no "other" fallback, so a component whose
            // urgency has no setting set true is dropped.
            List<string> _filterIncludes = GetFilterIncludes("filtercriticality", false);
            bool _isIncluded = false;
            if (_filterIncludes.Contains(subject.Urgency.ToString().ToLower()))
                _isIncluded = true;
            return _isIncluded;
        }
        /// <summary>
        /// DefaultFilterComponentType uses updateType value to filter. 
        /// It happens by Share -> CatalogUpdate -> SimpleCatalog.xml -> Manifest/SoftwareComponent/@updateType.
        /// This attribute may not exist in pre-existing local patterns so we need to remove this fliter with defaults
        /// that exclude BIOS, DRIVER and APPLICATION.
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        private bool DefaultFilterComponentType(ComponentInfo subject)
        {            
            List<string> _filterIncludes = GetFilterIncludes("filterupdatetype", false);
            List<string> _filterExcludes = GetFilterExcludes("filterupdatetype", false);
            bool _isIncluded = false;

            // An exact match on the lower-cased DisplayUpdateType passes at once, before any
            // exclude is checked.
            if (_filterIncludes.Contains(subject.DisplayUpdateType.ToLower()))
            {
                _isIncluded = true;
                return _isIncluded;
            }
            // "other" admits every type that is not explicitly excluded. Example: with includes
            // {bios, other} and excludes {driver}, "BIOS" passes, "Driver" fails, and an unlisted
            // "Firmware" passes. Without "other", "Firmware" fails.
            if (_filterIncludes.Contains("other"))
            {
                bool _isExcluded = _filterExcludes.Contains(subject.DisplayUpdateType.ToLower());
                if (_isExcluded == false)
                {
                    _isIncluded = true;
                }
            }
            return _isIncluded;
        }

        private bool DefaultFilterDeviceCategory(ComponentInfo subject)
        {
            List<string> _filterIncludes = GetFilterIncludes("filterdevicecategory", false);
            List<string> _filterExcludes = GetFilterExcludes("filterdevicecategory", false);
            bool _isIncluded = false;
           
            foreach (string _filtercontent in _filterIncludes)
            {
                // Unlike the type filter, this is a substring test, so one keyword can match
                // several categories. For example, "audio" matches any category whose lower-cased
                // text contains "audio".
                if (subject.Category.ToLower().Contains(_filtercontent))
                {
                    _isIncluded = true;

                    return _isIncluded;
                }
            }

            // A category whose text contains "other" has already passed in the loop above. The
            // excludes below are also substring tests, and the first hit ends the scan.
            if (_filterIncludes.Contains("other"))
            {
                bool _isExcluded = false;
                foreach (string _filtercontent in _filterExcludes)
                {
                        if (subject.Category.ToLower().Contains(_filtercontent))
                        {
                            _isExcluded = true;
                            break;
                        }
                }
                if (_isExcluded == false)
                {
                    _isIncluded = true;
                }
            }
            return _isIncluded;
        }
        /// <summary>
        /// Get Filter Includes
        /// </summary>
        /// <param name="includePrefix">Include the prefix</param>
        /// <returns></returns>
        public List<string> GetFilterIncludes(string settingPrefix, bool includePrefix)
        {
            try
            {
                List<string> _filterSettings = new List<string>();
                // Each setting whose name matches the prefix must hold a boolean. Those set true
                // are collected here and those set false by GetFilterExcludes, so no name appears
                // in both lists.
                List<String> expectedSettings = UserSettings.Default.SearchSettingNames(settingPrefix);

                foreach (string _expectedSetting in expectedSettings)
                {
                    //Exceptions can be thrown here, but would happen due to the fact that Settings is not up to date
                    //Or not of the expected type Boolean. Done once at every load, so not continuously.
                    try
                    {
                        // The unboxing cast throws when the value is not a bool or is null. The
                        // exception leaves the method after the outer handler logs it.
                        if ((bool)UserSettings.Default[_expectedSetting])
                        {
                            if (includePrefix)
                            {
                                // With includePrefix, the full setting name is returned unchanged
                                // and is not lower-cased.
                                _filterSettings.Add(_expectedSetting);
                            }
                            else
                            {
                                // Only names with exactly one underscore yield a keyword.
                                // "prefix_Bios" gives "bios", while a name with no underscore or
                                // with two underscores is skipped without error.
                                string[] parts = _expectedSetting.Split('_');

                                if (parts.Length == 2)
                                {
                                    _filterSettings.Add(parts[1].ToLower());
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Rethrown unchanged; the outer handler logs it.
                        throw;
                    }
                }
                return _filterSettings;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Get Filter Excludes
        /// </summary>
        /// <param name="includePrefix">Include the prefix</param>
        /// <returns></returns>
        public List<string> GetFilterExcludes(string settingPrefix, bool includePrefix)
        {
            try
            {
                List<string> _filterSettings = new List<string>();
                List<String> expectedSettings = UserSettings.Default.SearchSettingNames(settingPrefix);

                foreach (string _expectedSetting in expectedSettings)
                {
                    //Exceptions can be thrown here, but would happen due to the fact that Settings is not up to date
                    //Or not of the expected type Boolean. Done once at every load, so not continuously.
                    try
                    {
                        // Mirrors GetFilterIncludes but keeps the settings whose value is false,
                        // with the same keyword extraction and exception behaviour.
                        if (!(bool)UserSettings.Default[_expectedSetting])
                        {
                            if (includePrefix)
                            {
                                _filterSettings.Add(_expectedSetting);
                            }
                            else
                            {
                                string[] parts = _expectedSetting.Split('_');

                                if (parts.Length == 2)
                                {
                                    _filterSettings.Add(parts[1].ToLower());
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                return _filterSettings;
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        #endregion
    }
}
