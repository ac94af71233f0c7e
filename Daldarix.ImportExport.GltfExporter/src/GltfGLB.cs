/*
 * Writes a GLB container. Open writes a 12-byte header whose length is a zero placeholder.
 * WriteJSONChunk and WriteBINChunk then append chunks padded to a multiple of four bytes and fill
 * in each chunk's length after its data. Close seeks back and stores the final file length.
 * Placeholder positions are remembered by name in mOffsets. CreateBinaryBuffer must run before
 * WriteBINChunk, because it merges every scene buffer and texture file into temp.bin beside the
 * output. Without that file, the BIN chunk keeps a zero length.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;

namespace Daldarix.ImportExport.GltfExporter
{
	public class GltfGLB : IDisposable
	{
        /// <summary>
        /// Header magic and chunk type values, written as little-endian ints by BinaryWriter.
        /// </summary>
        private const int MAGIC = 1179937895;
        private const int VERSION = 2;
        private const int CHUNK_JSON = 1313821514;
        private const int CHUNK_BIN = 5130562;

        private string mDirectory;
        private string mFilePath;
        private SGLBHeader mHeader;
        private FileStream mOut;
        private BinaryWriter mWriter;
        /// <summary>
        /// Stream positions of length placeholders and data starts, keyed by name. Each key can be
        /// added only once per instance, so writing the same chunk twice throws.
        /// </summary>
        private Dictionary<string, long> mOffsets;

        /// <summary>
        /// Static, so files queued by any instance are deleted together by the next Clear.
        /// </summary>
        private static List<string> mFilesToDelete = new List<string>();

        /// <summary>
        /// Only records the paths and fills the header; nothing is opened until Open.
        /// </summary>
        public GltfGLB(string path)
        {
            mDirectory = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            mFilePath = path;

            mOffsets = new Dictionary<string, long>();

            mHeader.mMagic = MAGIC;
            mHeader.mVersion = VERSION;
            mHeader.mLength = 0;
            mOut = null;
            mWriter = null;
        }

        private long GET_CURRENT_OFFSET()
        {
            return mOut.Position;
        }

        private void ADD_OFFSET(string x)
        {
            long tell = mOut.Position;
            mOffsets.Add(x, tell);
        }

        /// <summary>
        /// Returns -1 for a name that was never recorded.
        /// </summary>
        private long GET_OFFSET(string x)
        {
            long tell = -1;
            if (mOffsets.ContainsKey(x))
            {
                tell = mOffsets[x];
            }
            return tell;
        }

        private void MOVE_TO_OFFSET(string x)
        {
            long offset = GET_OFFSET(x);
            mOut.Seek(offset, SeekOrigin.Begin);
        }

        private void MOVE_TO_END()
        {
            mOut.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Bytes written since the named position. For example, 10 bytes of JSON after
        /// JSONDataOffset give 10.
        /// </summary>
        private long GET_LAST_CHUNK_SIZE(string x)
        {
            long tell = GET_CURRENT_OFFSET();
            long offset = GET_OFFSET(x);
            return tell - offset;
        }

        /// <summary>
        /// Deletes any existing file, creates it, and writes the magic, the version and a zero
        /// length placeholder stored as TotalLength. Returns false instead of throwing if the
        /// delete, the create or the writer setup fails.
        /// </summary>
        public bool Open()
        {
            if (File.Exists(mFilePath))
            {
                try
                {
                    GltfUtility.DeleteFile(mFilePath);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            try
            {
                mOut = File.Open(mFilePath, FileMode.Create);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                mWriter = new BinaryWriter(mOut);
            }
            catch (Exception)
            {
                mOut.Close();
                return false;
            }

            mWriter.Write(mHeader.mMagic);
            mWriter.Write(mHeader.mVersion);

            ADD_OFFSET("TotalLength");
            mWriter.Write(mHeader.mLength);

            return true;
        }

        /// <summary>
        /// Seeks to the end to get the file size, writes it into the TotalLength placeholder, then
        /// closes the writer. Does nothing if Open never succeeded or Close already ran, which lets
        /// Dispose call it again.
        /// </summary>
        public void Close()
        {
            if (mWriter != null)
            {
                MOVE_TO_END();

                int totalLength = (int)GET_CURRENT_OFFSET();
                MOVE_TO_OFFSET("TotalLength");
                mWriter.Write(totalLength);
                mWriter.Flush();
                mWriter.Close();
                mWriter = null;
                mOut = null;
            }
        }

        /// <summary>
        /// Writes a chunk header with zero length and then the UTF-8 JSON. It pads with bytes from
        /// the 16-byte table up to a multiple of four, writes the padded length into the header and
        /// returns to the end. For example, 37 bytes gives delta 40 - 37 = 3, so the length is 40;
        /// lengths already a multiple of four get no padding. The stored length leaves out the
        /// 8-byte chunk header.
        /// </summary>
        public void WriteJSONChunk(string json)
        {
            byte[] buffer = new byte[16]{
                32,32,32,32,
                32,32,32,32,
                32,32,32,32,
                32,32,32,32
            };

            SGLBChunk jsonChunk;
            jsonChunk.mLength = 0;
            jsonChunk.mType = CHUNK_JSON;

            ADD_OFFSET("JSONOffset");
            mWriter.Write(jsonChunk.mLength);
            mWriter.Write(jsonChunk.mType);

            ADD_OFFSET("JSONDataOffset");
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
            mWriter.Write(jsonBytes);

            int length = (int)GET_LAST_CHUNK_SIZE("JSONDataOffset");
            if (length != ((length >> 2) << 2))
            {
                int delta = (((length >> 2) + 1) << 2) - length;
                mWriter.Write(buffer, 0, delta);
                length += delta;
            }

            MOVE_TO_OFFSET("JSONOffset");
            mWriter.Write(length);
            MOVE_TO_END();
        }

        /// <summary>
        /// Same layout as the JSON chunk, but it copies temp.bin from the output folder and pads
        /// with zero bytes. temp.bin is queued for deletion once it has been read.
        /// </summary>
        public void WriteBINChunk()
        {
            byte[] buffer = new byte[16];

            SGLBChunk binChunk;
            binChunk.mLength = 0;
            binChunk.mType = CHUNK_BIN;

            ADD_OFFSET("BINOffset");
            mWriter.Write(binChunk.mLength);
            mWriter.Write(binChunk.mType);

            ADD_OFFSET("BINDataOffset");
            string path = mDirectory + "temp.bin";
            byte[] binData = null;
            try
            {
                binData = File.ReadAllBytes(path);
            }
            catch (Exception) { };

            if (binData != null)
            {
                mFilesToDelete.Add(path);

                mWriter.Write(binData, 0, binData.Length);
                int length = (int)GET_LAST_CHUNK_SIZE("BINDataOffset");
                if (length != ((length >> 2) << 2))
                {
                    int delta = (((length >> 2) + 1) << 2) - length;
                    mWriter.Write(buffer, 0, delta);
                    length += delta;
                }

                MOVE_TO_OFFSET("BINOffset");
                mWriter.Write(length);
                MOVE_TO_END();
            }
        }

        /// <summary>
        /// Merges scene buffers 0 to count-1, in id order, into temp.bin. Before each copy, views
        /// on buffer i get the running byte total added to their offset and move to buffer 0, so
        /// with buffers of 100 and 60 bytes a view at offset 8 in buffer 1 ends up at 108. The
        /// total uses each buffer's declared mByteLenght, which must equal its file size. Every
        /// existing texture file is then appended with a new view, and its source points to that
        /// view.
        /// </summary>
        public void CreateBinaryBuffer(GltfScene scene)
        {
            byte[] buffer = new byte[16];

            int bufferSize = 65536;
            byte[] buffer2 = new byte[bufferSize];

            BinaryWriter output = new BinaryWriter(File.Open(mDirectory + "temp.bin", FileMode.Create));
            GltfBuffer outbuffer = new GltfBuffer();
            outbuffer.mID = 0;
            outbuffer.mByteLenght = 0;

            int numbuffers = scene.mBuffers.Count;
            for (int i = 0; i < numbuffers; i++)
            {
                // remap buffer view buffer ids
                foreach (var bv in scene.mBufferViews)
                {
                    if (bv.Value.mBufferID == i)
                    {
                        bv.Value.mByteOffset += outbuffer.mByteLenght;
                        bv.Value.mBufferID = 0;
                    }
                }

                // copy
                var buf = scene.mBuffers[i];
                var input = new BinaryReader(File.Open(mDirectory + buf.mURI, FileMode.Open));
                int currentRead = 0;
                while ((currentRead = input.Read(buffer2, 0, bufferSize)) > 0)
                {
                    output.Write(buffer2, 0, currentRead);
                }
                output.Flush();
                input.Close();

                // combine
                outbuffer.mByteLenght += buf.mByteLenght;
            }

            // cleanup buffers and buffer views
            for (int i = 0; i < numbuffers; i++)
            {
                GltfBuffer buf = scene.mBuffers[i];
                string tempFile = mDirectory + buf.mURI;
                mFilesToDelete.Add(tempFile);
            }

            // do the same for textures
            foreach (var tex in scene.mTextures)
            {
                GltfTextureSource src = scene.mTexturesSources[tex.Value.mSourceId];
                string path = mDirectory + src.mURI;

                if (File.Exists(path))
                {
                    var fext = Path.GetExtension(path).ToLower();

                    // Any extension other than jpg or jpeg is labeled PNG.
                    if (fext.Contains("jpg") || fext.Contains("jpeg"))
                    {
                        src.mMimeType = "image/jpeg";
                    }
                    else
                    { 
                        src.mMimeType = "image/png"; 
                    }

                    // copy file contents
                    GltfBufferView bview = new GltfBufferView();
                    bview.mBufferID = 0;
                    bview.mByteOffset = outbuffer.mByteLenght;
                    bview.mByteStride = 0;
                    bview.mTarget = 0;
                    // The view length is the file size on disk, and the merged length grows by the
                    // same amount.
                    bview.mByteLenght = new FileInfo(path).Length;

                    var input = new BinaryReader(File.Open(path, FileMode.Open));
                    int currentRead = 0;
                    while ((currentRead = input.Read(buffer2, 0, bufferSize)) > 0)
                    {
                        output.Write(buffer2, 0, currentRead);
                    }
                    output.Flush();
                    input.Close();

                    // combine
                    outbuffer.mByteLenght += bview.mByteLenght;

                    // add buffer view
                    src.mBufferViewID = scene.mBufferViews.Count;
                    // New view ids follow the current count, after the views of the merged
                    // buffers.
                    scene.mBufferViews[src.mBufferViewID] = bview;

                    // add file to bin chunk
                    mFilesToDelete.Add(path);
                }
            }

            output.Flush();
            output.Close();

            // cleanup
            scene.mBuffers.Clear();
            // The scene keeps only the merged buffer, at key 0, and its length is the sum of all
            // copied parts.
            scene.mBuffers[0] = outbuffer;
        }

        /// <summary>
        /// Deletes every queued temporary file and empties the static list. GltfExporter.Clear
        /// calls it after each export.
        /// </summary>
        public static void Clear()
        {
            foreach(var f in mFilesToDelete)
            {
                GltfUtility.DeleteFile(f);
            }
            mFilesToDelete.Clear();
        }

        #region IDisposable Support

        private bool _disposedValue = false;

        /// <summary>
        /// Explicit disposal goes through Close, which fills in the length. The finalizer path only
        /// marks the object disposed and leaves the streams alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Close();
                    mWriter?.Dispose();
                    mOut?.Dispose();
                }
                _disposedValue = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GltfGLB()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Field order matches the write order in Open: magic, version, length.
        /// </summary>
        private struct SGLBHeader
        {
            public int mMagic;
            public int mVersion;
            public int mLength;
        }

        /// <summary>
        /// mLength counts only the padded chunk data, not this 8-byte header.
        /// </summary>
        private struct SGLBChunk
        {
            public int mLength;
            public int mType;
        }
    }
}
