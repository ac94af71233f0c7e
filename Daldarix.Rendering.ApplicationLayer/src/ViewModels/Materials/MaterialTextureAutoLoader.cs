/*
 * Given a texture file picked for one material map slot, suggests files in the same folder for the
 * other slots. Base names are derived by cutting that slot's suffix out of the file name.
 * Same-extension files that contain a base name plus another slot's suffix are then collected.
 * AskUserForAutoLoad lists the suggestions and asks the user yes or no. For example, with suffixes
 * "_diff" and "_nrm", choosing brick_diff.png for the first slot suggests brick_nrm.png for the
 * second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls.Dialogs;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
	[Obfuscation(Exclude = true)]
	public class MaterialTextureAutoLoader
	{
		public MaterialTextureAutoLoader(
			IDictionary<String, MaterialTextureDescriptor> textureDescriptors)
		{
			this.TextureDescriptors = textureDescriptors;
		}

		public IDictionary<String, String> FindAutoLoadFiles(
			String mapItem,
			String file)
		{
			String directory = Path.GetDirectoryName(file);
			// A missing or empty directory gives an empty result instead of an exception.
			if (!Directory.Exists(directory))
			{
				return new Dictionary<String, String>();
			}

			return this.AutoLoadSuggestions(
				directory,
				Path.GetExtension(file),
				this.AutoLoadBasenames(mapItem, Path.GetFileName(file)),
				mapItem);
		}

		public void AskUserForAutoLoad(
			IDictionary<String, String> autoLoad,
			out Boolean autoLoadAskUser,
			out Boolean autoLoadResult)
		{
			// Keys without a descriptor are left out of the message.
			String message = NodePropertiesResource.NP_Auto_Load_Message + "\n\n";
			foreach (KeyValuePair<String, String> kv in autoLoad)
			{
				if (this.TextureDescriptors.ContainsKey(kv.Key))
				{
					message += String.Format("{0}: {1}\n", this.TextureDescriptors[kv.Key].Label, Path.GetFileName(kv.Value));
				}
			}

			INotificationResults result = TextMessageBox.Show(message, NotificationButtons.YesNo, NotificationTypes.GenericQuestion, true);

			// autoLoadAskUser becomes false when the user ticks the don't-show-again option.
			autoLoadAskUser = !result.DontShowAgain;
			autoLoadResult = result.NotificationResult == NotificationResult.Yes;
		}

		private IDictionary<String, MaterialTextureDescriptor> TextureDescriptors { get; }

		private IList<String> AutoLoadBasenames(String mapItem, String filename)
		{
			HashSet<String> basenames = new HashSet<String>();
			// mapItem must be a key of TextureDescriptors, or the indexer throws
			// KeyNotFoundException.
			foreach (String suffix in this.TextureDescriptors[mapItem].SuffixList)
			{
				if (filename.Contains(suffix, StringComparison.OrdinalIgnoreCase))
				{
					// Remove cuts from the first suffix match to the end, so "brick_diff_v2.png"
					// with "_diff" gives "brick".
					basenames.Add(filename.Remove(filename.IndexOf(suffix, StringComparison.OrdinalIgnoreCase)));
				}
			}

			// The HashSet drops duplicate base names, and sorting by length makes shorter ones try
			// first.
			return basenames.OrderBy(x => x.Length).ToList();
		}

		private IDictionary<String, String> AutoLoadSuggestions(
			String dir,
			String extension,
			IList<String> basenames,
			String mapItem)
		{
			Dictionary<String, String> autoLoadSuggestions = new Dictionary<String, String>();
			foreach (KeyValuePair<String, MaterialTextureDescriptor> kv in this.TextureDescriptors)
			{
				// The slot being loaded is skipped, so it never suggests a file for itself.
				if (!String.Equals(kv.Key, mapItem))
				{
					foreach (String basename in basenames)
					{
						foreach (String suffix in kv.Value.SuffixList)
						{
							foreach (String file in Directory.GetFiles(dir))
							{
								// The base-name check is case-sensitive while the suffix check is
								// not. Removing the base name first stops the suffix from matching
								// inside it.
								if (String.Equals(Path.GetExtension(file), extension, StringComparison.OrdinalIgnoreCase)
								    && file.Contains(basename)
								    && file.Replace(basename, String.Empty).Contains(suffix, StringComparison.OrdinalIgnoreCase))
								{
									// Only the first matching file is taken, and the checks below
									// stop the outer loops once a slot has a suggestion.
									autoLoadSuggestions.Add(kv.Key, file);
									break;
								}
							}

							if (autoLoadSuggestions.ContainsKey(kv.Key))
							{
								break;
							}
						}

						if (autoLoadSuggestions.ContainsKey(kv.Key))
						{
							break;
						}
					}
				}
			}

			return autoLoadSuggestions;
		}
	}
}
