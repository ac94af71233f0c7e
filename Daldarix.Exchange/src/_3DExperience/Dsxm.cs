/*
 * Data model serialized with Json.NET: fixed root and version strings, a still resolution, and an
 * asset with events, states and transitions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Daldarix.Exchange._3DExperience {
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "The names match the equivalent names in the other programming languages.")]
	public class Dsxm {
		/// <summary>
		/// Get-only, so Json.NET writes this constant value but cannot set it when reading.
		/// </summary>
		public string root { get { return "01/"; } }
		public Meta meta { get; set; } = new Meta();
		public Asset asset { get; set; } = new Asset();

		public class Meta {
			public string version { get { return "0.1.0"; } }
			public StillResolution stillResolution { get; set; } = new StillResolution();

			public class StillResolution {
				public int height { get; set; }
				public int width { get; set; }
			}
		}

		public class Asset {
			public List<string> events { get; set; } = new List<string>() { "left", "right" };
			public List<List<string>> states { get; set; } = new List<List<string>>();
			public List<Transition> transitions { get; set; } = new List<Transition>();

			public class Transition {
				/// <summary>
				/// JsonProperty maps these properties to the keys "0" and "1", which cannot be C#
				/// identifiers.
				/// </summary>
				[JsonProperty("0")]
				public int _0 { get; set; }
				[JsonProperty("1")]
				public int _1 { get; set; }
			}
		}
	}
}
