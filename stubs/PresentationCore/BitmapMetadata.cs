// Stand-in for PresentationCore (WPF), which Mono lacks: lets the image plug-ins, whose Save names BitmapMetadata, load under Mono, and holds the panorama metadata 047's executors set (camera make and model, copyright, queries) without writing it anywhere; never referenced at compile time.
using System.Collections.Generic;

namespace System.Windows.Media.Imaging
{
	public class BitmapMetadata
	{
		private readonly Dictionary<string, object> queries = new Dictionary<string, object>();

		public BitmapMetadata(string containerFormat)
		{
			Format = containerFormat;
		}

		public string Format { get; }

		public string CameraManufacturer { get; set; }

		public string CameraModel { get; set; }

		public string Copyright { get; set; }

		public void SetQuery(string query, object value)
		{
			queries[query] = value;
		}

		public object GetQuery(string query)
		{
			object value;
			return queries.TryGetValue(query, out value) ? value : null;
		}
	}
}
