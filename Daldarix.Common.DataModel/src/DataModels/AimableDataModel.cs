namespace Daldarix.Common.DataModel.DataModels
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Xml.Serialization;
	using Daldarix.Common.Base.Mesh;
	using Daldarix.Common.Base.Types;
	using Interfaces;

	/// <summary>
	/// 	This class allows the drawable to be conditionally made aimable. If the IsAimable flag is set,
	/// 	allsender aimable components can point at this one. This target DM will be stuffed with the
	/// 	matrix of the aimed at object.
	/// </summary>
	[Serializable]
	[Obfuscation(Exclude = true)]
	public class AimableDataModel : PositionableDataModel, IAimableDataModel
	{
		/// <summary>
		/// Objects start out aimable; the flag must be cleared to opt out.
		/// </summary>
		private bool isAimable = true;
		private Matrix34 target;
		/// <summary>
		/// Listed in LinkReferences when set, so it is a link, not owned data.
		/// </summary>
		private IPositionableDataModel aimParentTransform;

		/// <summary>
		/// 	Gets or sets a value indicating whether or not the object can be aimed at.
		/// </summary>
		public bool IsAimable
		{
			get
			{
				return isAimable;
			}

			set
			{
				isAimable = value;
				RaiseThisPropertyChanged("IsAimable");
			}
		}

		/// <summary>
		/// 	Gets or sets the target matrix.
		/// </summary>
		public Matrix34 Target
		{
			get
			{
				return target;
			}

			set
			{
				target = value;
				RaiseThisPropertyChanged("Target");
			}
		}

		/// <summary>
		/// 	Gets or sets the transform that is to be used by the parenting algorithm.
		/// </summary>
		public IPositionableDataModel AimParentTransform
		{
			get
			{
				return aimParentTransform;
			}

			set
			{
				aimParentTransform = value;
				RaiseThisPropertyChanged("AimParentTransform");
			}
		}

		/// <summary>
		/// 	This is a list of the other DataModels whose IDs are referenced by this DataModel.
		/// 	For example, a Corvette may hold a collection of RimDataModel IDs, and have knowledge of 
		/// 	a RimHandle.  An instance of a Corvette wouldn't "contain" wheels as data objects, but there
		/// 	might be a LinkReference to all the Rim IDs.
		/// </summary>
		public override IEnumerable<IBaseDataModel> LinkReferences
		{
			get
			{
				foreach (var linkReference in base.LinkReferences)
				{
					yield return linkReference;
				}
				// No parent transform means only the base references are returned.
				if(AimParentTransform != null)
				{
					yield return AimParentTransform;
				}
			}
		}
	}
}
