/*
 * Converts file, file-size and path models to and from MindTouch XDoc documents, with one child
 * element per property. The Wrap methods build a document from a model. The UnWrap methods read
 * the same element names back, report success through their bool result instead of throwing, and
 * hand the model out through an out parameter. WrapFile and UnWrapFile add the file content as
 * base64 on top of the metadata layout, and UnWrapFile relies on the private GetFileMetaData to
 * fill the shared fields first. Missing numeric, date and boolean elements fall back to 0,
 * DateTime.MinValue and false.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Daldarix.Cloud.Common.Models;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common
{
    public class AssetDreamParser : DreamParser
    {
        /// <summary>
        /// Produces a "paths" root holding one "path-model" element per entry, each built by
        /// GetPathDoc; an empty sequence yields an empty root.
        /// </summary>
        public static XDoc WrapPaths(IEnumerable<PathModel> paths)
        {
            var xdoc = new XDoc("paths");

            foreach (var path in paths)
            {
                var pathDoc = GetPathDoc(path);
                xdoc.Add(pathDoc);
            }

            return xdoc;
        }

        public static XDoc WrapFileMetadata(FileMetaDataModel file)
        {
            var xdoc = new XDoc("file-metadata");

            xdoc.Start("full-name").Value(file.FullName).End();
            xdoc.Start("name").Value(file.Name).End();
            xdoc.Start("extension").Value(file.Extension).End();
            xdoc.Start("length").Value(file.Length).End();
            xdoc.Start("create-date").Value(file.CreateDate).End();
            xdoc.Start("modified-date").Value(file.ModifiedDate).End();
            xdoc.Start("tooltip").Value(file.ToolTip).End();
            xdoc.Start("content-type").Value(file.ContentType).End();
            xdoc.Start("is-file").Value(file.IsFile).End();
            xdoc.Start("is-folder").Value(file.IsFolder).End();
            xdoc.Start("thumbnail-url").Value(file.ThumbnailUrl).End();

            return xdoc;
        }

        public static XDoc WrapFileSize(long fileSize)
        {
            // Uses the same "file-metadata" root as the full metadata but carries only "length",
            // which is the one element UnWrapFileSize reads.
            var xdoc = new XDoc("file-metadata");

            xdoc.Start("length").Value(fileSize).End();

            return xdoc;
        }

        public static XDoc WrapFile(FileModel file)
        {
            // FileModel is passed as its metadata base type, so the metadata elements come first
            // and the content elements are appended to the same root.
            XDoc xdoc = WrapFileMetadata(file);

            // file.Source must not be null, since Convert.ToBase64String throws on a null array.
            xdoc.Start("source").Value(Convert.ToBase64String(file.Source)).End();
            xdoc.Start("source-url").Value(file.SourceUrl).End();

            return xdoc;
        }



        public static bool UnWrapPaths(XDoc dreamDoc, out IEnumerable<PathModel> paths)
        {
            var xpaths = new List<PathModel>();
            try
            {
                // The indexer selects every "path-model" child, and the loop walks that selection
                // with Next until it is empty, so a document with no such children gives an empty
                // list and true.
                var xpathDoc = dreamDoc["path-model"];
                while (!xpathDoc.IsEmpty)
                {
                    xpaths.Add(
                        new PathModel
                        {
                            Path = GetValue(xpathDoc, "path"),
                            DisplayName = GetValue(xpathDoc, "display-name"),
                            IsFolder = (xpathDoc["is-folder"].AsBool ?? false),
                            RootFolder = GetValue(xpathDoc, "root-folder"),
                            ThumbnailUrl = GetValue(xpathDoc, "thumbnail-url"),
                            FileSize = xpathDoc["file-size"].AsLong ?? 0
                        });

                    xpathDoc = xpathDoc.Next;
                }

                paths = xpaths;
                return true;
            }
            catch
            {
                // Any exception discards everything read so far, so the caller gets null rather
                // than a partial list.
                paths = null;
                return false;
            }
        }

        public static bool UnWrapFileMetadata(XDoc dreamDoc, out FileMetaDataModel file)
        {
            // The out model is created before parsing, so on failure the caller still receives a
            // partly filled instance alongside false.
            file = new FileMetaDataModel();

            try
            {
                file.FullName = GetValue(dreamDoc, "full-name");
                file.Name = GetValue(dreamDoc, "name");
                file.Extension = GetValue(dreamDoc, "extension");
                file.Length = dreamDoc["length"].AsLong.HasValue ? dreamDoc["length"].AsLong.Value : 0;
                file.CreateDate = dreamDoc["create-date"].AsDate.HasValue ? dreamDoc["create-date"].AsDate.Value : DateTime.MinValue;
                file.ModifiedDate = dreamDoc["modified-date"].AsDate.HasValue ? dreamDoc["modified-date"].AsDate.Value : DateTime.MinValue;
                file.ToolTip = GetValue(dreamDoc, "tooltip");
                file.ContentType = GetValue(dreamDoc, "content-type");
                file.IsFile = dreamDoc["is-file"].AsBool.HasValue && dreamDoc["is-file"].AsBool.Value;
                file.IsFolder = dreamDoc["is-folder"].AsBool.HasValue && dreamDoc["is-folder"].AsBool.Value;
                // Thumbnail bytes are never read here and only the URL is kept, unlike
                // GetFileMetaData, which decodes a base64 "thumbnail" element.
                file.Thumbnail = null;
                file.ThumbnailUrl = GetValue(dreamDoc, "thumbnail-url");

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool UnWrapFileSize(XDoc dreamDoc, out long fileSize)
        {
            try
            {
                // Parses the element's text rather than using AsLong, so non-numeric text returns
                // false with fileSize set to 0 by TryParse.
                return long.TryParse(GetValue(dreamDoc, "length"), out fileSize);
            }
            catch
            {
                fileSize = 0;
                return false;
            }
        }

        public static bool UnWrapFile(XDoc dreamDoc, out FileModel file)
        {
            file = new FileModel();

            try
            {
                bool getMetaDataSuccessful;

                // Metadata errors are caught inside GetFileMetaData and show up only in
                // getMetaDataSuccessful; when it is false the content is skipped and the method
                // falls through to return false.
                GetFileMetaData(dreamDoc, file, out getMetaDataSuccessful);

                if (getMetaDataSuccessful)
                {
                    // Invalid base64 throws a FormatException, which the catch turns into false.
                    file.Source = Convert.FromBase64String(GetValue(dreamDoc, "source"));
                    file.SourceUrl = GetValue(dreamDoc, "source-url");
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }



        private static XDoc GetPathDoc(PathModel path)
        {
            var xdoc = new XDoc("path-model");

            xdoc.Start("path").Value(path.Path).End();
            xdoc.Start("display-name").Value(path.DisplayName).End();
            xdoc.Start("is-folder").Value(path.IsFolder).End();
            xdoc.Start("root-folder").Value(path.RootFolder).End();
            xdoc.Start("thumbnail-url").Value(path.ThumbnailUrl).End();
            xdoc.Start("file-size").Value(path.FileSize).End();

            return xdoc;
        }

        /// <summary>
        /// Fills the passed instance in place and returns it, so UnWrapFile can hand in a FileModel
        /// and keep its own reference; every exception is swallowed into successful.
        /// </summary>
        private static FileMetaDataModel GetFileMetaData(XDoc dreamDoc, FileMetaDataModel file, out bool successful)
        {
            try
            {
                file.FullName = GetValue(dreamDoc, "full-name");
                file.Name = GetValue(dreamDoc, "name");
                file.Extension = GetValue(dreamDoc, "extension");
                file.Length = dreamDoc["length"].AsLong.HasValue ? dreamDoc["length"].AsLong.Value : 0;
                file.CreateDate = dreamDoc["create-date"].AsDate.HasValue ? dreamDoc["create-date"].AsDate.Value : DateTime.MinValue;
                file.ModifiedDate = dreamDoc["modified-date"].AsDate.HasValue ? dreamDoc["modified-date"].AsDate.Value : DateTime.MinValue;
                file.ToolTip = GetValue(dreamDoc, "tooltip");
                file.ContentType = GetValue(dreamDoc, "content-type");
                file.IsFile = dreamDoc["is-file"].AsBool.HasValue ? dreamDoc["is-file"].AsBool.Value : false;
                file.IsFolder = dreamDoc["is-folder"].AsBool.HasValue ? dreamDoc["is-folder"].AsBool.Value : false;
                // Decoding the "thumbnail" element as base64 is what sets this apart from
                // UnWrapFileMetadata; a decode exception makes successful false and leaves
                // ThumbnailUrl unset.
                file.Thumbnail = Convert.FromBase64String(GetValue(dreamDoc, "thumbnail"));
                file.ThumbnailUrl = GetValue(dreamDoc, "thumbnail-url");

                successful = true;
            }
            catch
            {
                successful = false;
            }

            return file;
        }
    }
}
