/*
 * Copies property values from the selected camera, light or background view model and pastes
 * chosen groups of them onto another view model of the same type. CopySelectedObject looks up
 * named tabs in the main window's visual tree on the UI dispatcher, and GetMatchingTabProperties
 * reads the source's property values into a snapshot keyed by tab ("general", "transform",
 * "advanced", "stereo", "filters", "sunlight"). After that, the property lists are cached per view
 * model type, so later copies of that type skip the binding search. PasteObject lets the user pick
 * tabs in a modal dialog, then sets the stored values on the current selection by property name
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Project.Base;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class EasyDataModelCopyManager
    {
        private readonly ILongJobManager _longJobManager;
        private readonly IUiPositionChanger _positionChanger;
        private readonly IUiChanger _uiChanger;
        private readonly DocumentViewModel _documentViewModel;
        /// <summary>
        /// Copy source, set by CopySelectedObject and read by CanPaste, PasteObject,
        /// GetMatchingTabProperties and ChangeDataModelTargetMatrix.
        /// </summary>
        private object _selectedObject;
        /// <summary>
        /// Paste target, taken from the selection only after the paste dialog is confirmed.
        /// </summary>
        private object _targetObject;
        /// <summary>
        /// Scratch buffer for one tab, filled by GetMatchingTabProperties. It must be empty before
        /// each tab, because it is filled with Add: a PropertyInfo already present would throw
        /// ArgumentException, and the earlier tab's values would leak into the next snapshot.
        /// </summary>
        private readonly Dictionary<PropertyInfo, object> _propertyNameValueMapping = new Dictionary<PropertyInfo, object>();
        /// <summary>
        /// Snapshot of the last copy: tab key to property/value pairs. Its keys decide which tabs
        /// the paste dialog offers, and a non-empty map is what CanPaste treats as "something was
        /// copied".
        /// </summary>
        private readonly Dictionary<string, Dictionary<PropertyInfo, object>> _tabToPropertyMapping = new Dictionary<string, Dictionary<PropertyInfo, object>>();
        /// <summary>
        /// Per view model type, the tab-to-properties lists found on earlier copies. It lives as
        /// long as the manager and only grows: new tab names are added, but existing lists are
        /// never refreshed.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, List<PropertyInfo>>> _viewModelToPropertiesCache = new Dictionary<Type, Dictionary<string, List<PropertyInfo>>>();
        /// <summary>
        /// Per type and tab, property names taken into that tab's snapshot even when the binding
        /// search would not find them inside the tab.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, List<string>>> _exceptionsList = new Dictionary<Type, Dictionary<string, List<string>>>();

        public EasyDataModelCopyManager(ILongJobManager longJobManager, IUiPositionChanger positionChanger, IUiChanger uiChanger, DocumentViewModel documentViewModel)
        {
            _longJobManager = longJobManager;
            _positionChanger = positionChanger;
            _uiChanger = uiChanger;
            _documentViewModel = documentViewModel;

            //Create camera exceptions list.
            var cameraExceptions = new Dictionary<string, List<string>> {
                {"transform", new List<string> { "Display3DCameraInformation", "GroundHeight", "GroundDistance", "FocusHeight" }}
            };
            // Camera transform copies always include these four properties, whether or not the
            // transform tab binds to them.
            _exceptionsList.Add(typeof(CameraViewModel), cameraExceptions);
        }

        /// <summary>
        /// True only when a copy exists and the current selection has exactly the same runtime type
        /// as the copy source. For backgrounds, the BackgroundMode must also match, so a
        /// PhysicalSkyMode copy cannot be pasted onto a background in another mode.
        /// </summary>
        public bool CanPaste()
        {
            if (_tabToPropertyMapping.Count > 0 && _selectedObject.GetType() == _documentViewModel.SelectionViewModel.GetType())
            {
                var selectedBackgroundObject = _selectedObject as BackgroundViewModel;
                if (selectedBackgroundObject != null)
                {
                    var selectedBackground = _documentViewModel.SelectionViewModel as BackgroundViewModel;
                    if (selectedBackgroundObject.BackgroundMode == selectedBackground.BackgroundMode)
                        return true;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a new copy: the previous snapshot is dropped first, and the source is fixed to
        /// the selection at this moment. Tabs are found by element name in the main window, so only
        /// tabs currently in the visual tree are captured; a tab that is absent is left out of the
        /// snapshot, and the paste dialog marks it unavailable.
        /// </summary>
        public void CopySelectedObject()
        {
            _tabToPropertyMapping.Clear();
            _propertyNameValueMapping.Clear();
            _selectedObject = _documentViewModel.SelectionViewModel;

            _longJobManager.RunLongJob(delegate
            {
                // FindChild walks the WPF visual tree, so the tab lookups and property reads run
                // synchronously on the application dispatcher.
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    switch (_selectedObject)
                    {
                        case CameraViewModel _:
                            //Save Camera values
                            var cameraGeneralTabItem = FindChild<TabItem>(Application.Current.MainWindow, "CameraGeneralTab");
                            if (cameraGeneralTabItem != null)
                            {
                                var tabName = "general";
                                GetMatchingTabProperties(tabName, cameraGeneralTabItem);
                                // A new dictionary is built from the buffer, so clearing the
                                // buffer afterwards does not empty the stored snapshot.
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                _propertyNameValueMapping.Clear();
                            }
                                

                            var cameraTransformTabItem = FindChild<TabItem>(Application.Current.MainWindow, "CameraTransformTab");
                            if (cameraTransformTabItem != null)
                            {
                                var tabName = "transform";
                                GetMatchingTabProperties(tabName, cameraTransformTabItem);
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                _propertyNameValueMapping.Clear();
                            }

                            var cameraSteroscopyTabItem = FindChild<TabItem>(Application.Current.MainWindow, "SteroscopyTab");
                            if (cameraSteroscopyTabItem != null)
                            {
                                var tabName = "stereo";
                                GetMatchingTabProperties(tabName, cameraSteroscopyTabItem);
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                _propertyNameValueMapping.Clear();
                            }

                            var cameraFiltersTabItem = FindChild<TabItem>(Application.Current.MainWindow, "CameraFiltersTab");
                            if (cameraFiltersTabItem != null)
                            {
                                var tabName = "filters";
                                GetMatchingTabProperties(tabName, cameraFiltersTabItem);
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                _propertyNameValueMapping.Clear();
                            }

                            var cameraAdvancedTabItem = FindChild<TabItem>(Application.Current.MainWindow, "CameraAdvancedTab");
                            // Returning here leaves only the dispatched delegate. Advanced is the
                            // last camera tab, so this has the same effect as the break below.
                            if (cameraAdvancedTabItem == null) return;
                            {
                                var tabName = "advanced";
                                GetMatchingTabProperties(tabName, cameraAdvancedTabItem);
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                            }
                            break;

                        // Lights and backgrounds share the general and advanced tabs. Only lights
                        // add transform, and only backgrounds in PhysicalSkyMode add sunlight.
                        case LightViewModel _:
                        case BackgroundViewModel _:
                        //Save Light values
                            var generalTabItem = FindChild<TabItem>(Application.Current.MainWindow, "GeneralTab");
                            if (generalTabItem != null)
                            {
                                var tabName = "general";
                                GetMatchingTabProperties(tabName, generalTabItem);
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                _propertyNameValueMapping.Clear();
                            }

                            if (_selectedObject is LightViewModel)
                            {
                                var transformTabItem = FindChild<TabItem>(Application.Current.MainWindow, "TransformTab");
                                if (transformTabItem != null)
                                {
                                    var tabName = "transform";
                                    GetMatchingTabProperties(tabName, transformTabItem);
                                    _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                    _propertyNameValueMapping.Clear();
                                }
                            }

                            var advancedTabItem = FindChild<TabItem>(Application.Current.MainWindow, "AdvancedTab");
                            if (advancedTabItem != null)
                            {
                                var tabName = "advanced";
                                GetMatchingTabProperties(tabName, advancedTabItem);
                                _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                            }

                            var bacgroundViewModel = _selectedObject as BackgroundViewModel;
                            if (bacgroundViewModel != null && bacgroundViewModel.BackgroundMode == BackgroundMode.PhysicalSkyMode)
                            {
                                // The advanced branch above leaves its values in the buffer, so
                                // the buffer is emptied here before the sunlight tab is read.
                                _propertyNameValueMapping.Clear();
                                var sunlightTabItem = FindChild<TabItem>(Application.Current.MainWindow, "SunlightTab");
                                if (sunlightTabItem != null)
                                {
                                    var tabName = "sunlight";
                                    GetMatchingTabProperties(tabName, sunlightTabItem);
                                    _tabToPropertyMapping.Add(tabName, new Dictionary<PropertyInfo, object>(_propertyNameValueMapping));
                                }
                            }
                            break;
                    }
                }));
            }, delegate
            {
                //Save properties to cache.
                var type = _selectedObject.GetType();
                // The first copy of a type stores the property lists of every captured tab.
                // Example: a camera copied while only the general tab is visible caches just
                // "general". A later copy with the transform tab visible adds "transform", but the
                // "general" list stays as first found.
                if (!_viewModelToPropertiesCache.ContainsKey(type))
                {
                    var tabToPropertyMapping = new Dictionary<string, List<PropertyInfo>>();

                    foreach (var tabName in _tabToPropertyMapping.Keys)
                    {
                        var propertyList = new List<PropertyInfo>();
                        propertyList.AddRange(_tabToPropertyMapping[tabName].Keys);
                        tabToPropertyMapping.Add(tabName, propertyList);
                    }
  
                    _viewModelToPropertiesCache.Add(type, tabToPropertyMapping);
                }
                else
                {
                    //Check if new tabs were added. If yes update the mapping, else ignore properties from cache.
                    var tabToPropertyMapping = _viewModelToPropertiesCache[type];

                    foreach (var tabName in _tabToPropertyMapping.Keys)
                    {
                        if (!tabToPropertyMapping.ContainsKey(tabName))
                        {
                            // Existing cached tabs are left untouched, so their properties keep
                            // coming from the cache on later copies, as GetMatchingTabProperties
                            // reads it.
                            tabToPropertyMapping.Add(tabName, new List<PropertyInfo>(_tabToPropertyMapping[tabName].Keys));
                        }
                    }
                }
            },delegate(Exception e) {});
        }

        /// <summary>
        /// Builds the dialog's availability flags from the snapshot keys and preselects every tab.
        /// If the modal dialog returns false, nothing is changed.
        /// </summary>
        public void PasteObject()
        {
            //Create ViewModel(Instance of classes that power the XAML view) to host the Window data context
            var viewModel = new EasyCopyPasteViewModel
            {
                IsGeneralAvailable = _tabToPropertyMapping.ContainsKey("general"),
                IsTransformAvailable = _tabToPropertyMapping.ContainsKey("transform"),
                IsAdvancedAvailable = _tabToPropertyMapping.ContainsKey("advanced"),
                IsStereoAvailable = _tabToPropertyMapping.ContainsKey("stereo"),
                IsFiltersAvailable = _tabToPropertyMapping.ContainsKey("filters"),
                IsSunlightAvailable = _tabToPropertyMapping.ContainsKey("sunlight")
            };

            viewModel.SelectAllCommand.Execute(viewModel);

            if (new EasyCopyPasteWindow
            {
                DataContext = viewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current.MainWindow
            }.ShowDialog() == false) { return; }

            // No type check happens here. The casts below assume the target matches the source's
            // type, which CanPaste tests.
            _targetObject = _documentViewModel.SelectionViewModel;
            var readProperties = new List<Dictionary<PropertyInfo, object>>();

            if (viewModel.DoGeneral)
            {
                // For a PhysicalSkyMode background, the month and time values are written into the
                // target's existing LocationMonth and LocationTime objects before the generic
                // property copy runs.
                var source = _selectedObject as BackgroundViewModel;
                if (source != null && source.BackgroundMode == BackgroundMode.PhysicalSkyMode)
                {
                    var target = _targetObject as BackgroundViewModel;
                    target.LocationMonth.Month = source.LocationMonth.Month;
                    target.LocationTime.TimeSpan = source.LocationTime.TimeSpan;
                }
                readProperties.Add(_tabToPropertyMapping["general"]);
            }
            if (viewModel.DoTransform)
            {
                // Before the transform property values are set, the target's aim focus is taken
                // from the source's data model.
                ChangeDataModelTargetMatrix();
                readProperties.Add(_tabToPropertyMapping["transform"]);
            }
            if (viewModel.DoAdvanced)
                readProperties.Add(_tabToPropertyMapping["advanced"]);
            if (viewModel.DoStereo)
                readProperties.Add(_tabToPropertyMapping["stereo"]);
            if (viewModel.DoFilters)
                readProperties.Add(_tabToPropertyMapping["filters"]);
            if (viewModel.DoSunlight)
                readProperties.Add(_tabToPropertyMapping["sunlight"]);

            // Tabs are applied in this order: general, transform, advanced, stereo, filters,
            // sunlight. If a property appears in several tabs, the value from the later tab wins.
            foreach (var tabPropertyMap in readProperties)
            {
                //Assigning the saved properties to target view model
                foreach (var storedPropery in tabPropertyMap.Keys)
                {
                    var propertyName = storedPropery.Name;
                    // Name and DataModel are never overwritten, so the target keeps its own name
                    // and data model.
                    if (propertyName.Equals("Name") || propertyName.Equals("DataModel")) continue;

                    // Matching is by property name against the target's public properties. The
                    // first match is set through its public setter; a match with no public setter
                    // is skipped.
                    foreach (var targetProperty in _targetObject.GetType().GetProperties())
                    {
                        if (propertyName.Equals(targetProperty.Name))
                        {
                            var setProperty = targetProperty.GetSetMethod();
                            if (setProperty == null) break;
                            //Call the invoke method to copy the source object property value to the target properties.
                            setProperty.Invoke(_targetObject, new[] { tabPropertyMap[storedPropery] });
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the aimable data of the source and target models and replaces only the target's
        /// Focus with the source's. The rest of the target's data is written back unchanged through
        /// the position and UI changers. A target that is not the same view model type as the
        /// source makes the cast throw; sources that are neither lights nor cameras return without
        /// changes.
        /// </summary>
        private void ChangeDataModelTargetMatrix()
        {
            //Get the aimable data models of the source and the target.
            IAimableDataModel source = null;
            IAimableDataModel target = null;
            var sourceLight = _selectedObject as LightViewModel;

            if (sourceLight != null)
            {
                source = sourceLight.DataModel;
                target = ((LightViewModel)_targetObject).DataModel;
            }
            else
            {
                var sourceCamera = _selectedObject as CameraViewModel;

                if (sourceCamera != null)
                {
                    source = sourceCamera.DataModel;
                    target = ((CameraViewModel)_targetObject).DataModel;
                }
                else
                {
                    // Source object is not transformable
                    return;
                }
            }

            //Get data from the source model
            var sourceData = new AimableManipulationData();
            sourceData.FromAimableData(source);

            var targetData = new AimableManipulationData();
            targetData.FromAimableData(target);
            targetData.Focus = sourceData.Focus;

            //Assign the data to the target model
            targetData.WriteToAimable(target, _positionChanger, _uiChanger);
        }


        /// <summary>
        /// Returns a child dependency object based on the check delegate parameter.
        /// </summary>
        /// <typeparam name="T">The dependency object type</typeparam>
        /// <param name="parent">The parent dependency object</param>
        /// <param name="childName">The name of the child part, used for fast compare</param>
        /// <returns>Specific child dependency object</returns>
        private static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
            // Depth-first search. The search goes down only into children that are not T, so
            // elements nested inside a T child are never searched. For example, a TabItem named
            // "GeneralTab" placed inside another TabItem would not be found.
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (!(child is T t))
                {
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break.
                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    if (!(child is FrameworkElement frameworkElement) || frameworkElement.Name != childName)
                    {
                        continue;
                    }

                    foundChild = t;
                    break;
                }
                else
                {
                    foundChild = t;
                    break;
                }
            }

            // Null when no match exists in the tree.
            return foundChild;
        }

        /// <summary>
        /// Adds the getter values of the source's properties for one tab to the scratch buffer. If
        /// the type and tab are already cached, the cached property list is used. Otherwise every
        /// public property is tested: a name on the exception list is taken directly, and any other
        /// is taken when DependencyObjectHelper finds a binding to that property name inside the
        /// tab. Properties without a public getter are skipped on both paths.
        /// </summary>
        private void GetMatchingTabProperties(string tabName, DependencyObject item)
        {
            var type = _selectedObject.GetType();

            //Check if properties are cached. If yes, read directly form it.
            if (_viewModelToPropertiesCache.ContainsKey(type) && _viewModelToPropertiesCache[type].ContainsKey(tabName))
            {
                foreach (var viewModelPropery in _viewModelToPropertiesCache[type][tabName])
                {
                    if (viewModelPropery.GetGetMethod() == null) continue;
                    //Call the invoke method to copy the source object property value to the target properties.
                    _propertyNameValueMapping.Add(viewModelPropery, viewModelPropery.GetGetMethod().Invoke(_selectedObject, null));
                }
            }
            else
            {
                var properties = type.GetProperties();
                foreach (var viewModelPropery in properties)
                {
                    //Check for property exceptions
                    var break_loop = false;
                    //Save exceptions
                    if (_exceptionsList.ContainsKey(type))
                    {
                        var tabExceptions = _exceptionsList[type];
                        if (tabExceptions.ContainsKey(tabName))
                        {
                            var tabExceptionProperties = tabExceptions[tabName];
                            foreach (var tabExceptionProperty in tabExceptionProperties)
                            {
                                if (viewModelPropery.Name.Equals(tabExceptionProperty))
                                {
                                    // An exception-listed property with no public getter leaves
                                    // break_loop false, so it falls through to the binding check,
                                    // where the getter check skips it.
                                    if (viewModelPropery.GetGetMethod() != null)
                                    {
                                        _propertyNameValueMapping.Add(viewModelPropery, viewModelPropery.GetGetMethod().Invoke(_selectedObject, null));
                                        break_loop = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    //Copy value if property value is bound to the specified Tab Name
                    if (!break_loop && DependencyObjectHelper.GetDependencyObjectsWithBindingToProperty(item, viewModelPropery.Name).Any() && viewModelPropery.GetGetMethod() != null)
                    {
                        _propertyNameValueMapping.Add(viewModelPropery, viewModelPropery.GetGetMethod().Invoke(_selectedObject, null));
                    }
                }
            }
        }
    }
}
