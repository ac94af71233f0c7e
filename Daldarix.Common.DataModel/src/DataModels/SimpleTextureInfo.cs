namespace Daldarix.Common.DataModel.DataModels
{
	using System;
	using System.IO;
	using System.Xml.Serialization;
	using Interfaces;

	/// <summary>
	/// 	<see cref="SimpleTextureInfo"/> Object containing Texture information used by the Editor UI.
	/// </summary>
	[Serializable]
	public class SimpleTextureInfo : BaseDataModel, ISimpleTextureInfo
	{
		/// <summary> 
		/// 	Gets or sets the graphical image LOOKS and is given a location by the system. DATAMANAGED by the system.  
		/// </summary>  
		public string Image
		{
			get;
			set;
		}

		/// <summary>
		///	The indicated filename within the <see cref="Image"/> property.
		/// </summary>
        [XmlIgnore]
        public string FileName
        {
            // The file name part of Image; if Image is null, Path.GetFileName returns null.
            get { return Path.GetFileName(Image); }
        }

        /// <summary>
        ///     Gets or sets the Inventory reference to this texture (should there
        ///     be any) - this is DATAMANAGED by the system.
        /// </summary>
		public Guid RefInventoryTextureGuid
		{
			get;
			set;
		}

		/// <summary>
		/// 	Gets or sets the parameter name in the shader that this texture is
		/// 	to populate.  DATAMANAGED by the system.  How this matters is that
		/// 	you probably don't want to put a spec map into a diffuse input, or
		/// 	vice versa.
		/// </summary>
		public string ModulatedParameter
		{
			get;
			set;
		}

		/// <summary>
		/// 	Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="o">The object to compare with the current object. </param>
		/// <returns>
		/// 	true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <remarks>
        ///     Compares the image and the inventory reference guid rather than
        ///     the object references.
        /// </remarks>
		public override bool Equals(object o)
		{
			var info = o as SimpleTextureInfo;
			if (info != null)
			{
				// Two infos are equal only when both Image and RefInventoryTextureGuid match;
				// ModulatedParameter is not compared.
				if (string.Equals(this.Image, info.Image))
				{
					return this.RefInventoryTextureGuid.Equals(info.RefInventoryTextureGuid);
				}
				return false;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}
	}
}
