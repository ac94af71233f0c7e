/*
 * Loads and saves the user's render profiles as an XML-serialized list in the product's user data
 * folder. When that file is missing, preset profiles are read from an embedded resource, given the
 * current date and the user's images folder, the default is renamed to its localized name, all
 * others are locked, and the list is written so later calls read the file. Save failures are
 * logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.RenderingResources;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public class RenderProfilesDataProvider
	{
		private const string RENDER_PROFILE_FILE_NAME = "RenderProfiles.xml";
		/// <summary>
		/// Fixed in the constructor from the product folder; every read and write uses this one
		/// file.
		/// </summary>
		private readonly string renderProfileXmlPath;

		public RenderProfilesDataProvider(IUserApplicationDataFolders userApplicationDataFolders, IUserSettings userSettings)
		{
            renderProfileXmlPath = Path.Combine(userApplicationDataFolders.ProductFolder, RENDER_PROFILE_FILE_NAME);
            _userSettings = userSettings;
        }

        /// <summary>
        /// Errors reading an existing file are not caught and reach the caller; a deserialized
        /// value that is not a List&lt;RenderProfile&gt; yields an empty list.
        /// </summary>
        public IEnumerable<RenderProfile> GetRenderProfiles()
		{
			if (!File.Exists(renderProfileXmlPath))
			{
				var rpList = LoadPresetRenderProfiles().ToList();
				foreach (RenderProfile rp in rpList)
				{
					// Every preset except the one carrying the localized default name is locked,
					// leaving only the default profile unlocked.
					if (rp.Name != RenderingOptionsResource.RO_RenderProfile)
					{
						rp.Locked = true;
					}
				}
				SaveRenderProfiles(rpList);
				return rpList;
			}
			using (FileStream fileStream = File.OpenRead(renderProfileXmlPath))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(List<RenderProfile>));
				return (serializer.Deserialize(fileStream) as List<RenderProfile>) ?? new List<RenderProfile>();
			}
		}

		/// <summary>
		/// File.Create overwrites any existing file. Exceptions are only logged, so the caller
		/// cannot tell that a save failed.
		/// </summary>
		public void SaveRenderProfiles(IEnumerable<RenderProfile> profiles)
		{
			try
			{
				var rpList = new List<RenderProfile>(profiles);

				using (FileStream fileStream = File.Create(renderProfileXmlPath))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(List<RenderProfile>));
					serializer.Serialize(fileStream, rpList);
				}
			}
			catch (Exception ex)
			{
				_log.Error("Unable to save render profiles", ex);
			}
		}

		/// <summary>
		/// Reads the embedded preset list and localizes and stamps each profile. On an exception
		/// after the list has been read, the list is cleared, so callers get no presets instead of
		/// partly updated ones.
		/// </summary>
		private IEnumerable<RenderProfile> LoadPresetRenderProfiles()
		{
			var assembly = Assembly.GetExecutingAssembly();
			var resourceName = "Daldarix.Rendering.ApplicationLayer.Resources.RenderProfiles.xml";

			var renderProfileList = new List<RenderProfile>();
			try
			{
				using (Stream stream = assembly.GetManifestResourceStream(resourceName))
				using (StreamReader reader = new StreamReader(stream))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(List<RenderProfile>));
					renderProfileList = serializer.Deserialize(stream) as List<RenderProfile>;
				}
                foreach (RenderProfile profile in renderProfileList)
                {
                    // The embedded name is swapped for the localized one, and GetRenderProfiles
                    // later leaves that profile unlocked.
                    if (profile.Name.Equals("Default Profile"))
                    {
                        profile.Name = RenderingOptionsResource.RO_RenderProfile;
                    }
                    profile.CreationDate = DateTime.Now;
                    // New presets write their output to the user's images folder.
                    profile.RenderDefinition.OutputPath = _userSettings.ImagesFolder;
                }
                SaveRenderProfiles(renderProfileList);
			}
			catch (Exception)
			{
				renderProfileList.Clear();
			}
			return renderProfileList;
		}

		private static ILog _log = LogManager.GetLogger();
		private IUserSettings _userSettings;
	}
}
