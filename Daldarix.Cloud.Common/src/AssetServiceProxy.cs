/*
 * Wraps an asset web service behind calls that each build an authenticated plug for the given
 * service URL, post a file-path request document to a named endpoint and unpack the reply through
 * AssetDreamParser. The Try methods run synchronously with a 30-second timeout and report their
 * outcome through the return value and out parameter. The asynchronous download posts with a
 * 90-second timeout, then reads the reply stream in chunks, reporting running byte counts and the
 * finished buffer through callbacks. Cancellation goes through the instance's token dictionary,
 * which links a returned Guid to the hash code of the reply message that ReadStream checks before
 * each chunk.
 */
using System;
using System.Collections.Generic;

using System.Linq;


using Daldarix.Cloud.Common.Models;
using Daldarix.Common.Base.Diagnostics;
using MindTouch.Dream;
using MindTouch.Tasking;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common
{
    public class AssetServiceProxy : AuthenticatedServiceProxy
    {
        #region Log
        private static readonly ILog Log = LogManager.GetLogger();
        #endregion //Log
        
        /// <summary>
        /// Builds the request body shared by every path-based call: a "file-path" document carrying
        /// the given path, handed to DreamParser.WrapFilePath under the "path" name.
        /// </summary>
        public static XDoc GetRequestDoc(string filePath)
        {
            return DreamParser.WrapFilePath(new XDoc("file-path"), filePath, "path");
        }

        /// <summary>
        /// Browses the shared asset area, the same as passing false for userAssets.
        /// </summary>
        public static bool TryBrowsePath(string serviceUrl, string filePath, out IEnumerable<PathModel> paths)
        {
            return TryBrowsePath(serviceUrl, filePath, false, out paths);
        }

        /// <summary>
        /// userAssets picks the "browseuserpath" endpoint over "browsepath". Returns true only when
        /// the call succeeded and a document came back. A failed status or an empty body is logged
        /// at debug level and returns false with paths null. Any exception is logged as an error
        /// and also returns false.
        /// </summary>
        public static bool TryBrowsePath(string serviceUrl, string filePath, bool userAssets, out IEnumerable<PathModel> paths)
        {
            paths = null;

            try
            {
                var plug = GetAuthenticatedPlug(serviceUrl)
                    .WithTimeout(TimeSpan.FromSeconds(30));
                {
                    var requestDoc = GetRequestDoc(filePath);
                    var result = plug.At(userAssets ? "browseuserpath" : "browsepath")
                        .Post(requestDoc);

                    if (result.IsSuccessful && result.HasDocument)
                    {
                        AssetDreamParser.UnWrapPaths(result.ToDocument(), out paths);
                    }
                    else
                    {
                        Log.Debug(!result.IsSuccessful
                            ? "Response receipt was not successfull for service: " + serviceUrl
                            : serviceUrl + " - Service response has no document");
                        return false;
                    }
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("Could not access \""+serviceUrl+"\"!", exception);
                
                paths = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// This overload returns false when the inner call throws or reports failure. The inner call
        /// catches its own exceptions and reports them through its return value.
        /// </summary>
        public static bool TryGetAssetMetadata(string serviceUrl, string filePath, out FileMetaDataModel metaData)
        {
            metaData = null;

            try
            {
                if (!TryGetAssetMetadata(serviceUrl, filePath, false, out metaData))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Unlike TryBrowsePath, a failed status or a missing document still returns true here,
        /// with metaData left null, so callers must check metaData as well; only an exception gives
        /// false. userAssets chooses "viewuserasset" over "viewasset".
        /// </summary>
        public static bool TryGetAssetMetadata(string serviceUrl, string filePath, bool userAssets, out FileMetaDataModel metaData)
        {
            metaData = null;

            try
            {
                var plug = GetAuthenticatedPlug(serviceUrl)
                    .WithTimeout(TimeSpan.FromSeconds(30));
                {
                    var requestDoc = GetRequestDoc(filePath);
                    var result = plug.At(userAssets ? "viewuserasset" : "viewasset")
                        .Post(requestDoc);

                    if (result.IsSuccessful && result.HasDocument)
                    {
                        AssetDreamParser.UnWrapFileMetadata(result.ToDocument(), out metaData);
                    }
                }
            }
            catch (Exception)
            {
                metaData = null;
                return false;
            }
            return true;
        }
    
        /// <summary>
        /// Returns true with size 0 when the reply fails or has no document; only an exception,
        /// written to the console, gives false. A size of 0 with true can therefore mean either an
        /// empty asset or an unsuccessful call.
        /// </summary>
        public static bool TryGetAssetSize(string serviceUrl, string filePath, bool userAssets, out long size)
        {
            size = 0;

            try
            {
                var plug = GetAuthenticatedPlug(serviceUrl)
                    .WithTimeout(TimeSpan.FromSeconds(30));
                {
                    var requestDoc = GetRequestDoc(filePath);
                    var result = plug.At(userAssets ? "GetAssetSize" : "GetAssetSize")
                        .Post(requestDoc);

                    if (result.IsSuccessful && result.HasDocument)
                    {
                        AssetDreamParser.UnWrapFileSize(result.ToDocument(), out size);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                size = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the whole asset into memory in one call. A successful status is enough to take the
        /// body bytes, with no document check. A failed status still returns true with asset null,
        /// and only an exception gives false.
        /// </summary>
        public static bool TryGetAsset(string serviceUrl, string filePath, bool userAssets, out byte[] asset)
        {
            asset = null;

            try
            {
                var plug = GetAuthenticatedPlug(serviceUrl)
                    .WithTimeout(TimeSpan.FromSeconds(30));
                {
                    var requestDoc = GetRequestDoc(filePath);
                    var result = plug.At(userAssets ? "downloaduserasset" : "downloadasset")
                        .Post(requestDoc);

                    if (result.IsSuccessful)
                    {
                        asset = result.ToBytes();
                    }
                }
            }
            catch (Exception)
            {
                asset = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same download without an error callback, so failures show only as an empty array passed
        /// to onCompletion.
        /// </summary>
        public Guid GetAssetAsync(string serviceUrl, string filePath, bool userAssets, Action<Int64> onProgress, Action<byte[]> onCompletion)
        {
            return GetAssetAsync(serviceUrl, filePath, userAssets, onProgress, onCompletion, null);
        }
        
        /// <summary>
        /// Maps each Guid returned by GetAssetAsync to a token holding the reply's hash code.
        /// ReadStream scans these for flagged tokens, and CancelGetAssetAsync sets the flag.
        /// </summary>
        private Dictionary<Guid, CancellationToken> cancellationTokens = new Dictionary<Guid, CancellationToken>();
        
        public Guid GetAssetAsync(string serviceUrl, string filePath, bool userAssets, Action<Int64> onProgress, Action<byte[]> onCompletion, Action<string> error)
        {
            // The id is created and returned at once, but its token is only added when the reply
            // arrives, inside WhenDone.
            var cancellationTokenId = Guid.NewGuid();
            var plug = GetAuthenticatedPlug(serviceUrl)
                .WithTimeout(TimeSpan.FromSeconds(90))
                .At(userAssets ? "downloaduserasset" : "downloadasset");
            var requestDoc = GetRequestDoc(filePath);
            // The callbacks run once the POST completes, and the method returns without waiting
            // for them. On a failed status or an exception, onCompletion receives an empty array
            // before error gets the status or exception text.
            plug.InvokeEx("POST", DreamMessage.Ok(requestDoc), new Result<DreamMessage>())
                .WhenDone( r =>
                {
                    cancellationTokens.Add(cancellationTokenId, new CancellationToken(r.GetHashCode()));
                    if (r.IsSuccessful)
                    {
                        ReadStream(r, onProgress, onCompletion);
                
                
                    }
                    else
                    {
                        onCompletion(new byte[] { });
                        if (error != null)
                            error(r.Status.ToString());
                    }
                },
                    e =>
                    {
                        onCompletion(new byte[] { });
                        if (error != null) 
                            error(e.ToString());
                    }
                );
            return cancellationTokenId;
        }

        /// <summary>
        /// Only sets the flag; the download stops at ReadStream's next check, before its next chunk
        /// read. Returns false for an unknown id, including an id whose reply has not arrived yet,
        /// because its token is added only then.
        /// </summary>
        public bool CancelGetAssetAsync(Guid cancellationToken)
        {
            if (cancellationTokens.ContainsKey(cancellationToken))
            {
                cancellationTokens[cancellationToken].ShouldCancel = true;
                
                
                Console.WriteLine("Request to cancel on token {0}", cancellationToken);
                return true;
            }
            return false;
        }

        private void ReadStream(DreamMessage message, Action<Int64> onProgress, Action<byte[]> onCompletion)
        {
            // The result is collected from the bytes actually read, whatever the declared content
            // length.
            var totalBytesToRead = message.ContentLength;
            var s = message.ToStream();

            const int WINDOW_SIZE = 4096;
            var buffer = new byte[WINDOW_SIZE];
            var response = new System.IO.MemoryStream();

            long bytesRead = 0;
            // loop until nothing more is read
            while (true)
            {
                // the keys of cancellation tokens are guids for each cancellation token
                if (cancellationTokens.Where(kvp => kvp.Value.ShouldCancel ==true)
                    .Select(kvp => kvp.Value.ObjectToCancelHashCode).Contains(message.GetHashCode()))
                {
                    // On cancellation, the completion callback gets an empty array rather than the
                    // bytes read so far, and the message is closed.
                    onCompletion(new byte[]{});
                    message.Close();
                    break;
                }
                // A read may return fewer than 4096 bytes; only a count of zero ends the download.
                var count = s.Read(buffer, 0, WINDOW_SIZE);

                // break when nothing is read
                if (count == 0)
                {
                    onCompletion(response.ToArray());
                    break;
                }

                // copy the read content into the right place in overall content
                response.Write(buffer, 0, count);

                bytesRead += count;
                
                
                // onProgress receives the running total, not the chunk size. For example, reads of
                // 4096 and then 1000 bytes report 4096 and 5096, and onCompletion then gets all
                // 5096 bytes.
                onProgress(bytesRead);
            }
        }
        /// <summary>
        /// Always posts to the "uploaduserasset" endpoint with the document AssetDreamParser builds
        /// from the FileModel. The result is the reply's success flag, and any exception gives
        /// false.
        /// </summary>
        public static bool SaveAsset(string serviceUrl, FileModel asset)
        {
            try
            {
                var plug = GetAuthenticatedPlug(serviceUrl)
                    .WithTimeout(TimeSpan.FromSeconds(30));
                {
                    var requestDoc = AssetDreamParser.WrapFile(asset);
                    var result = plug.At("uploaduserasset").Post(requestDoc);

                    return result.IsSuccessful;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
