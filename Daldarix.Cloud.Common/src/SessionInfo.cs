/*
 * Holds a session's id, user, project and URL, and converts them to and from a versioned
 * session-info XDoc. Serialize writes the id, user and project but not SessionUrl. DeSerialize
 * reads those same three keys through DreamParser.GetValue, so SessionUrl stays null on a
 * deserialized object.
 */
using System;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common {
    public class SessionInfo {
        private const string VERSION = "1.0";

        public Guid SessionId {
            get;
            set;
        }

        public string UserId {
            get;
            set;
        }

        public string ProjectName {
            get;
            set;
        }

        public string SessionUrl {
            get;
            set;
        }

        public XDoc Serialize() {
            //<session-info version="1.0">
            //  <session-id>Guid</session-id>
            //  <user-id>ID</user-id>
            //  <project-name>Name</project-name>
            //</session-info>
            XDoc doc = new XDoc("session-info");
            doc.Root.Attr("version", VERSION);
            doc.Start("session-id").Value(SessionId).End();
            doc.Start("user-id").Value(UserId).End();
            doc.Start("project-name").Value(ProjectName).End();
            return doc;
        }

        public static SessionInfo DeSerialize(XDoc jobDoc) {
            try {
                SessionInfo info = new SessionInfo();
                // new Guid throws FormatException on a malformed id. That and the other listed
                // exceptions are caught below and turned into a null return instead of being
                // thrown.
                info.SessionId = new Guid(DreamParser.GetValue(jobDoc, "session-id"));
                info.UserId = DreamParser.GetValue(jobDoc, "user-id");
                info.ProjectName = DreamParser.GetValue(jobDoc, "project-name");
                return info;
            } catch (ArgumentException) {
                return null;
            } catch (FormatException) {
                return null;
            } catch (OverflowException) {
                return null;
            } catch (InvalidCastException) {
                return null;
            }
        }
    }
}
