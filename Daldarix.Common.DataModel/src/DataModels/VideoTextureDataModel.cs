/*
 * Extends a decal with video or image-sequence frame data: frame textures, source file names and
 * locations, frame rate, size and duration. When IsImageSequence is true and frames exist,
 * Duration is derived from frame count and FPS; otherwise it comes from the stored value. For that
 * reason, FPS and frame-list changes announce Duration. Clone rebuilds each frame node, so the
 * copy owns its frame list and nodes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class VideoTextureDataModel : DecalDataModel, IVideoTextureDataModel
    {
        private IInventoryTextureDataModel texture;

        public override IInventoryTextureDataModel Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                RaiseThisPropertyChanged("Texture");
            }
        }

        private List<InventoryTextureNode> framesTextureInfoDictionary = new List<InventoryTextureNode>();
        

        public List<InventoryTextureNode> FramesTextureInfoDictionary
        {
            get { return framesTextureInfoDictionary; }
            set
            {
                framesTextureInfoDictionary = value;
                // Duration is announced only in image-sequence mode, the only case where the frame
                // count feeds it.
                if (isImageSequence)
                {
                    RaisePropertyChanged("Duration");
                }
            }
        }

        private string[] files = new string[0];

        public string[] Files
        {
            get { return files; }
            set
            {
                files = value;
            }
        }

        private float fps = 5;

        public float FPS
        {
            get { return fps; }
            set
            {
                // Values below 1 are ignored, which also keeps the Duration division away from
                // zero; for example, setting 0.5 leaves fps at its previous value.
                if (value < 1)
                    return;
                fps = value;
                RaisePropertyChanged("Duration");
            }
        }

        private string frameLocation;

        public string FramesLocation
        {
            get { return frameLocation; }
            set
            {
                frameLocation = value;
                RaiseThisPropertyChanged("FramesLocation");
                // Files is announced too, although this setter does not change the files array.
                RaisePropertyChanged("Files");
            }
        }

        private string videoExtension;

        public string VideoExtension
        {
            get { return videoExtension; }
            set
            {
                videoExtension = value;
            }
        }

        private string videoLocation;

        public string VideoLocation
        {
            get { return videoLocation; }
            set
            {
                videoLocation = value;
            }
        }

        private bool isImageSequence = false;
        public bool IsImageSequence
        {
            get { return isImageSequence; }
            set
            {
                // No notification is raised here, even though this flag switches how Duration is
                // computed.
                isImageSequence = value;
            }
        }

        public int Width { get; set; }
        public int Height { get; set; }

        private float duration = 0.001f;
        public float Duration
        {
            get
            {
                // For example, 30 frames at 5 FPS gives 30 / 5 = 6 seconds. With no frames, or
                // when this is not an image sequence, the stored duration is returned, which
                // starts at 0.001.
                if (isImageSequence && framesTextureInfoDictionary.Count > 0)
                {
                    return framesTextureInfoDictionary.Count / fps;
                }
                return duration;
            }
            set
            {
                // Values at or below 0.001 are ignored, so the stored duration never drops below
                // its starting 0.001. In image-sequence mode with frames, the stored value is kept
                // but not returned.
                if (value > 0.001)
                    duration = value;
            }
        }

        public override object Clone(bool replaceGuid)
        {
            VideoTextureDataModel dm = (VideoTextureDataModel)base.Clone(replaceGuid);
            // Assigning through the property may announce Duration on the copy when
            // IsImageSequence is true; the list is then filled in place.
            dm.FramesTextureInfoDictionary = new List<InventoryTextureNode>();
            foreach(InventoryTextureNode itnode in this.FramesTextureInfoDictionary )
            {
                // Each frame node is a new object with a freshly generated Guid, whatever
                // replaceGuid is. Its construction info is also a new object, holding the same
                // image handle, settings and operations as the source frame.
                dm.FramesTextureInfoDictionary.Add(new InventoryTextureNode
                    {
                        Active = itnode.Active,
                        Name = itnode.Name,
                        Guid = System.Guid.NewGuid(),
                        TextureUsage = itnode.TextureUsage,
                        TextureConstructionInfo = new TextureConstructionInfo
                        {
                            ImageHandle = itnode.TextureConstructionInfo.ImageHandle,
                            TextureSettings = itnode.TextureConstructionInfo.TextureSettings,
                            TextureOperations = itnode.TextureConstructionInfo.TextureOperations
                        }
                    });
            }
            return dm;
        }
    }
}
