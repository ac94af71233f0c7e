/*
 * Keeps a list that gives each light and model-set pair a Guid of its own. Lookups scan the list
 * for the first entry matching both by reference and return its Guid, or Guid.Empty. Creating an
 * entry always appends a new one, so callers should look up first to avoid pairs with two ids.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
	public class LightIDMapping
	{

		public class LightIDEntry
		{
			public Guid LightID{ get; set; }
			public ILightDataModel Light{ get; set;}
			public IModelSetDataModel ModelSet{ get; set; }

			public LightIDEntry()
			{
				// Each entry gets a new random Guid when it is created.
				LightID = Guid.NewGuid();
			}
		}
		
		public IEnumerable<LightIDEntry> AllLightIDs
		{
			// This is the live list, so it reflects entries added later.
			get { return lightEntries;  }
		}

		public Guid FindLightMappingID(ILightDataModel light, IModelSetDataModel modelSet)
		{
			foreach (var entry in lightEntries)
			{
				// On interface-typed operands, == compares references, so only the same light and
				// model-set objects match.
				if( entry.Light == light && entry.ModelSet == modelSet)
					return entry.LightID;
			}

			return Guid.Empty;
		}

		public Guid CreateLightMappingID(ILightDataModel light, IModelSetDataModel modelSet)
		{
			var e = new LightIDEntry();
			e.Light = light;
			e.ModelSet = modelSet;
			// There is no duplicate check, so for a repeated pair the lookup keeps returning the
			// earlier entry's id.
			lightEntries.Add(e);
			return e.LightID;
		}

		private readonly List<LightIDEntry> lightEntries = new List<LightIDEntry>();
	}
}
