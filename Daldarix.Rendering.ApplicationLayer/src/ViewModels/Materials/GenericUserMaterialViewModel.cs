/*
 * Pushes edits made through a dynamic ExpandoObject of material parameter values back into the
 * data model's material. HookUpEvents subscribes HandlePropertyChanged to the expando's change
 * notifications, and Dispose removes that subscription. On each change the handler clones the
 * current material and finds the parameter with the changed property name. If the new value
 * differs from the stored one, it writes the value into the clone and submits the whole clone
 * through changer.ChangeProperty as the new "Material". BuildUi generates the editor control
 * separately from a GenericMaterialViewModel.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls.Dialogs;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
	public sealed class GenericUserMaterialViewModel : BaseUserMaterialViewModel, IDisposable
	{
		/// <summary>
		/// Stays true except while HandlePropertyChanged is submitting a change, so code that reads
		/// it can tell an update came from this handler.
		/// </summary>
		public bool AllowDataModelUpdate { get; private set; } = true;

		public GenericUserMaterialViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectDataStoreProvider, ICurrentViewportContextProvider currentViewportContextProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings, IAnimationAssetAccessor animationAssetAccessor, IUiPositionChanger positionChanger, IDeveloperSettings developerSettings, IComposerProductSettings productSettings)
			: base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, productSettings)
		{
			// Starts empty; nothing reaches HandlePropertyChanged until HookUpEvents is called.
			ExpandoPropertyDictionary = new ExpandoObject();
		}

		public void Dispose()
		{
			((INotifyPropertyChanged)ExpandoPropertyDictionary).PropertyChanged -= HandlePropertyChanged;
		}

		public void HookUpEvents()
		{
			((INotifyPropertyChanged)ExpandoPropertyDictionary).PropertyChanged += HandlePropertyChanged;
		}

		public void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// When a dispatcher is set, this throws unless the caller is on that dispatcher's
			// thread.
			if (Dispatcher != null) VerifyAccess();
			// The edit goes into a clone, and the clone is handed to the changer as a replacement
			// value, so the current material is not modified in place.
			GenericMdlMaterial cloneMaterial = (GenericMdlMaterial)DataModel.Material.Clone();

			var value = GetProperty(ExpandoPropertyDictionary, e.PropertyName);

			MaterialParameterItem parameterItem = cloneMaterial.FindMaterialParameterItem(e.PropertyName);

			// Reset to true once the switch has run.
			AllowDataModelUpdate = false;

			// Dispatches on the type of the stored value, so the expando value is cast to match
			// the parameter's current type.
			switch (parameterItem.ParameterValue)
			{
				case Color3F param:
				{
					// Colour values arrive from the UI as WPF Color and are converted to Color3F
					// before the comparison.
					Color3F value2 = ((System.Windows.Media.Color) value).ToColor3F();
					if (value2 != param)
					{
						parameterItem.ParameterValue = value2;
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				case Float2 param:
				{
					Float2 value2 = (Float2) value;
					if (value2 != param)
					{
						parameterItem.ParameterValue = value2;
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				case Float3 param:
				{
					Float3 value2 = (Float3) value;
					if (value2 != param)
					{
						parameterItem.ParameterValue = value2;
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				case bool param:
				{
					bool value2 = (bool) value;
					if (value2 != param)
					{
						parameterItem.ParameterValue = value2;
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				case double param:
				{
					// Doubles are compared with MathHelpers.DoubleEqual rather than !=.
					if (!MathHelpers.DoubleEqual((double) value, Convert.ToDouble(parameterItem.ParameterValue)))
					{
						parameterItem.ParameterValue = Convert.ToDouble(value);
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				case float param:
				{
					if (!MathHelpers.DoubleEqual(Convert.ToDouble(value), Convert.ToDouble(parameterItem.ParameterValue)))
					{
						// Converted back to single so the parameter keeps its float type.
						parameterItem.ParameterValue = Convert.ToSingle(value);
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				case int param:
				{
					// paramInt holds the new expando value and valueInt the stored one.
					int paramInt = (int) value;
					int valueInt = param;

					if (!MathHelpers.DoubleEqual(paramInt, valueInt))
					{
						parameterItem.ParameterValue = paramInt;
						changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					}

					break;
				}

				// Enum values are written and submitted with no equality check.
				case MdlEnum _:
					parameterItem.ParameterValue = (MdlEnum) value;
					changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					break;

				// The texture entry is rebuilt from the path string, and its inventory GUID is
				// carried over from the old entry. Image becomes null if the value is not a
				// string.
				case SimpleTextureInfo texParam:
					parameterItem.ParameterValue = new SimpleTextureInfo
					{
						Image = value as string,
						Active = true,
						RefInventoryTextureGuid = texParam.RefInventoryTextureGuid,
						ModulatedParameter = parameterItem.ParameterName
					};
					changer.ChangeProperty(DataModel, "Material", cloneMaterial);
					break;
			}

			AllowDataModelUpdate = true;
		}

		/// <summary>
		/// The sender must be an MdlEnum; its ParamName becomes the property name used for the
		/// lookup.
		/// </summary>
		public void ObjMemberInExpandoChanged(object sender, PropertyChangedEventArgs e)
		{
			MdlEnum mdlEnum = (MdlEnum)sender;
			HandlePropertyChanged(sender, new PropertyChangedEventArgs(mdlEnum.ParamName));
		}

		public ExpandoObject ExpandoPropertyDictionary { get; set; }

		/// <summary>
		/// ExpandoObject implements IDictionary&lt;string, object&gt;, so a missing name yields
		/// null here rather than throwing.
		/// </summary>
		public static object GetProperty(ExpandoObject expando, string propertyName)
		{
			return ((System.Collections.Generic.IDictionary<string, object>)expando).TryGetValue(propertyName, out var value) ? value : null;
		}

		public FrameworkElement ControlContent { get; set; }

		public void BuildUi(GenericMaterialViewModel materialViewModel)
		{
			this.ControlContent = MaterialUiGenerator.CreateControl(materialViewModel);
		}
	}
}
