/*
 * Defines the JSON message sent to a search application to open it with preset options.
 * Newtonsoft.Json serializes SearchFilter, together with its nested SearchContext,
 * SearchUxOptions, SearchAdvanced and SearchUri objects, under the names given in the JsonProperty
 * attributes. Every nested object is created by default, so a new SearchFilter serializes to a
 * complete message without further setup.
 */
using Daldarix.LocalizationResources.PowerByResources;
using Newtonsoft.Json;

namespace Daldarix.Rendering.ApplicationLayer.Platform._3DEXPERIENCEAPPS
{
    public class SearchFilter
    {
        /// <summary>
        /// Event has no default and is written as null unless it is set.
        /// </summary>
        [JsonProperty("event")]
        public virtual string Event { get; set; }

        [JsonProperty("content")]
        public virtual SearchContext Content { get; set; } = new SearchContext();

        [JsonProperty("version")]
        public virtual string Version { get; set; } = "1.0";
    }

    public class SearchContext
    {
        [JsonProperty("multiSel")]
        public bool MultiSel { get; set; } 

        [JsonProperty("show_precond")]
        public bool ShowPrecond { get; set; }

        [JsonProperty("tenant")]
        public string Tenant { get; set; }

        [JsonProperty("UXOptions")]
        public SearchUxOptions UxOptions { get; set; } = new SearchUxOptions();

        [JsonProperty("advanced_search")]
        public SearchAdvanced AdvancedSearch { get; set; } = new SearchAdvanced();

        [JsonProperty("default_with_precond")]
        public bool DefaultWithPrecond { get; set; } = true;

        [JsonProperty("mode")]
        public string Mode { get; set; } = "default";

        /// <summary>
        /// The precondition query is sent as plain text and is not built or checked here.
        /// </summary>
        [JsonProperty("precond")]
        public string PreCond { get; set; } = "(ds6w_58_cadmaster:SOLIDWORKS OR ds6w_58_cadmaster:VISUALIZE)";

        /// <summary>
        /// These four type names match the ds6wg: entries in SearchAdvanced.Ds6WType without their
        /// prefix.
        /// </summary>
        [JsonProperty("recent_search")]
        public string[] RecentSearch { get; set; } = new string[] { "3DShape", "Drawing", "VPMReference", "XCADNonPSBaseRepReference" };

        [JsonProperty("source")]
        public string[] Source { get; set; } = new string[] { "3dspace" };

        [JsonProperty("widget_id")]
        public string WidgetId { get; set; } = "solidworks";

        /// <summary>
        /// Read from the localized resources when the object is created, so it follows the culture
        /// in effect at that moment.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; } = PowerByResource.PM_SearchApp_Title;

        [JsonProperty("default_search_criteria")]
        public string DefaultSearchCriteria { get; set; } = "";

    }

    public class SearchUxOptions
    {
        [JsonProperty("localActions")]
        public bool LocalActions { get; set; }

        [JsonProperty("dblClk")]
        public bool DblClk { get; set; }

        [JsonProperty("dnD")]
        public bool DnD { get; set; } = true;

        [JsonProperty("globalToolbarActions")]
        public SearchGlobalToolbarActions GlobalToolbarActions { get; set; } = new SearchGlobalToolbarActions();

        [JsonProperty("lastIndexationTime")]
        public bool LastIndexationTime { get; set; } = true;

        [JsonProperty("searchRecentContent")]
        public bool SearchRecentContent { get; set; } = true;
    }

    public class SearchAdvanced
    {
        [JsonProperty("showSource")]
        public bool ShowSource { get; set; }

        /// <summary>
        /// Serialized under a key containing a colon, which Newtonsoft writes exactly as given in
        /// the attribute.
        /// </summary>
        [JsonProperty("ds6w:type")] 
        public SearchUri[] Ds6WType { get; set; } = new SearchUri[]
        {
            new SearchUri{ Uri= "ds6wg:3DShape" } ,
            new SearchUri{ Uri= "ds6wg:Drawing" } ,
            new SearchUri{ Uri= "ds6wg:VPMReference" } ,
            new SearchUri{ Uri= "ds6wg:XCADNonPSBaseRepReference" }
        };
    }

    public class SearchUri
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
