/*
 * Browser callback handler whose methods all do nothing by default, so a subclass overrides only
 * the events it cares about. Every ref parameter is left as the caller passed it unless a subclass
 * changes it.
 */
using Daldarix.Common.Base.Events;

namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public abstract class ACefBrowserHandler : ICefBrowserHandler
    {
        public virtual void OnAddressChanged(string newAddress)
        {
        }

        /// <summary>
        /// Returns true unless overridden; the popup url is not examined.
        /// </summary>
        public virtual bool OnBeforePopup(string url)
        {
            return true;
        }

        public virtual void OnLoadEnded(int httpStatus)
        {
        }

        public virtual void OnLoadStarted(int transitionType)
        {
        }

        public virtual void OnLoadingStateChanged(bool isLoading, bool canGoBack, bool canGoForward)
        {
        }

        public virtual void OnBrowserCreated()
        {
        }

        /// <summary>
        /// Download path and both flags stay as passed unless an override assigns them.
        /// </summary>
        public virtual void OnBeforeDownloaded(ref string path, ref bool canBeDownloaded, ref bool showSaveAsDialog)
        {
        }

        public virtual void OnDownloadCompleted(string path)
        {
        }

        /// <summary>
        /// cancelNavigation keeps the caller's value unless an override sets it.
        /// </summary>
        public virtual void OnBeforeBrowse(string requestUrl, bool userGesture, bool isRedirect, ref bool cancelNavigation)
        {
        }

        public virtual void OnResourceRedirected(string oldUrl, ref string newUrl, int statusCode)
        {
        }

        public virtual void OnResourceResponse(ref string url, ref bool modifyRequest, int resourceType)
        {
        }

        public virtual void OnBeforeResourceLoaded(ref string url, ref string requestTypeName)
        {
        }

        /// <summary>
        /// Credentials and shouldContinue keep the caller's values unless an override fills them
        /// in.
        /// </summary>
        public virtual void OnGetAuthCredentials(ref string url, ref bool isProxy, ref string host, int port, ref string realm, ref string scheme, ref bool shouldContinue, ref string username, ref string password)
        {
        }
    }
}
