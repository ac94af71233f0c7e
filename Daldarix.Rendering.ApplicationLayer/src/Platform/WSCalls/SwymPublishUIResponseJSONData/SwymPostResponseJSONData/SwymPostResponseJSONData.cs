/*
 * Nested get/set classes: Rootobject holds a success flag, an untyped request_id, a nb_result
 * string, a Result and an array of Sourceinfo entries. Result carries a media record's metadata,
 * an Author and a Mediauploaded object that repeats several Result fields. Nothing here computes
 * or checks values; every member is a plain auto-property, so absent data leaves nulls, zeros and
 * false.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.SwymPostResponseJSONData
{
    public class Rootobject
    {
        public object request_id { get; set; }
        public string nb_result { get; set; }
        public Result result { get; set; }
        public Sourceinfo[] sourceInfos { get; set; }
        /// <summary>
        /// Defaults to false when never set, so an unset flag cannot be told apart from an explicit
        /// failure.
        /// </summary>
        public bool success { get; set; }
    }

    public class Result
    {
        public string enhanced_summary { get; set; }
        public string moderation_date { get; set; }
        public string moderation_status { get; set; }
        /// <summary>
        /// Object-typed members keep no declared shape; callers must inspect or cast them.
        /// </summary>
        public object forwarded_from { get; set; }
        public string best_fit { get; set; }
        public string community_id { get; set; }
        public string crdate { get; set; }
        public string pubdate { get; set; }
        public string description { get; set; }
        public string download_original_file { get; set; }
        public string id { get; set; }
        public string id_media { get; set; }
        /// <summary>
        /// These is_ flags are strings, not bools, so callers compare text rather than test truth;
        /// their literal values are not defined here.
        /// </summary>
        public string is_community_logo { get; set; }
        public string is_tenant_logo { get; set; }
        public string is_illustration { get; set; }
        public string media_type { get; set; }
        public bool reprocessable { get; set; }
        public bool conversionLogged { get; set; }
        public string orig_name { get; set; }
        /// <summary>
        /// Height, width, size and the view counters are int, so they read 0 when unset and cannot
        /// hold values above 2,147,483,647.
        /// </summary>
        public int height { get; set; }
        public int width { get; set; }
        public string preview_fingerprint { get; set; }
        public string published { get; set; }
        public int size { get; set; }
        public int stats_viewed { get; set; }
        public string status { get; set; }
        public string subject6wuri { get; set; }
        public string title { get; set; }
        public string update { get; set; }
        public Author author { get; set; }
        public string username { get; set; }
        public int viewed { get; set; }
        public object play { get; set; }
        public object preview { get; set; }
        public object[] tags6w { get; set; }
        /// <summary>
        /// A separate object whose community_id, id_media, media_type, orig_name, published and
        /// update can differ from the same-named Result fields; nothing keeps them in sync.
        /// </summary>
        public Mediauploaded mediaUploaded { get; set; }
        public string ratio { get; set; }
        public int id_3dsa { get; set; }
        public bool is_360 { get; set; }
        public int processing_version { get; set; }
        public string thisgetCommunity { get; set; }
        public string userfirst_name { get; set; }
        public string userlast_name { get; set; }
        public string created_by { get; set; }
        public string userhash_key { get; set; }
    }

    public class Author
    {
        public string login { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string user_state { get; set; }
        public string username { get; set; }
        public string hash_key { get; set; }
        public string ut_state { get; set; }
        public string ds6wresourceUid { get; set; }
    }

    public class Mediauploaded
    {
        public string community_id { get; set; }
        public string id_media { get; set; }
        public string media_type { get; set; }
        public string orig_name { get; set; }
        public string published { get; set; }
        public string update { get; set; }
    }

    public class Sourceinfo
    {
        /// <summary>
        /// Per-source bool status alongside message and elapsed_time; the int elapsed_time reads 0
        /// when unset.
        /// </summary>
        public bool status { get; set; }
        public string name { get; set; }
        public string message { get; set; }
        public int elapsed_time { get; set; }
    }
}
