/*
 * Turns scene animation keyframes into glTF animation data. Each constructor builds per-target
 * channels from AnimationData keyframes, then WriteAnimationToFile registers one buffer, three
 * buffer views and one accessor per written block in the shared GltfScene tables and writes the
 * binary data. The file holds all key times first, then translation vectors, then rotation
 * vectors. Ids come from the current counts of the scene's buffer, buffer-view and accessor
 * tables, so the order of these registrations fixes the ids. mScene must be set before
 * WriteAnimationToFile runs, since it supplies the output file name and every table.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using System;
using System.Collections.Generic;
using System.IO;


namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfAnimation
    {
        public int mId = -1;
        public int mBufferId = -1;
        public string mName;
        /// <summary>
        /// Filled in pairs per target, a translation channel then a rotation channel, and the write
        /// loops visit them in that order.
        /// </summary>
        public List<GltfAnimationChannel> mChannels = new List<GltfAnimationChannel>();
        private GltfScene mScene;

        /// <summary>
        /// Merges the animations of many nodes into one animation named Timeline. Pairs whose data
        /// is inactive or has no keyframes add nothing, and if no pair adds channels, no buffer,
        /// view or file is created.
        /// </summary>
        public GltfAnimation(List<KeyValuePair<AnimationData, GltfNode>> anims, GltfScene scene)
        {
            mBufferId = -1;
            mScene = scene;
            mName = "Timeline";

            foreach (KeyValuePair<AnimationData, GltfNode> pair in anims)
            {
                AnimationData data = pair.Key;
                GltfNode nodeTarget = pair.Value;

                if (data.Active)
                {
                    if (data.Keyframes.Data.Count > 0)
                    {
                        GltfAnimationChannel channelTranslation = new GltfAnimationChannel();
                        GltfAnimationChannel channelRotation = new GltfAnimationChannel();
                        GltfAnimationChannel channelScale = new GltfAnimationChannel();

                        channelTranslation.mPath = GltfAnimationChannel.PathType.PATH_TRANSLATION;
                        channelRotation.mPath = GltfAnimationChannel.PathType.PATH_ROTATION;
                        channelScale.mPath = GltfAnimationChannel.PathType.PATH_SCALE;

                        channelTranslation.mTargetId = nodeTarget.mID;
                        channelRotation.mTargetId = nodeTarget.mID;
                        channelScale.mTargetId = nodeTarget.mID;

                        // Each source keyframe yields one key per channel at the same time, so all
                        // channels of a target have equal key counts.
                        foreach (AnimationKeyframeData keyData in data.Keyframes.Data)
                        {
                            GltfAnimationKeyframe keyTranslation = new GltfAnimationKeyframe();
                            GltfAnimationKeyframe keyRotation = new GltfAnimationKeyframe();
                            GltfAnimationKeyframe keyScale = new GltfAnimationKeyframe();

                            keyTranslation.mTime = keyData.Time;
                            keyRotation.mTime = keyData.Time;
                            keyScale.mTime = keyData.Time;
                            keyRotation.mValue = keyData.Rotation;
                            // Translation is widened to Float4 with W 0; the writer later emits
                            // only X, Y and Z.
                            keyTranslation.mValue = new Float4(keyData.Translation, 0);
                            keyScale.mValue = new Float4(keyData.Scale, 1);

                            channelTranslation.mKeyframes.Add(keyTranslation);
                            channelRotation.mKeyframes.Add(keyRotation);
                            channelScale.mKeyframes.Add(keyScale);
                        }
                        // mChannels receives only the translation and rotation channels, so those
                        // two are what gets written.
                        mChannels.Add(channelTranslation);
                        mChannels.Add(channelRotation);
                    }
                }
            }

            if (mChannels.Count > 0)
            {
                WriteAnimationToFile();
            }
        }

        /// <summary>
        /// Builds an animation for one target, named after the data. Inactive data, or data without
        /// keyframes, returns at once, leaving mScene and mName unset, mChannels empty and nothing
        /// written.
        /// </summary>
        public GltfAnimation(AnimationData data, GltfNode target, GltfScene scene)
        {
            mBufferId = -1;
            if (!data.Active || data.Keyframes.Data.Count == 0)
                return;
            
            mScene = scene;
            mName = data.Name;

            GltfAnimationChannel channelTranslation = new GltfAnimationChannel();
            GltfAnimationChannel channelRotation = new GltfAnimationChannel(); 
            GltfAnimationChannel channelScale = new GltfAnimationChannel();

            channelTranslation.mPath = GltfAnimationChannel.PathType.PATH_TRANSLATION;
            channelRotation.mPath = GltfAnimationChannel.PathType.PATH_ROTATION;
            channelScale.mPath = GltfAnimationChannel.PathType.PATH_SCALE;

            channelTranslation.mTargetId = target.mID;
            channelRotation.mTargetId = target.mID;
            channelScale.mTargetId = target.mID;

            foreach(AnimationKeyframeData keyData in data.Keyframes.Data)
            {
                GltfAnimationKeyframe keyTranslation = new GltfAnimationKeyframe();
                GltfAnimationKeyframe keyRotation = new GltfAnimationKeyframe();
                GltfAnimationKeyframe keyScale = new GltfAnimationKeyframe();

                keyTranslation.mTime = keyData.Time;
                keyRotation.mTime = keyData.Time;
                keyScale.mTime = keyData.Time;
                keyRotation.mValue = keyData.Rotation;
                keyTranslation.mValue = new Float4( keyData.Translation, 0 );
                keyScale.mValue = new Float4( keyData.Scale, 1 );

                channelTranslation.mKeyframes.Add(keyTranslation);
                channelRotation.mKeyframes.Add(keyRotation);
                channelScale.mKeyframes.Add(keyScale);
            }

            mChannels.Add(channelTranslation);
            mChannels.Add(channelRotation);

            // Runs unconditionally here, since the early return above guarantees two channels.
            WriteAnimationToFile();
        }

        /// <summary>
        /// Writes every channel's data to the animation asset file and registers the matching glTF
        /// records in mScene. As a worked layout, take two channels with 5 keys each. Times take
        /// 2*5*4 = 40 bytes at view offset 0, with accessors at 0 and 20. Translations take 5*12 =
        /// 60 bytes at view offset 40, and rotations take 5*16 = 80 bytes at view offset 100, for
        /// 180 bytes in total.
        /// </summary>
        private void WriteAnimationToFile()
        {
            // Both flags are fixed true, so all three views are created; the null checks further
            // down cover a false flag.
            bool writeTrans = true;
            bool writeRotat = true;

            GltfBuffer mBuffer = new GltfBuffer();
            // The file name comes from the scene; the buffer URI keeps only its file-name part,
            // dropping any directory.
            string outputFilename = mScene.GetAnimationAssetFilename();
            mBuffer.mURI = Path.GetFileName(outputFilename);
            // The new buffer's id is the table count before adding, which gives 0, 1, 2 and so on
            // when every buffer is added this way.
            int bufferID = mScene.mBuffers.Count;
            mBuffer.mID = bufferID;
            mScene.mBuffers.Add(mBuffer.mID, mBuffer);


            // One input view holds the key times of all channels back to back; its stride of 4 is
            // one float.
            GltfBufferView bufferViewInput = new GltfBufferView();
            bufferViewInput.mBufferID = bufferID;
            bufferViewInput.mByteStride = 4;
            // 34963 and 34962 are the GL element-array and array buffer target codes used by glTF.
            bufferViewInput.mTarget = 34963;
            int inputBufferViewID = mScene.mBufferViews.Count;
            mScene.mBufferViews.Add(inputBufferViewID, bufferViewInput);

            GltfBufferView bufferViewOutputTranslation = writeTrans ? new GltfBufferView() : null;
            int outputBufferViewIDT = -1;
            if (writeTrans)
            {
                bufferViewOutputTranslation.mBufferID = bufferID;
                // A stride of 12 is three floats per translation; the rotation view below uses 16,
                // four floats.
                bufferViewOutputTranslation.mByteStride = 12;
                bufferViewOutputTranslation.mTarget = 34962;
                outputBufferViewIDT = mScene.mBufferViews.Count;
                mScene.mBufferViews.Add(outputBufferViewIDT, bufferViewOutputTranslation);
            }

            GltfBufferView bufferViewOutputRotation = writeRotat ? new GltfBufferView() : null;
            int outputBufferViewIDR = -1;
            if (writeRotat)
            {
                bufferViewOutputRotation.mBufferID = bufferID;
                bufferViewOutputRotation.mByteStride = 16;
                bufferViewOutputRotation.mTarget = 34962;
                outputBufferViewIDR = mScene.mBufferViews.Count;
                mScene.mBufferViews.Add(outputBufferViewIDR, bufferViewOutputRotation);
            }

            // Data goes to a temporary file first and is copied to the asset file afterwards.
            string tempFilename = Path.GetTempFileName();
            FileStream fStream = File.Create( tempFilename, 65535, FileOptions.RandomAccess );
            // A fresh file starts at position 0, so the input view's offset is 0; later views take
            // the position where their own block starts.
            bufferViewInput.mByteOffset = fStream.Position;


            BinaryWriter wStream = new BinaryWriter(fStream);
            //timing data in float
            foreach (GltfAnimationChannel curChannel in mChannels)
            {
                // Each channel, whatever its path, gets its own time accessor over its own slice
                // of the input view, so translation and rotation times are each stored.
                GltfAccessor dataAccessor = new GltfAccessor();
                curChannel.mKeyAccessorId = mScene.mAccessors.Count;
                mScene.mAccessors.Add(curChannel.mKeyAccessorId, dataAccessor);

                dataAccessor.mBufferViewID = inputBufferViewID;
                // 5126 is the glTF component type for 32-bit float, matching the float writes
                // below.
                dataAccessor.mComponentType = 5126;
                dataAccessor.mType = GltfAccessor.DataType.Scalar;
                // Accessor offsets are relative to their view: the stream position minus the
                // view's start.
                dataAccessor.mByteOffset = fStream.Position;
                dataAccessor.mByteOffset -= bufferViewInput.mByteOffset;
                foreach (GltfAnimationKeyframe curKey in curChannel.mKeyframes)
                {
                    wStream.Write(curKey.mTime);
                    // mCount counts keys, while the view length grows by the 4 bytes just written.
                    ++dataAccessor.mCount;
                    bufferViewInput.mByteLenght += 4;
                }
            }
            if (writeTrans)
            {
                // The translation view starts where the time block ended; its accessors cover only
                // channels with the translation path.
                bufferViewOutputTranslation.mByteOffset = fStream.Position;
                foreach (GltfAnimationChannel curChannel in mChannels)
                {
                    if (curChannel.mPath == GltfAnimationChannel.PathType.PATH_TRANSLATION)
                    {
                        GltfAccessor dataAccessor = new GltfAccessor();
                        curChannel.mAccessorId = mScene.mAccessors.Count;
                        mScene.mAccessors.Add(curChannel.mAccessorId, dataAccessor);

                        dataAccessor.mBufferViewID = outputBufferViewIDT;
                        dataAccessor.mComponentType = 5126;
                        dataAccessor.mType = GltfAccessor.DataType.Vec3;
                        dataAccessor.mByteOffset = fStream.Position;
                        dataAccessor.mByteOffset -= bufferViewOutputTranslation.mByteOffset;
                        // Only X, Y and Z are written, 12 bytes per key, matching the Vec3 type
                        // and the stride.
                        foreach (GltfAnimationKeyframe curKey in curChannel.mKeyframes)
                        {
                            wStream.Write(curKey.mValue.X);
                            wStream.Write(curKey.mValue.Y);
                            wStream.Write(curKey.mValue.Z);
                            ++dataAccessor.mCount;
                            bufferViewOutputTranslation.mByteLenght += 12;
                        }
                    }
                }
            }

            if (writeRotat)
            {
                // Rotation values go out with all four components, 16 bytes per key, after the
                // translation block.
                bufferViewOutputRotation.mByteOffset = fStream.Position;
                foreach (GltfAnimationChannel curChannel in mChannels)
                {
                    if (curChannel.mPath == GltfAnimationChannel.PathType.PATH_ROTATION)
                    {
                        GltfAccessor dataAccessor = new GltfAccessor();
                        curChannel.mAccessorId = mScene.mAccessors.Count;
                        mScene.mAccessors.Add(curChannel.mAccessorId, dataAccessor);

                        dataAccessor.mBufferViewID = outputBufferViewIDR;
                        dataAccessor.mComponentType = 5126;
                        dataAccessor.mType = GltfAccessor.DataType.Vec4;
                        dataAccessor.mByteOffset = fStream.Position;
                        dataAccessor.mByteOffset -= bufferViewOutputRotation.mByteOffset;
                        foreach (GltfAnimationKeyframe curKey in curChannel.mKeyframes)
                        {
                            wStream.Write(curKey.mValue.X);
                            wStream.Write(curKey.mValue.Y);
                            wStream.Write(curKey.mValue.Z);
                            wStream.Write(curKey.mValue.W);
                            ++dataAccessor.mCount;
                            bufferViewOutputRotation.mByteLenght += 16;
                        }
                    }
                }
            }

            // Closing the BinaryWriter also closes fStream, so the temporary file is complete
            // before it is reopened for reading.
            wStream.Flush();
            wStream.Close();

            // File.Create overwrites any existing asset file of that name.
            FileStream fs = File.Create(outputFilename);
            BinaryWriter gltfWriter = new BinaryWriter(fs);
            FileStream fr = File.OpenRead( tempFilename );
            // Copies the whole temporary file from its start, so offsets recorded above stay valid
            // in the asset file.
            fr.CopyTo(fs);

            // Buffer length is the sum of the three view lengths, which equals the bytes copied,
            // since the views sit back to back from 0.
            mBuffer.mByteLenght = bufferViewInput.mByteLenght + ( bufferViewOutputTranslation != null ? bufferViewOutputTranslation.mByteLenght : 0 ) + ( bufferViewOutputRotation != null ? bufferViewOutputRotation.mByteLenght : 0 );
            // Shifting right then left by 2 clears the low two bits, so a mismatch means the
            // length is not a multiple of 4.
            if ((mBuffer.mByteLenght >> 2 << 2) != mBuffer.mByteLenght)
            {
                byte ZERO_8 = 0;
                
                // Rounds up to the next multiple of 4. A length of 182 gives (45+1)*4 = 184, so 2
                // zero bytes are appended and counted in the buffer length.
                long padding = (((mBuffer.mByteLenght >> 2) + 1) << 2) - mBuffer.mByteLenght;
                for (long j = 0; j < padding; j++)
                {
                    gltfWriter.Write(ZERO_8);
                }

                mBuffer.mByteLenght += padding;
            }


            // Closing gltfWriter closes the asset stream; the reader fr is closed before the
            // temporary file it holds open is deleted.
            gltfWriter.Close();
            fr.Close();
            GltfUtility.DeleteFile(tempFilename);

        }
    }
}
