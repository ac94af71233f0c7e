/*
 * Records, for each URI, a last-modified time and whether that file holds tessellatable data, all
 * kept in one dictionary. RegisterUri and UpdateUri keep keys unique by throwing on the wrong
 * case, Assimilate merges another record into this one, Validate checks that another record's
 * entries are present here with times within one second, and Equals compares key sets, times and
 * flags both ways. XML reading and writing and cloning all walk the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;

using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Asset.Asset
{
	/// <summary>
	/// Summary description for ValidationInfo.
	/// </summary>
	[Obfuscation( Exclude = true )]
	public class ValidationInfo : IValidationInfo, ICloneable, IXmlSerializable
	{
		#region Private Data Members

		/// <summary>
		/// Keyed by URI, so each file appears at most once; every query, the XML methods and Clone
		/// read this one map.
		/// </summary>
		private readonly Dictionary < Uri, ValidationFileInfo > uriToFileInfoDictionary = new Dictionary< Uri, ValidationFileInfo >();

		#endregion

		#region Public Properties

		public int ReferencedUriCount
		{
			get
			{
				return uriToFileInfoDictionary.Keys.Count;
			}
		}
		/// <summary>
		/// Scans the entries and stops at the first flagged one; an empty record yields false.
		/// </summary>
		public bool ContainsTessellatableData
		{
			get
			{
				foreach ( Uri uri in uriToFileInfoDictionary.Keys )
				{
					if ( ( uriToFileInfoDictionary[ uri ] ).ContainsTessellatableData )
					{
						return true;
					}
				}

				return false;
			}
		}
		#endregion

		#region Constructor

		public ValidationInfo ()
		{
		}


		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a new entry; a URI already present throws ApplicationException instead of being
		/// overwritten, so replacement goes through UpdateUri.
		/// </summary>
		public void RegisterUri ( Uri uri, DateTime lastModified, bool containsTessellatableData )
		{
			if ( this.uriToFileInfoDictionary.ContainsKey( uri ) )
			{
				throw new ApplicationException( "Already contains Uri as key." );
			}

			this.uriToFileInfoDictionary.Add( uri, new ValidationFileInfo( uri, lastModified, containsTessellatableData ) );
		}


		/// <summary>
		/// Replaces an existing entry with a fresh ValidationFileInfo; an unknown URI throws
		/// instead of being added, the mirror of RegisterUri.
		/// </summary>
		public void UpdateUri ( Uri uri, DateTime lastModified, bool containsTessellatableData )
		{
			if ( !this.uriToFileInfoDictionary.ContainsKey( uri ) )
			{
				throw new ApplicationException( "Could not locate information for Uri." );
			}

			this.uriToFileInfoDictionary[uri] = new ValidationFileInfo( uri, lastModified, containsTessellatableData );
		}


		/// <summary>
		/// Returns a new list, so callers can change it without touching the map.
		/// </summary>
		public IList< Uri > GetReferencedUris ()
		{
			return new List< Uri >( this.uriToFileInfoDictionary.Keys );
		}


		/// <summary>
		/// This and the next lookup index the map directly, so an unregistered URI throws
		/// KeyNotFoundException; check ContainsEntry first.
		/// </summary>
		public DateTime GetDateTimeLastModified ( Uri uri )
		{
			return ( this.uriToFileInfoDictionary[ uri ] ).LastModified;
		}


		public bool GetContainsTessellatableData ( Uri uri )
		{
			return ( this.uriToFileInfoDictionary[ uri ] ).ContainsTessellatableData;
		}


		public bool ContainsEntry ( Uri uri )
		{
			return this.uriToFileInfoDictionary.ContainsKey( uri );
		}


		/// <summary>
		/// Registers URIs missing here and replaces existing ones whose time or flag differs
		/// exactly, with no tolerance, unlike Validate. Entries found only here are kept. Returns
		/// true if any entry was added or changed. Example: this has A at 10:00:00, that has A at
		/// 10:00:00.5 plus B, so A is updated, B is added, and the result is true.
		/// </summary>
		public bool Assimilate ( IValidationInfo that )
		{
			bool somethingChanged = false;

			foreach ( Uri uri in that.GetReferencedUris() )
			{
				if ( this.ContainsEntry( uri ) )
				{
					DateTime thatTime = that.GetDateTimeLastModified( uri );
					bool thatContainsTessellatableData = that.GetContainsTessellatableData( uri );

					if ( thatTime != this.GetDateTimeLastModified( uri ) || thatContainsTessellatableData != this.GetContainsTessellatableData( uri ) )
					{
						this.UpdateUri( uri, thatTime, thatContainsTessellatableData );
						somethingChanged = true;
					}
				}
				else
				{
					this.RegisterUri( uri, that.GetDateTimeLastModified( uri ), that.GetContainsTessellatableData( uri ) );
					somethingChanged = true;
				}
			}

			return somethingChanged;
		}


		/// <summary>
		/// Checks one direction only: each URI in that must exist here with a time within one
		/// second, while extra entries here and the flags are ignored. The cast means that must be
		/// a ValidationInfo or InvalidCastException is thrown.
		/// </summary>
		public bool Validate ( IValidationInfo that )
		{
			ValidationInfo thatValidationInfo = (ValidationInfo) that;

			// Every Uri in that must also be in this, and the DateTimes must be equal
			foreach ( Uri uri in thatValidationInfo.uriToFileInfoDictionary.Keys )
			{
				if( !this.uriToFileInfoDictionary.ContainsKey( uri ) )
				{
					return false;
				}

				if ( !DateTimesAreEqual( uriToFileInfoDictionary[ uri ].LastModified, thatValidationInfo.uriToFileInfoDictionary[ uri ].LastModified, 1 ) )
				{
					return false;
				}
			}

			return true;
		}


        /// <summary>
        /// Equal counts plus every key here being found in that means the key sets match, so one
        /// pass suffices; times must match within one second and flags exactly. Anything not a
        /// ValidationInfo, null included, is unequal.
        /// </summary>
        public override bool Equals ( System.Object obj )
		{
			if ( obj is ValidationInfo )
			{
				ValidationInfo that = obj as ValidationInfo;

				if ( this.uriToFileInfoDictionary.Keys.Count != that.uriToFileInfoDictionary.Keys.Count )
				{
					return false;
				}

				// Counts are equal, this must contain every entry in that.
				foreach ( Uri uri in uriToFileInfoDictionary.Keys )
				{
					if( !that.uriToFileInfoDictionary.ContainsKey( uri ) )
					{
						return false;
					}

					// We also want to ensure that the parent is still up-to-date vs every child;
					if( !DateTimesAreEqual( uriToFileInfoDictionary[ uri ].LastModified, that.uriToFileInfoDictionary[ uri ].LastModified, 1f ) )
					{
						return false;
					}

					if( uriToFileInfoDictionary[ uri ].ContainsTessellatableData != that.uriToFileInfoDictionary[ uri ].ContainsTessellatableData )
					{
						return false;
					}
				}

				// If we've gotten here, everything must be equal.
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// XORs only the URI hashes, so records with the same key set hash alike whatever their
		/// times or flags, which stays consistent with Equals; an empty record hashes to 0.
		/// </summary>
		public override int GetHashCode ()
		{
			int code = 0;
			foreach ( Uri uri in this.uriToFileInfoDictionary.Keys )
			{
				code = ( code ^ uri.GetHashCode() );
			}
			return code;
		}


		#region IXmlSerializable Members

        public XmlSchema GetSchema()
		{
            return null;
		}


		/// <summary>
		/// Expects a wrapper element holding Entry children with Uri, LastModified and
		/// ContainsTessellatableData attributes; an empty wrapper returns right after its start tag
		/// is consumed. A repeated Uri throws from Dictionary.Add.
		/// </summary>
		public void ReadXml ( XmlReader reader )
		{
			reader.MoveToContent();
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if ( isEmptyElement )
			{
				return;
			}
			while ( reader.IsStartElement( "Entry" ) )
			{
				Uri lastUri        = new Uri( reader.GetAttribute( "Uri"          ) );
                DateTime lastTime  = DateTime.Parse( reader.GetAttribute( "LastModified" ), DateTimeFormatInfo.InvariantInfo );
                // Stays true when the attribute is missing or unparsable, because the parse
                // exception is swallowed.
                bool containsTess  = true;

                try
                {
                    containsTess       = Boolean.Parse( reader.GetAttribute( "ContainsTessellatableData" ) );
                }
                catch
                {
                }

                this.uriToFileInfoDictionary.Add( lastUri, new ValidationFileInfo( lastUri, lastTime, containsTess ) );

				// Entries written by WriteXml have no content, so one Read moves past each before
				// the loop checks for the next Entry.
				reader.Read();
			}

			reader.ReadEndElement();
		}
        
        
        /// <summary>
        /// Writes only the Entry children and leaves the enclosing element to the caller. The
        /// invariant time format drops fractions of a second, so a round trip can shift a time by
        /// under one second: within the tolerance of Validate and Equals, but seen as a change by
        /// Assimilate's exact comparison.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
		{
			foreach ( Uri uri in this.uriToFileInfoDictionary.Keys )
			{
                writer.WriteStartElement( "Entry" );

                writer.WriteAttributeString( "Uri"          , uri.ToString() );
                writer.WriteAttributeString( "LastModified" , uriToFileInfoDictionary[ uri ].LastModified.ToString( DateTimeFormatInfo.InvariantInfo ) );
                writer.WriteAttributeString( "ContainsTessellatableData", uriToFileInfoDictionary[ uri ].ContainsTessellatableData.ToString( NumberFormatInfo.InvariantInfo ) );

                writer.WriteEndElement();
			}
		}

		#endregion


		/// <summary>
		/// True when the gap is at most epsilon seconds either way; with epsilon 1, times 0.9 s
		/// apart pass and times 1.2 s apart fail.
		/// </summary>
		private static bool DateTimesAreEqual ( DateTime dt1, DateTime dt2, float epsilon )
		{
			return Math.Abs( dt1.Subtract( dt2 ).TotalSeconds ) <= epsilon;
		}


		#endregion

		
		#region ICloneable Members

		/// <summary>
		/// Builds a new record by re-registering each entry, so it has its own map and later
		/// Register or Update calls on either record leave the other unchanged.
		/// </summary>
		public object Clone()
		{
			IValidationInfo copyThis = new ValidationInfo();

			foreach ( Uri uri in this.uriToFileInfoDictionary.Keys )
			{
				copyThis.RegisterUri( uri, uriToFileInfoDictionary[ uri ].LastModified, uriToFileInfoDictionary[ uri ].ContainsTessellatableData );
			}

			return copyThis;
		}

		#endregion
	}
}
