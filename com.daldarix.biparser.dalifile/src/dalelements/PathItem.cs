/*
 * Pairs a path string with a PathItemKind; ToString returns the path, so the item prints as its
 * path.
 */
using System;

namespace com.daldarix.biparser.dalifile.dalelements
{
    public class PathItem
	{
		private string path;
		private PathItemKind kind;

		/// <summary>
		/// Leaves the path null and the kind at the enum's default value until the setters are
		/// called.
		/// </summary>
		public PathItem()
		{
		}

		public PathItem(String path, PathItemKind kind)
		{
			SetPath(path);
			SetKind(kind);
		}

		public void SetPath(string value)
		{
			this.path = value;
		}

		public string GetPath()
		{
			return path;
		}

		public void SetKind(PathItemKind value)
		{
			this.kind = value;
		}

		public PathItemKind GetKind()
		{
			return kind;
		}

        public override String ToString()
        {
            return GetPath();
        }
	}
}
