/*
 * Reads and writes single values in MindTouch XDoc messages. GetValue returns the inner text that
 * a key selects. Every string Unwrap helper passes through UnwrapStringValue, which returns false
 * and leaves the out value null for a null document or a missing or empty value. UnwrapManifest
 * returns a whole element as its own XDoc instead, and UnwrapFileBytes decodes Base64 text to
 * bytes. The Wrap helpers add one element holding one value.
 */
using System;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common {
    public class DreamParser {
        public static string GetValue(XDoc dreamDoc, string key) {
            // The key selects elements in dreamDoc, and AsInnerText gives their text. The Unwrap
            // helpers below treat a null or empty result as absent.
            return dreamDoc[key].AsInnerText;
        }

        public static XDoc WrapFilePath(XDoc doc, string path, string tag) {
            // Start, Value and End append a child element named by tag, holding path, to the
            // passed doc. The same doc is returned, so calls can chain.
            return doc.Start(tag).Value(path).End();
        }

        public static XDoc WrapUserId(Guid userId) {
            // The Guid is written as a user-id child under a new root element. UnwrapUserId reads
            // that same key back, but as a string.
            XDoc doc = new XDoc("root");
            doc.Start("user-id").Value(userId).End();
            return doc;
        }

        private static bool UnwrapStringValue(XDoc dreamDoc, string key, out string value) {
            value = null;
            if (dreamDoc == null) {
                return false;
            }

            string thisValue = GetValue(dreamDoc, key);
            // An empty string counts as absent, so an element that is present but blank also gives
            // false.
            if (String.IsNullOrEmpty(thisValue)) {
                return false;
            }
            value = thisValue;

            return true;
        }

        public static bool UnwrapUserId(XDoc dreamDoc, out string userId) {
            return UnwrapStringValue(dreamDoc, "user-id", out userId);
        }

        public static bool UnwrapProjectName(XDoc dreamDoc, out string projectName) {
            return UnwrapStringValue(dreamDoc, "project-name", out projectName);
        }

        public static bool UnwrapFilePath(XDoc dreamDoc, out string path) {
            return UnwrapStringValue(dreamDoc, "path", out path);
        }

        public static bool UnwrapDirectorySeparator(XDoc dreamDoc, out string directorySeparator) {
            return UnwrapStringValue(dreamDoc, "directory-seperator-char", out directorySeparator);
        }

        public static bool UnwrapFileReference(XDoc dreamDoc, out string fileReference) {
            return UnwrapStringValue(dreamDoc, "file-reference", out fileReference);
        }

        public static bool UnwrapManifest(XDoc dreamDoc, out XDoc manifest) {
            manifest = null;
            if (dreamDoc != null) {

                // IsEmpty is true when no manifest element matched. In that case the out value
                // stays null and the method returns false.
                if (!dreamDoc["manifest"].IsEmpty) {
                    manifest = new XDoc(dreamDoc["manifest"]);

                    return true;
                }
                return false;
            }
            return false;
        }

        // false means file-bytes value wasn't found
        public static bool UnwrapFileBytes(XDoc dreamDoc, out Byte[] fileBytes) {
            fileBytes = null;
            if (dreamDoc != null) {
                string value = GetValue(dreamDoc, "file-bytes");
                if (!String.IsNullOrEmpty(value)) {
                    // Convert.FromBase64String throws FormatException on text that is not valid
                    // Base64, so a malformed value raises an exception instead of returning false.
                    fileBytes = Convert.FromBase64String(value);
                    return true;
                }
                return false;
            }
            return false;
        }
    }

}
