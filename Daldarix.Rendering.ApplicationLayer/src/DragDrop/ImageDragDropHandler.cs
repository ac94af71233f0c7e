/*
 * Accepts one dragged image, either a local file path or a single web file view model, and decides
 * whether dropping it sets a viewport backplate or offers it as a texture for the material of the
 * part under the cursor. BeginDrag captures the source and starts in backplate mode, UpdateDrag
 * re-picks the part on each move and updates the mode and current part, ExecuteDrop acts on
 * whatever mode the last update left, and EndDrag clears everything. Fields carry state between
 * these calls, including a texture data model cached from its first lookup until EndDrag, so the
 * calls depend on this order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.NodeProperties;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.MainResources;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
	/// <summary>
	/// Handles dragging images to:
	/// - Textures when mouse is over a part in the scene
	/// - Viewport as a backplate
	/// </summary>
	public class ImageDragDropHandler : IDragDropHandler
	{
		// Private fields
		private static readonly List<string> allowedExtensions = new List<string>
		{
			".jpg",
			".png",
			".tif",
			".tiff",
			".dds",
			".bmp"
		};

		private readonly IDrawControlPicker drawControlPicker;
		private readonly DocumentViewModel documentViewModel;
		private readonly ViewportViewModel viewportViewModel;
		private readonly MainViewportController mainViewportController;
		private readonly IProjectDocumentHelpers projectDocumentHelpers;
		private readonly IEnvironmentManager environmentManager;
		private readonly ITextureManager textureManager;
		private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
		private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
		private readonly IImportPipeline importPipeline;
		private readonly IUiChanger uiChanger;
		/// <summary>
		/// At most one of these two sources is set by BeginDrag; ExecuteDrop tries the local path
		/// first.
		/// </summary>
		private string localDragImagePath;
		private IWebFileViewModel dragImageFile;
		/// <summary>
		/// Written only by SetImageDropMode; ExecuteDrop reads it instead of picking again at the
		/// drop point.
		/// </summary>
		private ImageDropMode mode;
		/// <summary>
		/// Cached by GetTextureNode and cleared by CleanupTextureNode.
		/// </summary>
		private IInventoryTextureDataModel texture;
		/// <summary>
		/// Non-null only while the mode is ColorTexture, which is the only mode in which
		/// ExecuteDrop dereferences it.
		/// </summary>
		private IPartInstanceDataModel currentPart;
		// Public constructors
		public ImageDragDropHandler(DocumentViewModel documentViewModel, ViewportViewModel viewportViewModel, IEnvironmentManager environmentManager, ITextureManager textureManager, IDrawControlPicker drawControlPicker, IProjectDocumentHelpers projectDocumentHelpers, MainViewportController mainViewportController, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportPipeline importPipeline, IUiChanger uiChanger, Daldarix.Common.DataModel.Interfaces.IProjectPackageDataStoreProvider projectDataStoreProvider)
		{
			this.documentViewModel = documentViewModel;
            this.projectDataStoreProvider = projectDataStoreProvider;
			this.importPipeline = importPipeline;
			this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
			this.viewportViewModel = viewportViewModel;
			this.mainViewportController = mainViewportController;
			this.projectDocumentHelpers = projectDocumentHelpers;
			this.drawControlPicker = drawControlPicker;
			this.environmentManager = environmentManager;
			this.textureManager = textureManager;
			this.uiChanger = uiChanger;
		}

		// Public methods
		public bool CanHandleDataObject(IDataObject dataObject)
		{
			return false;
		}

		public bool CanHandleFile(string filename)
		{
			string extension = Path.GetExtension(filename);
			// Lowercasing makes the match case-insensitive, so "photo.PNG" gives ".png" and is
			// accepted; a name with no extension gives an empty string and is rejected.
			return !String.IsNullOrEmpty(extension) && allowedExtensions.Contains(extension.ToLowerInvariant());
		}

		public bool CanHandleFiles(string[] files)
		{
			return false;
		}

		public DragDropEffects BeginDrag(IDataObject dataObject)
		{
			// Reset both sources so a value from an earlier drag cannot be dropped again.
			localDragImagePath = null;
			dragImageFile = null;
			var droppedData = dataObject.GetData(DataFormats.FileDrop, true);
			var files = droppedData as string[];
			// Exactly one path is required; dropping two files fails this test and the
			// IFileViewModel cast, so the result is None.
			if (files != null && files.Length == 1)
			{
				localDragImagePath = files[0];
				viewportViewModel.IsActiveDropTarget = true;
				viewportViewModel.DropContents = Path.GetFileName(localDragImagePath);
				// Backplate is the starting mode until UpdateDrag finds a part under the cursor.
				SetImageDropMode(ImageDropMode.Backplate);

				return DragDropEffects.Link;
			}
			var proFiles = droppedData as IFileViewModel[];
			if (proFiles != null && proFiles.Length == 1 )
			{
				// Only web file view models are accepted; other IFileViewModel kinds fall through
				// to None.
				dragImageFile = proFiles[0] as IWebFileViewModel;
				if (dragImageFile != null)
				{
                    // A file that is still downloading cannot be used yet, so the user is told and
                    // the drag is refused.
                    if (dragImageFile.IsDownloading)
                    {
                        viewportViewModel.Context.Get<INotifications>().Show(ApplicationLayerResource.PAL_Asset_Download, NotificationButtons.Ok, NotificationTypes.AssetInformation);
                        return DragDropEffects.None;
                    }

					viewportViewModel.IsActiveDropTarget = true;
					viewportViewModel.DropContents = dragImageFile.ParsingName;
					SetImageDropMode(ImageDropMode.Backplate);

					return DragDropEffects.Link;
				}
			}

			return DragDropEffects.None;
		}

		public DragDropEffects UpdateDrag(Point point)
		{
			// try to pick a part under cursor
			var assembly = drawControlPicker.PickPart(point);

			// Three outcomes: a part with a material allows a texture drop, a part without one
			// refuses the drop, and empty space falls back to a backplate.
			if (assembly != null)
			{
				if (assembly.Material != null)
				{
					SetImageDropMode(ImageDropMode.ColorTexture);
					currentPart = assembly;
				}
				else
				{
					// The mode is still set so the viewport shows the error text while the effect
					// is None.
					SetImageDropMode(ImageDropMode.ErrorNoMaterialAssigned);
					currentPart = null;
					return DragDropEffects.None;
				}
			}
			else
			{
				SetImageDropMode(ImageDropMode.Backplate);
				currentPart = null;
			}

			return DragDropEffects.Link;
		}

		public void ExecuteDrop(DragEventArgs e, Point point)
		{
			if (mode == ImageDropMode.Backplate)
			{
				if (!String.IsNullOrEmpty(localDragImagePath))
				{
					// If the local file is missing, execution falls through to the web file check.
					if (File.Exists(localDragImagePath))
					{
						environmentManager.NewBackplate(localDragImagePath, documentViewModel.CurrentTab == DocumentViewTabs.SceneTab); // don't add to recent files in product view
						return;
					}
				}

				// A web file is used only once its local copy exists.
				if (dragImageFile != null && File.Exists(dragImageFile.FullLocalPath))
				{
					environmentManager.NewBackplate(dragImageFile, false);
					return;
				}
			}
			else if (mode == ImageDropMode.ColorTexture)
			{
				// The cast yields null for other view model types, and ApplyTextureToMaterial then
				// shows no popup.
				var materialViewModel = documentViewModel.FindViewModelFor(currentPart.Material) as BaseMaterialViewModel;
				// Measured relative to the view so the popup can be placed next to the drop point.
				var viewPosition = e.GetPosition(mainViewportController.View);

			    if (localDragImagePath != null)
			    {
			        if (File.Exists(localDragImagePath))
			        {
			            ApplyTextureToMaterial(materialViewModel, viewPosition, localDragImagePath);
			            return;
			        }
			    }

				if (this.dragImageFile != null)
				{
				    var selectedImage = this.dragImageFile;
				    if (File.Exists(selectedImage.FullLocalPath))
				    {
				        // The web file is passed to the texture manager, and its callback receives
				        // the path that is turned into a texture.
				        this.textureManager.LoadTexture(selectedImage, filePath => ApplyTextureToMaterial(materialViewModel, viewPosition, filePath));
				    }
				}
			}
		}

		private void ApplyTextureToMaterial(BaseMaterialViewModel materialViewModel,
			Point viewPosition, string texturePath)
		{
			// The texture is looked up, and possibly built and acquired, before the view model
			// null check below.
			IInventoryTextureDataModel textureNode = GetTextureNode(texturePath);

			if (materialViewModel != null && textureNode != null)
			{
				ShowTextureSelectorPopup(materialViewModel, textureNode, viewPosition);
			}
		}

		public void EndDrag()
		{
			CleanupTextureNode();
			currentPart = null;
			localDragImagePath = null;
			dragImageFile = null;
		}

		// Private methods
		private void SetImageDropMode(ImageDropMode newMode)
		{
			mode = newMode;

			switch (mode)
			{
				case ImageDropMode.Backplate:
					viewportViewModel.DropInfo = MainResource.M_New_Backplate;
					viewportViewModel.ShowDarkeningMask = true;
					break;
				case ImageDropMode.ColorTexture:
					viewportViewModel.DropInfo = CommonResource.C_Load_Texture;
					viewportViewModel.ShowDarkeningMask = false;
					break;
				case ImageDropMode.ErrorNoMaterialAssigned:
					viewportViewModel.DropInfo = ApplicationLayerResource.IDDH_Cannot_apply_texture_DropInfo;
					viewportViewModel.ShowDarkeningMask = false;
					break;
			}
		}

		private IInventoryTextureDataModel GetTextureNode(string texturePath)
		{
			// Once cached, later calls in the same drag return the first texture whatever path
			// they are given.
			if (texture == null && !String.IsNullOrEmpty(texturePath))
			{
				texture = projectDocumentHelpers.FindOrBuildTexture(
					texturePath, true);

                // If there's no asset for this texture yet, create it
                if (!this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(texture))
                {
                    using (var importSession = this.importPipeline.InitiateSession())
                    {
                        this.projectAssetAcquisitionManager.AcquireAssets(importSession, new IAssetHandleDataModel[] {texture},
                            new DummyProgressState());
                    }
                }
			}
			return texture;
		}

		private void CleanupTextureNode()
		{
			// Without this reset, the next drag would reuse the previous drag's texture.
			texture = null;
		}

		private void ShowTextureSelectorPopup(BaseMaterialViewModel materialViewModel,
			IInventoryTextureDataModel textureDataModel, Point viewPosition)
		{
			// Generic materials use a generated selection view; all other materials go through
			// TextureSelectorViewModel.
			var genericMaterialViewModel = materialViewModel as GenericMaterialViewModel;
			if (genericMaterialViewModel != null)
			{
				// The texture is stored on the view model before the view is generated from it.
				genericMaterialViewModel._cachedTextureSelectorTexture = textureDataModel;
				var textureSelectorView = MaterialUiGenerator.CreateTextureSelectionView(genericMaterialViewModel);
				var genericTextureSelector = new PopupEditor
				{
					Content = textureSelectorView,
					Title = CommonResource.C_Load_Texture,
					ArrowPlacement = System.Windows.Controls.Primitives.PlacementMode.Top
				};
				// Keeps the popup's open state in line with the view model's
				// IsTextureSelectorPopupOpen property.
				materialViewModel.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "IsTextureSelectorPopupOpen")
						genericTextureSelector.IsOpen = materialViewModel.IsTextureSelectorPopupOpen;
				};
				genericTextureSelector.PlaceRelativeToElement(mainViewportController.View, viewPosition);
				// Opening goes through DelayInvoke on the main dispatcher instead of setting
				// IsOpen directly here.
				DelayInvoke.OnMainDispatcher(() =>
				{
					genericTextureSelector.IsOpen = true;
				}, TimeSpan.Zero);
			}
			else
			{
				var viewModel = new TextureSelectorViewModel(materialViewModel as MaterialViewModel, textureDataModel, uiChanger);

				var view = new TextureSelectorView
				{
					DataContext = viewModel
				};
				var textureSelector = new PopupEditor
				{
					Content = view,
					Title = CommonResource.C_Load_Texture,
					ArrowPlacement = System.Windows.Controls.Primitives.PlacementMode.Top
				};
				// Closing the selector through its view model closes the popup too.
				viewModel.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "IsOpen")
						textureSelector.IsOpen = viewModel.IsOpen;
				};
				textureSelector.PlaceRelativeToElement(mainViewportController.View, viewPosition);
				DelayInvoke.OnMainDispatcher(() =>
				{
					textureSelector.IsOpen = true;
				}, TimeSpan.Zero);
			}
		}
	}
}
