namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Reflection;

	/// <summary>
	/// Validation information about the URIs an asset references
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	public interface IValidationInfo : ICloneable
	{
		/// <summary>
		/// Indicates whether the model contains tessellatable data.
		/// </summary>
		bool ContainsTessellatableData { get; }

		/// <summary>
		/// Gets the number of referenced URIs.
		/// </summary>
		int ReferencedUriCount { get; }

		/// <summary>
		/// Registers a URI with the validation info.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <param name="lastModified">The data and time last modified.</param>
		/// <param name="containsTessellatableData">True if the given URI references
		/// tessellatable data.</param>
		void RegisterUri( Uri uri, DateTime lastModified, Boolean containsTessellatableData );

		/// <summary>
		/// Updates the entry in the validation info with the new date and tessellatable
		/// data information.
		/// </summary>
		/// <remarks>If the entry does not exist, this function call is a no-op.</remarks>
		/// <param name="uri">The URI.</param>
		/// <param name="lastModified">The data and time last modified.</param>
		/// <param name="containsTessellatableData">True if the given URI references
		/// tessellatable data.</param>
		void UpdateUri( Uri uri, DateTime lastModified, Boolean containsTessellatableData );

		/// <summary>
		/// Gets referenced URIs.
		/// </summary>
		/// <returns>A list of URIs.</returns>
		IList<Uri> GetReferencedUris();

		/// <summary>
		/// Gets the date and time last modified of the given URI at the time of validation.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>The date and time last modified.</returns>
		DateTime GetDateTimeLastModified( Uri uri );

		/// <summary>
		/// Indicates whether the given URI contains tessellatable data.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if the URI contains tessellatable data.</returns>
		Boolean GetContainsTessellatableData( Uri uri );

		/// <summary>
		/// Determines whether an entry exists for the given URI.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if an entry exists.</returns>
		Boolean ContainsEntry( Uri uri );

		/// <summary>
		/// Assimilates the entries of the given validation info with this one.
		/// </summary>
		/// <param name="that">The validation information to assimilate.</param>
		/// <returns>True if the validation information was assimilated.</returns>
		Boolean Assimilate( IValidationInfo that );

		/// <summary>
		/// Validates this instance against the other, returning true if every entry is the same.
		/// </summary>
		/// <param name="that">That.</param>
		/// <returns></returns>
		Boolean Validate( IValidationInfo that );
	}
}
