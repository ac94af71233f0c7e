/*
 * Keeps compiled shader byte streams in memory, keyed by shader description, and mirrors them in a
 * binary file in the product folder. The file is read once: at build-up when the settings report
 * shader model 5, or else the first time EnableShaderCaching turns on. It is rewritten when the
 * device is disposing, but only if Store changed something. Every public lookup and store does
 * nothing while EnableShaderCaching is off. Flush is the exception: it always clears memory and
 * deletes the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage;

public class ShaderDiskCache : IShaderDiskCache,
    IBuilderAware
{
    private readonly IDeviceContext deviceContext;
    private readonly IGlobalDrawingSettings globalDrawingSettings;
    private readonly IUserApplicationDataFolders userApplicationDataFolders;

    private static readonly ILog log = LogManager.GetLogger();

    /// <summary>
    /// Lookups depend on how ShaderDescription implements equality and hashing, since the default
    /// comparer is used.
    /// </summary>
    private readonly Dictionary<ShaderDescription, ShaderDiskCacheEntry> shaderCache =
        new Dictionary<ShaderDescription, ShaderDiskCacheEntry>();

    /// <summary>
    /// Set by Store. Cleared after the save that runs when the device is disposing.
    /// </summary>
    private bool diskStorageInvalidated;
    /// <summary>
    /// Set as soon as the file is opened, even if the header is then rejected. This keeps the
    /// property-change path from trying to load again.
    /// </summary>
    private bool cacheLoaded;

    /// <summary>
    /// The same marker is written before the header, before each entry and before each stream. A
    /// version mismatch throws away the whole file.
    /// </summary>
    private const uint ShaderCacheToken = 0xF33DD00D;
    private const Int32 ShaderDiskCacheVersionNumber = 172;

    public ShaderDiskCache(IDeviceContext deviceContext,
        IGlobalDrawingSettings globalDrawingSettings,
        IUserApplicationDataFolders userApplicationDataFolders)
    {
        this.deviceContext       = deviceContext;
        this.globalDrawingSettings = globalDrawingSettings;
        this.userApplicationDataFolders = userApplicationDataFolders;
    }

    public void OnBuiltUp(string id)
    {
        deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
        globalDrawingSettings.PropertyChanged += globalDrawingSettings_PropertyChanged;

        if (globalDrawingSettings.IsShaderModel5())
        {
            using (new FunctionTimer("Loading Cached Shaders into RAM", 0))
            {
                LoadShadersFromDisk();
            }
        }

        try
        {
            // Removes a file with the same path except "shaders" in place of "shaders1". Any
            // failure during the removal is ignored.
            if (File.Exists(Filename.Replace("shaders1", "shaders")))
            {
                File.Delete(Filename.Replace("shaders1", "shaders"));
            }
        }
        catch
        {
            // Ignore
        }
    }

    public void OnTearingDown()
    {
        deviceContext.DeviceDisposingEvent -= deviceContext_DeviceDisposing;
        globalDrawingSettings.PropertyChanged -= globalDrawingSettings_PropertyChanged;
    }

    private void globalDrawingSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Loads only the first time caching is turned on without a cache already loaded, then
        // unsubscribes so later toggles do nothing. The second unsubscribe in OnTearingDown then
        // has no effect.
        if (e.PropertyName == "EnableShaderCaching" &&
            globalDrawingSettings.EnableShaderCaching &&
            !cacheLoaded)
        {
            LoadShadersFromDisk();
            globalDrawingSettings.PropertyChanged -= globalDrawingSettings_PropertyChanged;
        }
    }

    private void deviceContext_DeviceDisposing(object sender, EventArgs e)
    {
        // The flag is cleared whether or not the save ran. A save happens again only after a new
        // Store.
        if (diskStorageInvalidated)
        {
            SaveShadersToDisk();
        }

        diskStorageInvalidated = false;
    }

    private string Filename => Path.Combine(userApplicationDataFolders.ProductFolder, "shaders1.cache");

    private void LoadShadersFromDisk()
    {
        if (!globalDrawingSettings.EnableShaderCaching)
        {
            return;
        }

        try
        {
            if (!File.Exists(Filename))
            {
                return;
            }

            // The file is opened with FileShare.None, so no other open of the file can succeed
            // while it is being read.
            using (var fs = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var sr = new BinaryReader(fs, Encoding.Default))
            {
                cacheLoaded = true;

                var token = sr.ReadUInt32();

                if (token != ShaderCacheToken)
                {
                    log.Warn("Shader Cache token mismatch. Ignoring file.");
                    fs.Close();
                    return;
                }

                var versionnumber = sr.ReadInt32();
                if (versionnumber != ShaderDiskCacheVersionNumber)
                {
                    log.Warn("Shader Cache version mismatch. Ignoring file.");
                    fs.Close();
                    return;
                }

                // File layout: marker, version, entry count. Then, for each entry: marker, blend
                // type, description, pass count, and for each pass a vertex record and a pixel
                // record. Each record is a marker, a byte length and the bytes.
                var maxEntries = sr.ReadInt32();

                for (var i = 0; i < maxEntries; i++)
                {
                    token = sr.ReadUInt32();

                    if (token == ShaderCacheToken)
                    {
                        var entry = new ShaderDiskCacheEntry();
                        entry.MultiPassBlendType = (MultiPassBlendType) sr.ReadInt32();
                        entry.ShaderDescription = new ShaderDescription();
                        entry.ShaderDescription.ReadBinaryData(sr);

                        // Read shader data
                        var maxSubEntries = sr.ReadInt32();
                        // The markers before each stream are read to advance the reader but are
                        // not compared with the expected value.
                        for (var si = 0; si < maxSubEntries; si++)
                        {
                            // Vertex stream
                            token = sr.ReadUInt32();
                            var numbytes = sr.ReadInt32();
                            var streamdata = sr.ReadBytes(numbytes);

                            entry.VertexByteStreams.Add(streamdata);

                            // Pixel stream
                            token = sr.ReadUInt32();
                            numbytes = sr.ReadInt32();
                            streamdata = sr.ReadBytes(numbytes);
                            entry.PixelByteStreams.Add(streamdata);
                        }

                        // If two entries have equal descriptions, the one read later replaces the
                        // earlier one.
                        shaderCache[entry.ShaderDescription] = entry;
                    }
                }
            }
        }
        catch (IOException ex)
        {
            // Ignore exceptions
        }
    }

    private void SaveShadersToDisk()
    {
        if (!globalDrawingSettings.EnableShaderCaching)
        {
            return;
        }

        try
        {
            // FileMode.Create overwrites any existing file, so the file always holds exactly the
            // current contents of the dictionary.
            using (var fs = File.Open(Filename, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var sr = new BinaryWriter(fs, Encoding.Default))
            {
                // Write the header
                sr.Write(ShaderCacheToken);
                sr.Write(ShaderDiskCacheVersionNumber);
                sr.Write(shaderCache.Values.Count);

                // Now write each cache entry

                foreach (var entry in shaderCache.Values)
                {
                    sr.Write(ShaderCacheToken);

                    sr.Write((Int32) entry.MultiPassBlendType);

                    entry.ShaderDescription.WriteBinaryData(sr);

                    // The loop assumes both stream lists have at least GetSequenceCount items. An
                    // entry with two passes writes this count, then four length-prefixed records:
                    // vertex, pixel, vertex, pixel.
                    sr.Write((Int32) entry.GetSequenceCount());

                    for (var i = 0; i < entry.GetSequenceCount(); i++)
                    {
                        sr.Write(ShaderCacheToken);

                        sr.Write((Int32) entry.VertexByteStreams[i].Length);
                        sr.Write(entry.VertexByteStreams[i]);

                        sr.Write(ShaderCacheToken);

                        sr.Write((Int32) entry.PixelByteStreams[i].Length);
                        sr.Write(entry.PixelByteStreams[i]);
                    }
                }
            }
        }
        catch (IOException)
        {
            // Ignore exceptions
        }
    }

    /// <summary>
    /// With caching off this returns false even if entries were loaded earlier.
    /// </summary>
    public bool Contains(ShaderDescription description)
    {
        if (!globalDrawingSettings.EnableShaderCaching)
        {
            return false;
        }

        return shaderCache.ContainsKey(description);
    }

    public ShaderDiskCacheEntry Lookup(ShaderDescription description)
    {
        if (!globalDrawingSettings.EnableShaderCaching)
        {
            return null;
        }

        if (shaderCache.ContainsKey(description))
        {
            return shaderCache[description];
        }
        return null;
    }

    public void Store(ShaderDescription description,
        ShaderDiskCacheEntry entry)
    {
        if (!globalDrawingSettings.EnableShaderCaching)
        {
            return;
        }

        // An entry with an equal description is replaced, otherwise one is added, so each
        // description holds at most one entry.
        if (shaderCache.ContainsKey(description))
        {
            shaderCache[description] = entry;
        }
        else
        {
            shaderCache.Add(description, entry);
        }
        diskStorageInvalidated = true;
    }

    public void Flush()
    {
        // diskStorageInvalidated is not reset here. After an earlier Store, the save during device
        // disposing still runs and writes a file whose header says zero entries.
        shaderCache.Clear();
        if (File.Exists(Filename))
        {
            File.Delete(Filename);
        }
    }
}
