/*
 * Callbacks raised for browser events such as address changes, loads, popups, downloads,
 * navigation, resource requests and authentication; ref parameters let the handler change the
 * values passed back.
 */
namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public interface ICefBrowserHandler
    {
        void OnAddressChanged(string newAddress);

        bool OnBeforePopup(string url);

        void OnLoadEnded(int httpStatus);

        void OnLoadStarted(int transitionType);

        void OnLoadingStateChanged(bool isLoading, bool canGoBack, bool canGoForward);

        void OnBrowserCreated();

        /// <summary>
        /// The handler can rewrite the download path and set whether the download proceeds and
        /// whether a save-as dialog appears.
        /// </summary>
        void OnBeforeDownloaded(ref string path, ref bool canBeDownloaded, ref bool showSaveAsDialog);

        void OnDownloadCompleted(string path);

        /// <summary>
        /// Setting cancelNavigation through the ref parameter is how the handler can ask to stop
        /// this navigation.
        /// </summary>
        void OnBeforeBrowse(string requestUrl, bool userGesture, bool isRedirect, ref bool cancelNavigation);

        void OnResourceRedirected(string oldUrl, ref string newUrl, int statusCode);

        void OnResourceResponse(ref string url, ref bool modifyRequest, int resourceType);

        void OnBeforeResourceLoaded(ref string url, ref string requestTypeName);

        /// <summary>
        /// All connection details arrive by ref; the handler can fill username and password and set
        /// shouldContinue.
        /// </summary>
        void OnGetAuthCredentials(ref string url, ref bool isProxy, ref string host, int port, ref string realm,
                                  ref string scheme, ref bool shouldContinue, ref string username, ref string password);
    }
}
