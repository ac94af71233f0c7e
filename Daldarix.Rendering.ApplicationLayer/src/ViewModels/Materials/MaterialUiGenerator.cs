/*
 * Builds the WPF editing panel for a generic material at runtime and provides the helpers that
 * later add, remove and select texture banks inside it. CreateControl returns a TabControl with
 * General, Texture, Texture Mapping and Information tabs. It registers the key elements in a
 * NameScope on that tab control, so AddTextureBank, RemoveTextureBank, SelectTextureBank and
 * HookUpButton can find them again by name through FindName on the control they are handed. For
 * each visible attribute of the material definition, it makes sure the MDL material has a
 * parameter item, copies that item's value into the view model's ExpandoObject, and binds a typed
 * control to that expando entry inside a per-group Expander. Styles and templates are looked up
 * from application resources during type initialization, so application resources must be loaded
 * before any member is touched, and Setup should run first so right-click menus have a builder.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Iray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.MaterialResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls.Converters;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.Multi;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ImportDialog;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI;
using Daldarix.Presentation.BasicControls.ContextMenuButton;
using Daldarix.UI.Commands;
using Daldarix.UI.NodeProperties;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    public static class MaterialUiGenerator
    {
        /// <summary>
        /// These strings are both the Name values and the keys registered in the main tab control's
        /// NameScope; the lookup helpers further down pass the same constants to FindName, so
        /// renaming one side alone breaks every lookup.
        /// </summary>
        private static readonly string MAIN_TAB_CONTROL_NAME = "MainTabControl";
        private static readonly string GENERAL_TAB_ITEM_NAME = "GeneralTabItem";
        private static readonly string TEXTURE_TAB_ITEM_NAME = "TextureTabItem";
        private static readonly string MDL_INFO_TAB_ITEM_NAME = "MdlInfoTabItem";
        private static readonly string TEX_MAP_TAB_ITEM_NAME = "TexMapTabItem";
        private static readonly string TEXTURE_BANK_TAB_CONTROL_NAME = "TextureBankTabControl";

        /// <summary>
        /// Resolved once, when the static fields are first initialized; FindResource throws if a
        /// key is missing, and the as-cast leaves the field null if the resource has another type.
        /// </summary>
        private static readonly Style horizontalTextTabControlStyle =
            Application.Current.FindResource("HorizontalTextTabControlStyle") as Style;

        private static readonly Style horizontalTextTabItemStyle =
            Application.Current.FindResource("HorizontalTextTabItemStyle") as Style;

        private static readonly Style AddTextureButtonStyle =
            Application.Current.FindResource("AddTextureButtonStyle") as Style;

        private static readonly Style TextureSelectorButtonStyle =
            Application.Current.FindResource("TextureSelectorButtonStyle") as Style;

        private static readonly Style TextBoxStyle =
            Application.Current.FindResource("DarkRecessedTextBoxStyle") as Style;

        private static readonly Style ContextMenuExportButtonStyle =
            Application.Current.FindResource("ContextMenuExportButtonStyle") as Style;

        private static readonly Style ContextMenuDeleteButtonStyle =
            Application.Current.FindResource("ContextMenuDeleteButtonStyle") as Style;

        private static readonly Style ContextMenuRefreshButtonStyle =
            Application.Current.FindResource("ContextMenuRefreshButtonStyle") as Style;

        /// <summary>
        /// Header template applied to every texture bank tab created by AddTextureBank.
        /// </summary>
        private static readonly DataTemplate textureBankTabItemTemplate =
            Application.Current.FindResource(
                "MaterialMapTabHeaderTemplate") as DataTemplate;

        /// <summary>
        /// Replaces the default template of the texture bank TabControl built in CreateControl.
        /// </summary>
        private static readonly ControlTemplate textureBankTabControlTemplate =
            Application.Current.FindResource(
                "MaterialNodeTexturesTabControlTemplate") as ControlTemplate;

        /// <summary>
        /// Shared by every panel this class builds; TextureItemRightClick reads it with a
        /// null-conditional call, so before Setup runs a right click just leaves the button without
        /// a context menu.
        /// </summary>
        private static IContextMenuBuilder _menuBuilder;

        /// <summary>
        /// Stores the builder used for texture button context menus; a later call replaces it for
        /// all existing and future panels.
        /// </summary>
        public static void Setup(IContextMenuBuilder builder)
        {
            _menuBuilder = builder;
        }

        /// <summary>
        /// Returns the main tab control even when the material has no generic attribute set or is
        /// not a GenericMdlMaterial; in that case the General tab holds only the name box, while
        /// the texture, mapping and information tabs are still built.
        /// </summary>
        public static FrameworkElement CreateControl(GenericMaterialViewModel genMatVm)
        {
            GenericUserMaterialViewModel genericMaterialViewModel =
                genMatVm.GenericUserMaterialViewModel;

            var mainTabControl = new TabControl
            {
                Name = MAIN_TAB_CONTROL_NAME,
                Style = horizontalTextTabControlStyle,
                DataContext = genericMaterialViewModel
            };
            var generalTabItem = new TabItem
            {
                Name = GENERAL_TAB_ITEM_NAME,
                Header = CommonResource.C_General,
                Style = horizontalTextTabItemStyle
            };
            var texturesTabItem = new TabItem
            {
                Name = TEXTURE_TAB_ITEM_NAME,
                Header = CommonResource.C_Texture,
                Style = horizontalTextTabItemStyle
            };
            // TwoWay with PropertyChanged lets the view model's CurrentMaterialTabTabItem and the
            // Texture Mapping tab's IsSelected drive each other; the converter with parameter
            // TextureMapping translates between the enum property and the boolean.
            Binding binding = new Binding("CurrentMaterialTabTabItem")
            {
                Source = genMatVm,
                Converter = new EnumToBooleanConverter(),
                ConverterParameter = "TextureMapping",
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            var textureMappingTabItem = new TabItem()
            {
                Name = TEX_MAP_TAB_ITEM_NAME,
                Header = CommonResource.C_Texture_Mapping,
                Style = horizontalTextTabItemStyle
            };
            textureMappingTabItem.SetBinding(TabItem.IsSelectedProperty, binding);

            var mdlFileInfoTabItem = new TabItem
            {
                Name = MDL_INFO_TAB_ITEM_NAME,
                Header = CommonResource.C_Information,
                Style = horizontalTextTabItemStyle
            };
            // RegisterName needs a NameScope to store names in, so the scope must be attached
            // before the RegisterName calls below; later FindName calls on this control resolve
            // through it.
            NameScope.SetNameScope(mainTabControl, new NameScope());
            mainTabControl.RegisterName(MAIN_TAB_CONTROL_NAME, mainTabControl);
            mainTabControl.RegisterName(GENERAL_TAB_ITEM_NAME, generalTabItem);
            mainTabControl.RegisterName(TEXTURE_TAB_ITEM_NAME, texturesTabItem);
            mainTabControl.RegisterName(TEX_MAP_TAB_ITEM_NAME, textureMappingTabItem);
            mainTabControl.RegisterName(MDL_INFO_TAB_ITEM_NAME, mdlFileInfoTabItem);
            // Order matters: the Texture tab must stay at index 1, because AddTextureBank and
            // SelectTextureBank switch to it with GetItemAt(1).
            mainTabControl.Items.Add(generalTabItem);
            mainTabControl.Items.Add(texturesTabItem);
            mainTabControl.Items.Add(textureMappingTabItem);
            mainTabControl.Items.Add(mdlFileInfoTabItem);
            var mainStackPanel = new StackPanel();
            mainStackPanel.Margin = new Thickness(0, 6, 0, 0);
            generalTabItem.Content = mainStackPanel;
            // The name box becomes the first child of the General panel, so that panel is never
            // empty when CreateGroupIfPossible checks Children.Count, and every group expander is
            // preceded by a separator.
            AddNameTextBox(mainStackPanel, genMatVm);
            var texturesTabStackPanel = new StackPanel();
            texturesTabStackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;

            texturesTabItem.Content = texturesTabStackPanel;
            // Two columns: the sync checkbox fills the star-sized left column, and the save,
            // delete and refresh buttons sit in the auto-sized right column.
            Grid textureButtonsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };
            var checkBox = new CheckBox()
            {
                Content = MaterialResource.TV_Sync_Textures_Checkbox,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // IsChecked has an explicit Source and always follows genMatVm.LinkTiling, while the
            // command bindings below have no Source and resolve against the inherited DataContext
            // of textureButtonsGrid, which changes with the selected texture bank.
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("LinkTiling")
            {
                Source = genMatVm
            });
            checkBox.SetBinding(ButtonBase.CommandProperty, new Binding("SyncTextureTilingCommand"));
            Grid.SetColumn(checkBox, 0);

            textureButtonsGrid.Children.Add(checkBox);
            StackPanel saveClearTexturePanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            var saveTextureContextButton = new ContextMenuButton
            {
                Style = ContextMenuExportButtonStyle,
                Margin = new Thickness(0, 6, 0, 6)
            };
            // Like the remove button, this command is looked up on whatever the SelectionChanged
            // handler last put into the grid's DataContext, so it acts on the currently selected
            // texture.
            saveTextureContextButton.SetBinding(
                ContextMenuButton.CommandProperty, new Binding("SaveTextureCommand"));
            saveClearTexturePanel.Children.Add(saveTextureContextButton);
            var removeTextureContextButton = new ContextMenuButton
            {
                Style = ContextMenuDeleteButtonStyle,
                Margin = new Thickness(0, 6, 0, 6)
            };
            removeTextureContextButton.SetBinding(
                ContextMenuButton.CommandProperty, new Binding("RemoveTextureCommand"));
            saveClearTexturePanel.Children.Add(removeTextureContextButton);
            // Unlike the save and remove buttons, the refresh command and its parameter are fixed
            // values, so this button works on the whole material regardless of which bank is
            // selected.
            var refreshTextureContextButton = new ContextMenuButton
            {
                Style = ContextMenuRefreshButtonStyle,
                Margin = new Thickness(0, 6, 0, 6),
                Command = MaterialCommands.RefreshMaterialTexturesFromDisk,
                CommandParameter = genMatVm
            };

            saveClearTexturePanel.Children.Add(refreshTextureContextButton);
            Grid.SetColumn(saveClearTexturePanel, 1);
            textureButtonsGrid.Children.Add(saveClearTexturePanel);
            texturesTabStackPanel.Children.Add(textureButtonsGrid);

            // Starts with no items; tabs are inserted later by AddTextureBank, and SelectedIndex 0
            // only takes effect once items exist.
            var textureBankTabControl = new TabControl
            {
                Name = TEXTURE_BANK_TAB_CONTROL_NAME,
                Style = horizontalTextTabControlStyle,
                Template = textureBankTabControlTemplate,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinWidth = 220,
                SelectedIndex = 0,
                DataContext = genMatVm
            };
            // Keeps the button grid and genMatVm.SelectedTexture in step with the selected bank.
            // The hard cast expects the tab DataContext to be a GenericTextureViewModel, which
            // AddTextureBank guarantees; with no selected tab, for example after the last bank is
            // removed, both become null.
            textureBankTabControl.SelectionChanged += (sender, args) =>
            {
                textureButtonsGrid.DataContext = (textureBankTabControl.SelectedItem as TabItem)?.DataContext;
                genMatVm.SelectedTexture = (GenericTextureViewModel) textureButtonsGrid.DataContext;
            };
            // Registered so AddTextureBank, RemoveTextureBank and SelectTextureBank can find this
            // control by name later.
            mainTabControl.RegisterName(TEXTURE_BANK_TAB_CONTROL_NAME, textureBankTabControl);
            texturesTabStackPanel.Children.Add(textureBankTabControl);

            var mdlInfoTabItemStackPanel = new StackPanel();
            mdlInfoTabItemStackPanel.Margin = new Thickness(0, 12, 0, 0);
            mdlFileInfoTabItem.Content = mdlInfoTabItemStackPanel;
            AddMdlInfo(mdlInfoTabItemStackPanel, genericMaterialViewModel);
            AddTextureMappingTab(genMatVm, textureMappingTabItem);
            // Everything below the guard needs both the definition's attribute set and an MDL
            // material to store parameter values in.
            var materialDefinitionInfo = genericMaterialViewModel.DataModel.MaterialDefinitionInfo();

            if (materialDefinitionInfo?.GenericMaterialAttributeSet == null ||
                !(genericMaterialViewModel.DataModel.Material is GenericMdlMaterial genericMdlMaterial))
            {
                return mainTabControl;
            }

            // Records which group names already have an Expander, so each group gets exactly one,
            // in the order its first attribute appears.
            List<string> groupNameList = new List<string>();
            foreach (var attribute in materialDefinitionInfo.GenericMaterialAttributeSet.Attributes)
            {
                // Hidden attributes get no control; they also get no parameter item and no expando
                // entry from this loop.
                if (attribute.Value.IsHidden == true)
                {
                    continue;
                }
                // The group Expander has to exist before AddControl runs, because
                // InsertIntoGroupExpander only places a control in an expander it can already
                // find.
                CreateGroupIfPossible(groupNameList, attribute.Value, mainStackPanel);
                // The path is the attribute key itself, read from the ExpandoObject, so each
                // control edits the expando member that AddOrUpdateAttributeAsProperty creates
                // under that same key below.
                Binding attributeBinding = new Binding(attribute.Key)
                {
                    Source = genericMaterialViewModel.ExpandoPropertyDictionary,
                    Mode = BindingMode.TwoWay
                };

                // Parameters the material does not yet contain are created from the definition's
                // default value and appended, so the casts in the switch below always have a value
                // to read.
                var tmpMaterialParameterItem = genericMdlMaterial.FindMaterialParameterItem(attribute.Key);
                if (tmpMaterialParameterItem == null)
                {
                    tmpMaterialParameterItem = tmpMaterialParameterItem ??
                        new MaterialParameterItem(attribute.Key, attribute.Value.Value);
                    genericMdlMaterial.MaterialParameterItemList.Add(tmpMaterialParameterItem);
                }

                // The control type is chosen from the definition's default value, but the value
                // copied into the expando comes from the parameter item; the casts assume both
                // share the same type.
                switch (attribute.Value.Value)
                {
                    // The color button works with media colors, so the stored Color3F is converted
                    // before going into the expando.
                    case Color3F _:
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, ((Color3F) tmpMaterialParameterItem.ParameterValue).ToMediaColor());
                        AddControl(mainStackPanel, attributeBinding, attribute, new LabeledColorButton(),
                            mainTabControl);
                        break;

                    case bool _:
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, (bool) tmpMaterialParameterItem.ParameterValue);
                        AddControl(mainStackPanel, attributeBinding, attribute, new CheckBox(), mainTabControl);
                        break;

                    case int _:
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, tmpMaterialParameterItem.ParameterValue);
                        // Ranged ints get a slider whose bounds come from MinRange and MaxRange;
                        // unbounded ints get a spinner.
                        if (attribute.Value.HasRange())
                        {
                            AddControl(mainStackPanel, attributeBinding, attribute, new LabeledIntTextAndSlider(),
                                mainTabControl);
                        }
                        else
                        {
                            AddControl(mainStackPanel, attributeBinding, attribute, new LabeledTextAndSpinner(),
                                mainTabControl);
                        }

                        break;

                    case float _:
                        // Floats are widened to double before being placed in the expando, so the
                        // bound controls see a double; for example 0.1f becomes
                        // 0.10000000149011612, not 0.1.
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, Convert.ToDouble((float) tmpMaterialParameterItem.ParameterValue));

                        if (attribute.Value.HasRange())
                        {
                            AddControl(mainStackPanel, attributeBinding, attribute, new LabeledTextAndSlider(),
                                mainTabControl);
                        }
                        else
                        {
                            AddControl(mainStackPanel, attributeBinding, attribute, new LabeledTextAndSpinner(),
                                mainTabControl);
                        }

                        break;

                    case double _:
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, tmpMaterialParameterItem.ParameterValue);
                        // Same slider-or-spinner choice as for float, but the double is stored
                        // without conversion.
                        if (attribute.Value.HasRange())
                        {
                            AddControl(mainStackPanel, attributeBinding, attribute, new LabeledTextAndSlider(),
                                mainTabControl);
                        }
                        else
                        {
                            AddControl(mainStackPanel, attributeBinding, attribute, new LabeledTextAndSpinner(),
                                mainTabControl);
                        }

                        break;
                    case MdlEnum enumAttribute:
                        // The combo box binds to the StrRep member of the enum object held in the
                        // expando, not to the entry itself, so a selection changes the enum object
                        // in place.
                        Binding enumAttributeBinding = new Binding(attribute.Key + ".StrRep")
                        {
                            Source = genericMaterialViewModel.ExpandoPropertyDictionary,
                            Mode = BindingMode.TwoWay
                        };

                        ((MdlEnum)tmpMaterialParameterItem.ParameterValue).Entries = enumAttribute.Entries;
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, tmpMaterialParameterItem.ParameterValue);
                        // The definition's entry list is copied onto the stored enum first, so the
                        // combo's ItemsSource and the enum being edited share the same options.
                        AddControl(mainStackPanel, enumAttributeBinding, attribute,
                            new LabeledComboBox(), mainTabControl);
                        ((MdlEnum) tmpMaterialParameterItem.ParameterValue).PropertyChanged +=
                            genericMaterialViewModel.ObjMemberInExpandoChanged;
                        break;

                    case SimpleFunction _ :
                        // A SimpleFunction is shown in a Float3 control, but
                        // CreateFrameWorkElementControl skips the value binding for it, so only
                        // the label and tooltip appear.
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, tmpMaterialParameterItem.ParameterValue);
                        AddControl(mainStackPanel, attributeBinding, attribute, new LabeledFloat3Control(),
                            mainTabControl);
                        break;

                    case Float2 _:
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, tmpMaterialParameterItem.ParameterValue);
                        AddControl(mainStackPanel, attributeBinding, attribute, new LabeledFloat2Control(),
                            mainTabControl);
                        break;

                    case Float3 _:
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, tmpMaterialParameterItem.ParameterValue);
                        AddControl(mainStackPanel, attributeBinding, attribute, new LabeledFloat3Control(),
                            mainTabControl);
                        break;

                    case SimpleTextureInfo _:
                        SimpleTextureInfo textureInfo = (SimpleTextureInfo) tmpMaterialParameterItem.ParameterValue;
                        // OneWay on the FileName member: the text box only displays the current
                        // file, and choosing another one goes through the LoadAnyTexture command
                        // set in CreateFrameWorkElementControl.
                        Binding fileNameAttributeBinding = new Binding(attribute.Key + ".FileName")
                        {
                            Source = genericMaterialViewModel.ExpandoPropertyDictionary,
                            Mode = BindingMode.OneWay
                        };
                        AddOrUpdateAttributeAsProperty(genericMaterialViewModel.ExpandoPropertyDictionary,
                            attribute.Key, textureInfo);
                        AddControl(mainStackPanel, fileNameAttributeBinding, attribute,
                            new LabeledBrowsableTextBox(), mainTabControl);
                        break;
                }
            }
            return mainTabControl;
        }

        /// <summary>
        /// Fills the Texture Mapping tab with a mapping view and a placeholder message, which share
        /// a grid cell. The whole tab content is shown only while IsTextured is true.
        /// </summary>
        private static void AddTextureMappingTab(GenericMaterialViewModel genMatVm, TabItem texMappingTabItem)
        {
            var textureMappingView = new TextureMappingView
            {
                DataContext = genMatVm.TextureMapping,
                Margin = new Thickness(0, 6, 0, 0)
            };

            // This binding replaces the DataContext set just above and keeps the view following
            // genMatVm.TextureMapping as that property changes.
            Binding binding = new Binding("TextureMapping")
            {
                Source = genMatVm,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            textureMappingView.SetBinding(FrameworkElement.DataContextProperty, binding);

            TextBlock textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.Bold,
                Text = NodePropertiesResource.MNV_Select_a_single_part_to_edit_Text,
                Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136)),
                Margin = new Thickness(12, 24, 12, 12)
            };

            // The placeholder and the mapping panel bind to the same TextureMapping property, one
            // through IsNullVisibilityConverter and the other through
            // IsNotNullVisibilityConverter, so their visibility switches together when
            // TextureMapping changes between null and a value.
            Binding bindingCheck = new Binding("TextureMapping")
            {
                Source = genMatVm,
                Converter = new IsNullVisibilityConverter(),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            textBlock.SetBinding(UIElement.VisibilityProperty, bindingCheck);

            LabeledControlsPanel texMapLabeledPanel = new LabeledControlsPanel();
            Binding bindingTextureMap = new Binding("TextureMapping")
            {
                Source = genMatVm,
                Mode = BindingMode.TwoWay,
                Converter = new IsNotNullVisibilityConverter(),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            texMapLabeledPanel.SetBinding(UIElement.VisibilityProperty, bindingTextureMap);
            texMapLabeledPanel.Content = textureMappingView;

            // Both children occupy the single cell of this grid; the text block is added last, so
            // it is drawn above the panel.
            Grid grid = new Grid();
            grid.Children.Add(texMapLabeledPanel);
            grid.Children.Add(textBlock);

            // The standard BooleanToVisibilityConverter turns IsTextured false into Collapsed,
            // hiding the whole mapping tab content.
            Binding materialTypeBinding = new Binding("IsTextured")
            {
                Source = genMatVm,
                Mode = BindingMode.OneWay,
                ValidatesOnDataErrors = true,
                Converter = new BooleanToVisibilityConverter(),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnValidationError = true
            };
            StackPanel mainStackPanel = new StackPanel();
            mainStackPanel.SetBinding(UIElement.VisibilityProperty, materialTypeBinding);
            mainStackPanel.Children.Add(grid);
            texMappingTabItem.Content = mainStackPanel;
        }

        /// <summary>
        /// Adds one Expander per distinct, non-empty group name. Attributes with no group get no
        /// expander and are later appended directly to the General panel.
        /// </summary>
        private static void CreateGroupIfPossible(List<string> groupNameList,
            GenericMaterialParameterAttributeEntry attribute,
            StackPanel generalTabStackPanel)
        {
            string groupName = attribute.GroupName;

            if (groupNameList.Contains(groupName) || String.IsNullOrEmpty(groupName))
            {
                return;
            }

            groupNameList.Add(attribute.GroupName);
            Expander expander = new Expander()
            {
                Name = Regex.Replace(groupName, @"[^a-zA-Z0-9]", "_"),
                Header = groupName,
                IsExpanded = true,
                Content = new StackPanel()
            };
            Separator separator = new Separator();
            // A separator is added only when something is already in the panel; since the name box
            // always comes first, every group is preceded by one.
            if (generalTabStackPanel.Children.Count != 0)
            {
                generalTabStackPanel.Children.Add(separator);
            }

            generalTabStackPanel.Children.Add(expander);
        }

        /// <summary>
        /// Only direct children of parentControl are searched, and the first Expander whose Header
        /// equals the group name wins; controls with no matching expander are appended to
        /// parentControl after everything already there.
        /// </summary>
        private static void InsertIntoGroupExpander(Panel parentControl,
            GenericMaterialParameterAttributeEntry attribute,
            UIElement controlToInsert)
        {
            Expander parentExpander = null;

            foreach (UIElement element in parentControl.Children)
            {
                if (!(element is Expander expander) ||
                    !expander.Header.Equals(attribute.GroupName))
                {
                    continue;
                }

                parentExpander = expander;
                break;
            }

            if (parentExpander?.Content is StackPanel expanderParent)
            {
                expanderParent.Children.Add(controlToInsert);
                return;
            }

            parentControl.Children.Add(controlToInsert);
        }

        /// <summary>
        /// ExpandoObject implements IDictionary of string to object, which allows keyed access. Add
        /// throws on an existing key, so existing members are overwritten and new ones added,
        /// giving one member per key however often CreateControl runs on the same view model.
        /// </summary>
        public static void AddOrUpdateAttributeAsProperty(ExpandoObject expando, string propertyName,
            object propertyValue)
        {
            IDictionary<string, object> attrs = expando;

            if (attrs.ContainsKey(propertyName))
            {
                attrs[propertyName] = propertyValue;
            }
            else
            {
                attrs.Add(propertyName, propertyValue);
            }
        }

        /// <summary>
        /// Puts a label and a text box bound TwoWay to genMatVm.Name at the top of the General tab.
        /// </summary>
        private static void AddNameTextBox(StackPanel generalTabPanel, GenericMaterialViewModel genMatVm)
        {
            StackPanel nameControlStackPanel = new StackPanel();

            TextBlock nameHeaderTextBlock =
                new TextBlock {Text = NodePropertiesResource.MNV_Appearance_Name_Label};
            // The Text set here is replaced by the binding applied below.
            TextBox nameTextBox = new TextBox
            {
                Text = genMatVm.Name,
                DataContext = genMatVm,
                Margin = new Thickness(0, 6, 0, 0),
                Height = 26,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Style = TextBoxStyle
            };
            IllegalCharValidationRule nameValidationRule = new IllegalCharValidationRule();
            // With PropertyChanged as trigger, the illegal-character rule checks every keystroke;
            // when it fails, the value is not written to Name and the box shows a validation
            // error.
            Binding nameBinding = new Binding("Name")
            {
                Source = genMatVm,
                Mode = BindingMode.TwoWay,
                ValidatesOnDataErrors = true,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnValidationError = true
            };
            nameBinding.ValidationRules.Add(nameValidationRule);
            nameTextBox.SetBinding(TextBox.TextProperty, nameBinding);

            nameControlStackPanel.Children.Add(nameHeaderTextBlock);
            nameControlStackPanel.Children.Add(nameTextBox);

            generalTabPanel.Children.Add(nameControlStackPanel);
        }

        /// <summary>
        /// Uniform attributes are inserted as plain controls, while non-uniform attributes are
        /// wrapped with an add-texture button registered on tabControl; either way the result goes
        /// into the attribute's group expander.
        /// </summary>
        private static void AddControl(Panel parentControl, Binding attributeBinding,
            KeyValuePair<string, GenericMaterialParameterAttributeEntry> attribute,
            FrameworkElement inControl, TabControl tabControl)
        {
            var frameworkElementControl = CreateFrameWorkElementControl(attributeBinding, attribute, inControl);

            FrameworkElement element = attribute.Value.IsUniform
                ? (FrameworkElement) frameworkElementControl
                : AddTextureWrap(frameworkElementControl, attribute.Key, tabControl);

            InsertIntoGroupExpander(parentControl, attribute.Value, element);
        }

        /// <summary>
        /// Configures the passed control by its runtime type: the label falls back from DisplayName
        /// to the attribute key, the tooltip from Description to the key, and the value property is
        /// bound to attributeBinding. Any other control type returns null, so callers must pass one
        /// of the listed types.
        /// </summary>
        private static FrameworkElement CreateFrameWorkElementControl(Binding attributeBinding,
            KeyValuePair<string, GenericMaterialParameterAttributeEntry> attribute,
            FrameworkElement frameworkElement)
        {
            switch (frameworkElement)
            {
                case LabeledColorButton colorControl:
                    colorControl.Label = attribute.Value.DisplayName ?? attribute.Key;
                    colorControl.ToolTip = attribute.Value.Description ?? attribute.Key;
                    colorControl.SetBinding(LabeledColorButton.ColorProperty, attributeBinding);
                    colorControl.Margin = new Thickness(0, 4, 12, 4);
                    return colorControl;

                case CheckBox booleanControl:
                    booleanControl.Content = attribute.Value.DisplayName ?? attribute.Key;
                    booleanControl.ToolTip = attribute.Value.Description ?? attribute.Key;
                    booleanControl.SetBinding(ToggleButton.IsCheckedProperty, attributeBinding);
                    booleanControl.Margin = new Thickness(1, 6, 0, 6);
                    return booleanControl;

                case LabeledTextAndSlider floatControl:
                    floatControl.Label = attribute.Value.DisplayName ?? attribute.Key;
                    floatControl.ToolTip = attribute.Value.Description ?? attribute.Key;
                    floatControl.Margin = new Thickness(0, 4, 12, 4);
                    floatControl.Minimum = Convert.ToDouble(attribute.Value.MinRange);
                    floatControl.Maximum = Convert.ToDouble(attribute.Value.MaxRange);
                    floatControl.SetBinding(LabeledTextAndSlider.ValueProperty, attributeBinding);
                    return floatControl;

                case LabeledIntTextAndSlider intControl:
                    intControl.Label = attribute.Value.DisplayName ?? attribute.Key;
                    intControl.ToolTip = attribute.Value.Description ?? attribute.Key;
                    // If a range bound is stored as a fractional number, Convert.ToInt32 rounds
                    // half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                    intControl.Minimum = Convert.ToInt32(attribute.Value.MinRange);
                    intControl.Maximum = Convert.ToInt32(attribute.Value.MaxRange);
                    intControl.SetBinding(LabeledIntTextAndSlider.ValueProperty, attributeBinding);
                    return intControl;

                case LabeledTextAndSpinner valueSpinner:
                    valueSpinner.Label = attribute.Value.DisplayName ?? attribute.Key;
                    valueSpinner.ToolTip = attribute.Value.Description ?? attribute.Key;
                    valueSpinner.SetBinding(LabeledTextAndSpinner.ValueProperty, attributeBinding);
                    return valueSpinner;

                case LabeledFloat2Control float2Control:
                    float2Control.Label = attribute.Value.DisplayName ?? attribute.Key;
                    float2Control.ToolTip = attribute.Value.Description ?? attribute.Key;
                    float2Control.SetBinding(LabeledFloat2Control.ValueProperty, attributeBinding);
                    return float2Control;

                case LabeledFloat3Control float3Control:
                    float3Control.Label = attribute.Value.DisplayName ?? attribute.Key;
                    float3Control.ToolTip = attribute.Value.Description ?? attribute.Key;
                    // SimpleFunction values are not Float3, so no value binding is made for them;
                    // the control is only labelled.
                    if (!(attribute.Value.Value is SimpleFunction))
                    {
                        float3Control.SetBinding(LabeledFloat3Control.ValueProperty, attributeBinding);
                    }

                    return float3Control;

                case LabeledBrowsableTextBox textBoxControl:
                    textBoxControl.SetBinding(LabeledBrowsableTextBox.PathProperty, attributeBinding);
                    textBoxControl.ToolTip = attribute.Value.Description ?? attribute.Key;
                    textBoxControl.Label = attribute.Value.DisplayName ?? attribute.Key;
                    // The attribute key is the command parameter, which tells LoadAnyTexture which
                    // parameter the chosen file belongs to.
                    textBoxControl.Command = MaterialCommands.LoadAnyTexture;
                    textBoxControl.CommandParameter = attribute.Key;
                    return textBoxControl;

                case LabeledComboBox comboBox:
                    comboBox.SetBinding(LabeledComboBox.SelectedItemProperty, attributeBinding);
                    // Options come from the definition's entries, the same list copied onto the
                    // stored enum in CreateControl.
                    comboBox.ItemsSource = ((MdlEnum) attribute.Value.Value).Entries;
                    comboBox.ToolTip = attribute.Value.Description ?? attribute.Key;
                    comboBox.Label = attribute.Value.DisplayName ?? attribute.Key;
                    return comboBox;
            }

            return null;
        }

        /// <summary>
        /// Places an add-texture button at the right edge and lets the input control fill the rest,
        /// because it is the last child and LastChildFill is set.
        /// </summary>
        private static DockPanel AddTextureWrap(FrameworkElement inputControl, string modulatedParameterName,
            TabControl tabControl)
        {
            var controlWithAddTextureButton = new DockPanel
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                LastChildFill = true
            };

            // The explicit null DataContext stops the button from inheriting the material view
            // model; HookUpButton later supplies the texture view model the context menu is built
            // for.
            var addTextureButton = new Button()
            {
                DataContext = null,
                Tag = modulatedParameterName,
                Style = AddTextureButtonStyle,
                HorizontalAlignment = HorizontalAlignment.Right,
                Command = MaterialCommands.SelectTextureBank,
                CommandParameter = modulatedParameterName,
                Margin = new Thickness(0, 0, 0, 6),
                VerticalAlignment = VerticalAlignment.Bottom,
                Height = 38,
                Width = 38
            };
            // The context menu is built again on every right press, so it always reflects the
            // button's current DataContext.
            addTextureButton.AddHandler(UIElement.PreviewMouseRightButtonDownEvent,
                new MouseButtonEventHandler(TextureItemRightClick));
            DockPanel.SetDock(addTextureButton, Dock.Right);

            // Registered under the parameter key in the main tab control's scope, which is how
            // HookUpButton finds this button again. Each key can be registered only once per
            // scope.
            tabControl.RegisterName(modulatedParameterName, addTextureButton);

            controlWithAddTextureButton.Children.Add(addTextureButton);
            controlWithAddTextureButton.Children.Add(inputControl);
            return controlWithAddTextureButton;
        }

        /// <summary>
        /// If the button's DataContext is not a TextureViewModel, the builder receives null.
        /// </summary>
        private static void TextureItemRightClick(object sender, MouseButtonEventArgs args)
        {
            var b = (Button) sender;
            var textureViewModel = b.DataContext as TextureViewModel;
            b.ContextMenu = _menuBuilder?.BuildContextMenuForSelection(textureViewModel);
        }

        /// <summary>
        /// Inserts a texture bank tab for viewModel's mapped parameter, selects it and brings the
        /// Texture tab to the front. Selecting the new tab raises SelectionChanged, which points
        /// the save and remove buttons and SelectedTexture at it. Returns silently if control has
        /// no bank tab control in its scope.
        /// </summary>
        public static void AddTextureBank(FrameworkElement control,
            GenericTextureViewModel viewModel, string displayName)
        {
            TabControl textureBankControl =
                (TabControl) control.FindName(TEXTURE_BANK_TAB_CONTROL_NAME);
            if (textureBankControl == null)
            {
                return;
            }

            string parameterName = viewModel.MappedParameterItem.ParameterName;
            // Name is what RemoveTextureBank matches on, and Tag is what ItemInsertIndex reads to
            // order banks, so both carry the parameter name.
            var bankItem = new TabItem
            {
                Header = displayName,
                Name = parameterName,
                HeaderTemplate = textureBankTabItemTemplate,
                Tag = parameterName,
                Width = 90,
                Height = 110,
                Margin = new Thickness(0, 6, 0, 0),
                DataContext = viewModel,
                Content = new TextureNodeView
                {
                    Focusable = false,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                }
            };
            textureBankControl.Items.Insert(ItemInsertIndex(viewModel, textureBankControl.Items), bankItem);
            bankItem.IsSelected = true;
            var mainControl = (TabControl) control.FindName(MAIN_TAB_CONTROL_NAME);
            mainControl.TabIndex = 1;
            // Index 1 is the Texture tab, as fixed by the order of Items.Add in CreateControl.
            mainControl.SelectedItem = mainControl.Items.GetItemAt(1);
        }

        /// <summary>
        /// Returns the position that keeps bank tabs in the material's parameter-list order. With
        /// parameters A, B, C, D and existing tabs A and D, adding C (list index 2) skips A (0),
        /// stops at D (3 &gt; 2) and returns D's position 1, giving A, C, D. Without an MDL
        /// material or a known parameter, it appends.
        /// </summary>
        private static int ItemInsertIndex(GenericTextureViewModel textureViewModel, ItemCollection items)
        {
            if (!(textureViewModel?.Material?.DataModel?.Material is GenericMdlMaterial material))
            {
                return items.Count;
            }

            int textureViewModelIndex = material.MaterialParameterItemList.FindIndex(
                new Predicate<MaterialParameterItem>(
                    // ReSharper disable once ArrangeDefaultValueWhenTypeNotEvident
                    x => x.ParameterName == textureViewModel.MappedParameterItem.ParameterName));

            if (textureViewModelIndex < 0)
            {
                return items.Count;
            }

            // Tabs whose Tag names a parameter missing from the list get index -1, which is never
            // greater, so they never mark the insertion point.
            foreach (object item in items)
            {
                if (!(item is TabItem tabItem) || !(tabItem.Tag is string itemParameterName))
                {
                    continue;
                }

                int itemParameterIndex = material.MaterialParameterItemList.FindIndex(
                    new Predicate<MaterialParameterItem>(
                        x => x.ParameterName == itemParameterName));

                if (itemParameterIndex > textureViewModelIndex)
                {
                    return items.IndexOf(item);
                }
            }

            return items.Count;
        }

        /// <summary>
        /// Looks up a registered element by name, normally an add-texture button registered by
        /// AddTextureWrap, and assigns it a texture view model. The name must be registered, or
        /// setting DataContext fails on a null button.
        /// </summary>
        public static Button HookUpButton(FrameworkElement control, string thingDing,
            GenericTextureViewModel textureViewModel = null)
        {
            Button b = (Button) control.FindName(thingDing);

            if (textureViewModel != null)
            {
                b.DataContext = textureViewModel;
            }

            return b;
        }

        /// <summary>
        /// Removes the first bank tab whose Name equals parameterName; if that tab was selected,
        /// the selection moves and SelectionChanged updates the button grid. Unknown names change
        /// nothing.
        /// </summary>
        public static void RemoveTextureBank(FrameworkElement control, string parameterName)
        {
            var tabControl = (TabControl) control.FindName(TEXTURE_BANK_TAB_CONTROL_NAME);
            if (tabControl == null)
            {
                return;
            }

            for (var tabItemIndex = 0; tabItemIndex < tabControl.Items.Count; tabItemIndex++)
            {
                TabItem tab = tabControl.Items.GetItemAt(tabItemIndex) as TabItem;
                if (tab.Name.Equals(parameterName))
                {
                    tabControl.Items.Remove(tab);
                    break;
                }
            }
        }

        /// <summary>
        /// Brings the Texture tab to the front, then selects the bank whose view model maps the
        /// same parameter as viewModel. The loop casts every item to a TabItem holding a
        /// GenericTextureViewModel, which holds for tabs added by AddTextureBank.
        /// </summary>
        public static void SelectTextureBank(FrameworkElement control, GenericTextureViewModel viewModel)
        {
            var mainControl = (TabControl) control.FindName(MAIN_TAB_CONTROL_NAME);
            mainControl.TabIndex = 1;
            // The main control lookup is not null-checked, so this method needs a control from
            // CreateControl, which always registers it.
            var setMainControlTab = mainControl.Items.GetItemAt(1) as TabItem;
            mainControl.SelectedItem = setMainControlTab;
            setMainControlTab.IsSelected = true;

            var textureBankControl =
                (TabControl) control.FindName(TEXTURE_BANK_TAB_CONTROL_NAME);
            if (textureBankControl == null)
            {
                return;
            }

            TabItem tabItem = null;
            foreach (var item in textureBankControl.Items)
            {
                if (((GenericTextureViewModel) ((TabItem) item).DataContext).MappedParameterItem.ParameterName.Equals(
                    viewModel.MappedParameterItem.ParameterName))
                {
                    tabItem = (TabItem) item;
                    break;
                }
            }

            if (tabItem == null)
            {
                return;
            }

            textureBankControl.SelectedItem = tabItem;
            tabItem.IsSelected = true;
            textureBankControl.TabIndex = tabItem.TabIndex;
        }

        /// <summary>
        /// Builds a row of 64-pixel texture selector buttons, one per non-uniform attribute, each
        /// bound to the texture view model mapped to that key or to null if none. Unlike
        /// CreateControl, it does not skip hidden attributes and expects the definition info and
        /// attribute set to be present.
        /// </summary>
        public static StackPanel CreateTextureSelectionView(GenericMaterialViewModel viewModel)
        {
            var parentStackPanel = new StackPanel {Orientation = Orientation.Horizontal};

            foreach (var attribute in viewModel.DataModel.MaterialDefinitionInfo().GenericMaterialAttributeSet
                .Attributes)
            {
                // The match is looked up before the uniform check, so it is also computed for
                // attributes that are then skipped.
                var textureViewModel = viewModel.TextureViewModels.FirstOrDefault(
                        x => x.MappedParameterItem.ParameterName.Equals(attribute.Key));

                if (attribute.Value.IsUniform)
                {
                    continue;
                }

                var button = new Button
                {
                    Name = attribute.Key,
                    DataContext = textureViewModel,
                    Style = TextureSelectorButtonStyle,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Command = viewModel.ApplyCachedTextureCommand,
                    CommandParameter = attribute.Key,
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Height = 64,
                    Width = 64
                };

                parentStackPanel.Children.Add(button);
            }

            return parentStackPanel;
        }

        /// <summary>
        /// Fills the Information tab with read-only module and definition details, and only when
        /// the asset handle is an MdlFileHandle. It reads the material's definition name without a
        /// check, so in that case Material must be a GenericMdlMaterial.
        /// </summary>
        private static void AddMdlInfo(StackPanel panel, GenericUserMaterialViewModel viewModel)
        {
            IInventoryMaterialDataModel dataModel = viewModel.DataModel;
            GenericMdlMaterial genericMdlMaterial = dataModel.Material as GenericMdlMaterial;
            MdlFileHandle mdlFileHandle = dataModel.AssetHandle as MdlFileHandle;

            if (mdlFileHandle == null)
            {
                return;
            }

            MdlMaterialDefinitionInfo mdlDefinition =
                mdlFileHandle.GetInfoForDefinition(genericMdlMaterial.MdlMaterialDataBaseName);
            // Each section is optional: the module expander needs ModuleInfo, and the definition
            // expander needs GetInfoForDefinition to return a result.
            MdlModuleInfo mdlModuleInfo = (MdlModuleInfo) mdlFileHandle.ModuleInfo;

            if (mdlModuleInfo != null)
            {
                var moduleExpander = new Expander();
                moduleExpander.Header = MaterialResource.M_MDL_Module_Information;
                moduleExpander.IsExpanded = true;
                var moduleInfoStackPanel = new StackPanel();
                LabeledTextBox labeledModuleName = new LabeledTextBox();
                labeledModuleName.Label = MaterialResource.M_MDL_Module_Name;
                labeledModuleName.Text = mdlModuleInfo.ModuleName;
                labeledModuleName.ToolTip = mdlModuleInfo.ModuleName;
                labeledModuleName.Margin = new Thickness(0, 10, 0, 0);
                labeledModuleName.TextWrapping = TextWrapping.NoWrap;
                labeledModuleName.TextBoxHorizontalAlignment = HorizontalAlignment.Stretch;
                labeledModuleName.IsReadOnly = true;
                moduleInfoStackPanel.Children.Add(labeledModuleName);
                LabeledTextBox labeledOriginalFileName = new LabeledTextBox();
                labeledOriginalFileName.Label = MaterialResource.M_MDL_Module_File_Name;
                labeledOriginalFileName.Text = mdlModuleInfo.OriginalFileName;
                labeledOriginalFileName.ToolTip = mdlModuleInfo.OriginalFileName;
                labeledOriginalFileName.Margin = new Thickness(0, 10, 0, 0);
                labeledOriginalFileName.TextWrapping = TextWrapping.NoWrap;
                // NaN means automatic height in WPF, so the box can grow to fit a horizontal
                // scroll bar under a long file name.
                labeledOriginalFileName.TextBoxHeight = double.NaN;
                labeledOriginalFileName.TextBoxHorizontalAlignment = HorizontalAlignment.Stretch;
                labeledOriginalFileName.TextBoxHorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                labeledOriginalFileName.IsReadOnly = true;
                moduleInfoStackPanel.Children.Add(labeledOriginalFileName);
                moduleExpander.Content = moduleInfoStackPanel;
                panel.Children.Add(moduleExpander);
                // The separator follows only the module section, dividing it from the definition
                // section that may come after it.
                panel.Children.Add(new Separator());
            }

            if (mdlDefinition != null)
            {
                var mdlDefinitionExpander = new Expander();
                mdlDefinitionExpander.Header = MaterialResource.M_MDL_Appearance_Information;
                mdlDefinitionExpander.IsExpanded = true;
                var mdlDefinitionStackPanel = new StackPanel();
                LabeledTextBox labeledDisplayName = new LabeledTextBox();
                labeledDisplayName.Label = MaterialResource.M_MDL_Display_Name;
                labeledDisplayName.Text = mdlDefinition.DisplayName;
                labeledDisplayName.ToolTip = mdlDefinition.DisplayName;
                labeledDisplayName.Margin = new Thickness(0, 10, 0, 0);
                labeledDisplayName.TextWrapping = TextWrapping.NoWrap;
                labeledDisplayName.TextBoxHorizontalAlignment = HorizontalAlignment.Stretch;
                labeledDisplayName.IsReadOnly = true;
                mdlDefinitionStackPanel.Children.Add(labeledDisplayName);
                LabeledTextBox labeledDescription = new LabeledTextBox();
                labeledDescription.Label = MaterialResource.M_MDL_Description;
                labeledDescription.Text = mdlDefinition.Description;
                labeledDescription.ToolTip = mdlDefinition.Description;
                labeledDescription.Margin = new Thickness(0, 10, 0, 0);
                labeledDescription.TextWrapping = TextWrapping.NoWrap;
                labeledDescription.TextBoxHorizontalAlignment = HorizontalAlignment.Stretch;
                labeledDescription.IsReadOnly = true;
                mdlDefinitionStackPanel.Children.Add(labeledDescription);
                LabeledTextBox labeledAuthor = new LabeledTextBox();
                labeledAuthor.Label = MaterialResource.M_MDL_Author;
                labeledAuthor.Text = mdlDefinition.Author;
                labeledAuthor.ToolTip = mdlDefinition.Author;
                labeledAuthor.Margin = new Thickness(0, 10, 0, 0);
                labeledAuthor.TextWrapping = TextWrapping.NoWrap;
                labeledAuthor.TextBoxHorizontalAlignment = HorizontalAlignment.Stretch;
                labeledAuthor.IsReadOnly = true;
                mdlDefinitionStackPanel.Children.Add(labeledAuthor);
                LabeledTextBox labeledCopyrights = new LabeledTextBox();
                labeledCopyrights.Label = MaterialResource.M_MDL_Copyright;
                labeledCopyrights.Text = mdlDefinition.Copyright;
                labeledCopyrights.Margin = new Thickness(0, 10, 0, 0);
                labeledCopyrights.TextWrapping = TextWrapping.NoWrap;
                labeledCopyrights.TextBoxHorizontalAlignment = HorizontalAlignment.Stretch;
                labeledCopyrights.TextBoxHorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                labeledCopyrights.TextBoxHeight = double.NaN;
                labeledCopyrights.IsReadOnly = true;
                mdlDefinitionStackPanel.Children.Add(labeledCopyrights);
                mdlDefinitionExpander.Content = mdlDefinitionStackPanel;
                panel.Children.Add(mdlDefinitionExpander);
            }
        }
    }
}
