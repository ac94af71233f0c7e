/*
 * Imports a Wavefront OBJ file and the MTL file beside it into a SceneNode tree whose nodes
 * produce mesh and material data on request. The constructor runs three steps in a fixed order. A
 * first pass counts records to size the lists. A second pass reads positions, normals, texture
 * coordinates and faces, and creates one child node per distinct group/material pair. Then the
 * material file fills the name-to-material dictionary. Meshes are not built up front: FetchData
 * later looks up a node's face ranges and builds a deduplicated mesh with its single material and
 * group layer.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Daldarix.Importers.ObjSupport;

/// <summary>
/// this class loads the geometry specified in the .obj file into a scene data structure.
/// </summary>
public class ObjFile
{
    private readonly string filename;
    private readonly string defaultImagePath;
    /// <summary>
    /// Extensions tried, in this order, by ResolveImagePath when a referenced texture is not found
    /// as written; copied once from the constructor argument.
    /// </summary>
    private readonly List<string> defaultImageExtensions = [];
    public string Filename => filename;
    public SceneNode ImportTreeRoot => importTreeRoot;

    #region Internal Data

    /// <summary>
    /// Created by the second pass; stays null when the first pass finds no "v" records.
    /// </summary>
    private SceneNode importTreeRoot;
    /// <summary>
    /// Filled in file order, so a list position equals the OBJ 1-based index minus one, which
    /// ParseAndResolveIndex relies on.
    /// </summary>
    private List<Float4> vertices;
    private List<Float3> vertexNormals;
    /// <summary>
    /// Holds V already flipped to 1 - v by the second pass.
    /// </summary>
    private List<Float2> texCoords;
    /// <summary>
    /// One entry per "f" record in file order; FaceIndexRange start and end values are positions in
    /// this list.
    /// </summary>
    private List<VertexTableFace> faceInfo;
    /// <summary>
    /// Keyed by the name after newmtl; FetchData looks up the usemtl name here, so the two must
    /// match exactly under the default string comparer.
    /// </summary>
    private Dictionary<string, MaterialInfo> materialNameToObjMtlInfoDictionary;
    /// <summary>
    /// A pair can own several ranges when its faces are interleaved with faces of other groups or
    /// materials in the file.
    /// </summary>
    private Dictionary<GroupMaterialIntersectionInfo, List<FaceIndexRange>> intersectionInfoToFaceIndexRangeListDictionary;
    #endregion

    /// <summary>
    /// The whole import happens here. The first pass must run before the second because it
    /// allocates the lists and dictionaries the second pass fills, and the material load needs the
    /// dictionary created there.
    /// </summary>
    public ObjFile(string filename, string defaultImagePath, IEnumerable<string> defaultImageExtensions)
    {
        this.filename = filename;
        this.defaultImagePath = defaultImagePath;
        this.defaultImageExtensions.AddRange(defaultImageExtensions);
        try
        {
            // The MTL name comes from the OBJ name, not from any mtllib record (no case reads
            // one): "scene.obj" tries "scene.mtl" first, then "scene.obj.mtl".
            string mtlFilename = filename.Substring(0, filename.LastIndexOf('.')) + ".mtl";
            if (!File.Exists(mtlFilename))
            {
                mtlFilename = filename + ".mtl";
            }
            DoFirstPassParseAndInitializeArrays(filename);
            // A list created with capacity zero means no "v" record was counted; the root stays
            // null and the geometry and material passes are skipped.
            if (vertices == null || vertices.Capacity == 0)
            {
                importTreeRoot = null;
                return;
            }
            DoSecondPassGeometryLoad(filename);
            DoMaterialFileLoad(mtlFilename);
        }
        catch (Exception e)
        {
            // Every failure, including parse errors from either file, reaches the caller as
            // FileLoadException carrying the filename, with the original exception as the inner
            // one.
            throw new FileLoadException(string.Empty, filename, e);
        }
        finally
        {
            // Runs on both success and failure, after the large temporary strings and lists from
            // parsing are no longer referenced.
            GC.Collect();
        }
    }

    /// <summary>
    /// Returns the path as written if that file exists; otherwise the first existing file with the
    /// same stem and one of the default extensions; otherwise the path as written, even though it
    /// was not found. Example: "/tex/wood.tga" with the extension "png" checks
    /// defaultImagePath/tex/wood.tga, then defaultImagePath/tex/wood.png.
    /// </summary>
    private static string ResolveImagePath(string defaultImagePath, string relativeImagePath, IEnumerable<string> defaultImageExtensions)
    {
        relativeImagePath = relativeImagePath.Replace('/', Path.DirectorySeparatorChar);
        // Removing one leading separator keeps Path.Combine from treating the texture path as
        // rooted and discarding defaultImagePath.
        if (relativeImagePath[0] == Path.DirectorySeparatorChar)
        {
            // remove leading '/' or '\'
            relativeImagePath = relativeImagePath.Substring(1);
        }

        // Trim removes trailing whitespace that may remain from the map line.
        string fullCompositePath = Path.Combine(defaultImagePath, relativeImagePath).Trim();
        if (File.Exists(fullCompositePath))
        {
            return fullCompositePath;
        }

        var withoutExtension = relativeImagePath.LastIndexOf('.') >= 0 ? relativeImagePath.Substring(0, relativeImagePath.LastIndexOf('.')) : relativeImagePath;
        foreach (var extension in defaultImageExtensions)
        {
            var path = Path.Combine(defaultImagePath, withoutExtension + "." + extension);
            if (File.Exists(path))
            {
                return path;
            }
        }

        return fullCompositePath;
    }

    /// <summary>
    /// Returns the rest of the line, starting at the first token that is not a recognised option,
    /// so file names containing spaces survive. It returns empty when the line holds only options.
    /// Options are matched case-sensitively against the single-space split.
    /// </summary>
    private static string ExtractMapFilename(string line)
    {
        //skip past map_Kd, -s, -t and other options to the file name
        var split = line.Split([' ']);
        if (split.Length == 0)
        {
            return string.Empty;
        }
        // offset is a character position in line and always points just past the last consumed
        // argument; the option keyword itself is never added to it, because the IndexOf for its
        // first argument searches past it.
        var index = 1; //ignore the map_Kd and similar parts

        var offset = split[0].Length + 1;

        while (index < split.Length)
        {
            // groupToSkip is the number of required arguments after the option;
            // optionalGroupToSkip is the number of further arguments consumed only while they
            // parse as numbers.
            var groupToSkip = 0;
            var optionalGroupToSkip = 0;
            var str = split[index++];
            switch (str)
            {
                case "-bm":
                case "-clamp":
                case "-texres":
                case "-imfchan":
                case "-blendu":
                case "-blendv":
                    groupToSkip = 1;
                    break;
                case "-mm":
                    groupToSkip = 2;
                    break;
                case "-s":
                case "-o":
                case "-t":
                    groupToSkip = 1;
                    optionalGroupToSkip = 2;
                    break;
                // The tokens consumed by options are skipped, so the first leftover token is taken
                // as the start of the file name and everything from offset to the end of the line
                // is returned.
                default: //if it doesn't start with a "-" then it's the file name, so return.
                         //if it starts with a "-" and is not recognized above, not much we can do, so just return what we have
                    return line.Substring(offset);
            }

            for (int i = 0; i < groupToSkip; i++)
            {
                // Searching from offset finds this occurrence of the argument rather than an
                // earlier identical substring. Example: "map_Kd -s 1 1 1 wood.png" starts with
                // offset 7; the first "1" is found at 10, so offset becomes 12.
                offset = line.IndexOf(split[index], offset) + split[index].Length + 1;
                index++;
            }

            // Continuing the example, the optional "1"s move offset to 14 and then to 16, and the
            // next loop turn returns "wood.png". A token starting with "-" or one that is not a
            // number ends the optional run, so it is read as the next option or the file name.
            for (int i = 0; i < optionalGroupToSkip; i++)
            {
                var group = split[index];
                float result = 0;
                if (group.StartsWith("-") || !float.TryParse(group, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out result))
                {
                    break;
                }

                offset = line.IndexOf(group, offset) + group.Length + 1;
                index++;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Only counts records, so the lists and dictionaries can be created with their final
    /// capacities. It reads through ReadLine, so continued lines count once. "g" and "usemtl" are
    /// counted only when they carry a name, matching how the second pass treats them.
    /// </summary>
    public void DoFirstPassParseAndInitializeArrays(string objFilename)
    {
        int numVertices = 0;
        int numVertexNormals = 0;
        int numVertexTexCoords = 0;
        int numFaces = 0;
        int numObjects = 0;
        int numGroups = 0;
        int numMaterialsUsed = 0;
        int lineCount = 0;

        using var fileReader = new StreamReader(File.Open(objFilename, FileMode.Open, FileAccess.Read));

        string line;
        while ((line = ReadLine(fileReader, ref lineCount)) != null)
        {
            var lineSplit = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            if (lineSplit.Length == 0)
            {
                continue;
            }

            switch (lineSplit[0])
            {
                case "v":
                    numVertices++;
                    break;
                case "vn":
                    numVertexNormals++;
                    break;
                case "vt":
                    numVertexTexCoords++;
                    break;
                case "f":
                    numFaces++;
                    break;
                case "o":
                    numObjects++;
                    break;
                case "g":
                    if (lineSplit.Length > 1)
                    {
                        numGroups++;
                    }
                    break;
                case "usemtl":
                    if (lineSplit.Length > 1)
                    {
                        numMaterialsUsed++;
                    }
                    break;
            }
        }

        vertices = new(numVertices);
        vertexNormals = new(numVertexNormals);
        texCoords = new(numVertexTexCoords);
        faceInfo = new(numFaces);
        materialNameToObjMtlInfoDictionary = new(numMaterialsUsed);
        // One range list is created per distinct group/material pair, and that count is at least
        // the larger of the group and material counts; this is only a capacity hint.
        intersectionInfoToFaceIndexRangeListDictionary = new(Math.Max(numMaterialsUsed, numGroups));
    }

    /// <summary>
    /// Reads the geometry in file order and cuts the face list into consecutive runs, one per
    /// stretch of faces that share the current group and material. The first pass must have run,
    /// because the lists used here are created there.
    /// </summary>
    public void DoSecondPassGeometryLoad(string objFilename)
    {
        // The Uri constructor needs a path it can treat as absolute; a relative filename makes it
        // throw, and the constructor wraps that error.
        var uri = new Uri(objFilename);

        using var fileReader = new StreamReader(File.Open(objFilename, FileMode.Open, FileAccess.Read));
        importTreeRoot = SceneNode.CreateRootNode(uri);
        // The root carries a default/default key so that every node in the tree has a
        // GroupMaterialIntersectionInfo for FetchData to cast.
        importTreeRoot.InternalData = new GroupMaterialIntersectionInfo("default", "default");
        fileReader.BaseStream.Position = 0;

        int lineCount = 0;
        string line;

        // Faces that come before any "g" or "usemtl" record fall under the default group and the
        // default material.
        var groupName = "default";
        var materialName = "default";
        FaceIndexRange currFaceIndexRange = null;

        while ((line = ReadLine(fileReader, ref lineCount)) != null)
        {
            line = line.Trim();
            var lineSplit = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            if (lineSplit.Length == 0)
            {
                continue;
            }

            switch (lineSplit[0])
            {
                case "#":
                case "o":
                    continue;
                case "v":
                    // An unparsable number still adds a zero vertex, so the positions of later
                    // vertices and the indices that refer to them stay aligned; a missing W
                    // becomes 1.
                    Float4 vertex = new();
                    try
                    {
                        vertex = new(
                            float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo),
                            float.Parse(lineSplit[2], NumberFormatInfo.InvariantInfo),
                            float.Parse(lineSplit[3], NumberFormatInfo.InvariantInfo),
                            lineSplit.Length > 4 ? float.Parse(lineSplit[4], NumberFormatInfo.InvariantInfo) : 1
                        );
                    }
                    catch (FormatException)
                    {
                    }
                    vertices.Add(vertex);
                    break;
                case "vn":
                    Float3 normal = new();
                    try
                    {
                        normal = new(
                            float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo),
                            float.Parse(lineSplit[2], NumberFormatInfo.InvariantInfo),
                            float.Parse(lineSplit[3], NumberFormatInfo.InvariantInfo)
                        );
                    }
                    catch (FormatException)
                    {
                    }
                    vertexNormals.Add(normal);
                    break;
                case "vt":
                    // V is stored as 1 - v, so the texture origin moves from the bottom edge of
                    // the image to the top.
                    Float2 texCoord = new();
                    try
                    {
                        texCoord = new(
                            float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo),
                            1 - float.Parse(lineSplit[2], NumberFormatInfo.InvariantInfo)
                        );
                    }
                    catch (FormatException)
                    {
                    }
                    texCoords.Add(texCoord);
                    break;
                case "f":
                    // A null range means the group or material changed (or this is the first
                    // face), so a new run starts for the current pair. A scene node is created
                    // only the first time a pair is seen.
                    if (currFaceIndexRange == null)
                    {
                        // A new key object is built each time, so a repeated pair reaches its
                        // existing list only if GroupMaterialIntersectionInfo compares equal by
                        // content.
                        var key = new GroupMaterialIntersectionInfo(groupName, materialName);
                        if (!intersectionInfoToFaceIndexRangeListDictionary.ContainsKey(key))
                        {
                            intersectionInfoToFaceIndexRangeListDictionary.Add(key, []);
                            SceneNode group = SceneNode.CreateNode(groupName + ":" + materialName, importTreeRoot);
                            group.InternalData = new GroupMaterialIntersectionInfo(groupName, materialName);
                        }
                        // FaceIndexEnd is inclusive: the first face of a run is stored at
                        // faceInfo.Count, so a single-face run has start equal to end.
                        currFaceIndexRange = new()
                        {
                            FaceIndexStart = faceInfo.Count,
                            FaceIndexEnd = faceInfo.Count
                        };
                        intersectionInfoToFaceIndexRangeListDictionary[key].Add(currFaceIndexRange);
                    }
                    else
                    {
                        // Set before the Add, so End is the index this face is about to take.
                        // Example: faces at 0 and 1 give the range 0..1.
                        currFaceIndexRange.FaceIndexEnd = faceInfo.Count;
                    }
                    VertexTableFace vertexIndexGroup = new();
                    // Offset 2 skips "f " after RemoveMultiSpacesAndTabs has reduced the separator
                    // to one space. Relative (negative) indices resolve against the counts read so
                    // far, which matches OBJ meaning because faces are parsed in file order.
                    List<VertexTableInfo> vertTableInfoList = ParseVertexReferences(line, 2, vertices, texCoords, vertexNormals);
                    vertexIndexGroup.Vertices.AddRange(vertTableInfoList);
                    faceInfo.Add(vertexIndexGroup);
                    break;
                case "g":
                    if (lineSplit.Length > 1)
                    {
                        // The whole remainder after "g " becomes one group name, even when it
                        // lists several names; "|" is replaced with ">".
                        groupName = line.Substring(2).Trim().Replace('|', '>');
                        // Clearing the range forces a new run and key lookup on the next face,
                        // even if the group name is unchanged.
                        currFaceIndexRange = null; // group can be the same, yet material names could change
                    }
                    break;
                case "usemtl":
                    if (lineSplit.Length > 1)
                    {
                        // Takes everything after "usemtl " as the material name, so a name
                        // containing spaces is kept whole.
                        materialName = line.Substring(7).Trim();
                        currFaceIndexRange = null;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// A missing file leaves the dictionary empty; FetchData then gives every mesh a material that
    /// has only a name. Keywords are lowercased, so they match case-insensitively, but material
    /// names keep their case.
    /// </summary>
    public void DoMaterialFileLoad(string mtlFilename)
    {
        if (File.Exists(mtlFilename))
        {
            using var sr = new StreamReader(File.Open(mtlFilename, FileMode.Open, FileAccess.Read));

            MaterialInfo currMaterial = null;

            while (!sr.EndOfStream)
            {
                var line = sr.ReadLine().Trim();
                // Only spaces separate fields here; a line separated by tabs would keep the
                // keyword and its value in one token.
                var lineSplit = line.Split([' '], StringSplitOptions.RemoveEmptyEntries);
                if (lineSplit.Length == 0)
                {
                    continue;
                }
                var mode = lineSplit[0].ToLowerInvariant();

                switch (mode)
                {
                    case "newmtl":
                        // A repeated newmtl name reopens the existing entry, so later directives
                        // override or add to the earlier definition.
                        if (materialNameToObjMtlInfoDictionary.ContainsKey(lineSplit[1]))
                        {
                            currMaterial = materialNameToObjMtlInfoDictionary[lineSplit[1]];
                        }
                        else
                        {
                            currMaterial = new MaterialInfo { name = lineSplit[1] };
                            materialNameToObjMtlInfoDictionary.Add(currMaterial.name, currMaterial);
                        }
                        break;
                    case "ka":
                        currMaterial.ambient = new Float3(float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo), float.Parse(lineSplit[2], NumberFormatInfo.InvariantInfo), float.Parse(lineSplit[3], NumberFormatInfo.InvariantInfo));
                        break;
                    case "kd":
                        currMaterial.diffuse = new Float3(float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo), float.Parse(lineSplit[2], NumberFormatInfo.InvariantInfo), float.Parse(lineSplit[3], NumberFormatInfo.InvariantInfo));
                        break;
                    case "ks":
                        currMaterial.specular = new Float3(float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo), float.Parse(lineSplit[2], NumberFormatInfo.InvariantInfo), float.Parse(lineSplit[3], NumberFormatInfo.InvariantInfo));
                        break;
                    case "illum":
                        currMaterial.illuminationMode = int.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "ns":
                        currMaterial.specularExponent = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "pr":
                        currMaterial.roughness = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "pm":
                        currMaterial.metallic = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "pc":
                        currMaterial.clearcoatamount = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "pcr":
                        currMaterial.clearcoatroughness = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "ke":
                        // Only the first of the values on the line is kept, as a single emissive
                        // amount.
                        currMaterial.emissiveamount = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "aniso":
                        currMaterial.anisotropy = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "anisor":
                        currMaterial.anisotropicrotation = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "map_ka":
                        {
                            // The full line is passed, not the split tokens, so ExtractMapFilename
                            // can skip options and keep any spaces in the file name.
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.ambientInfo = new MaterialTextureInfo();
                                currMaterial.ambientInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.ambientInfo = GetClampInfo(currMaterial.ambientInfo, line);
                            }
                            break;
                        }
                    case "map_kd":
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.diffuseInfo = new MaterialTextureInfo();
                                currMaterial.diffuseInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.diffuseInfo = GetClampInfo(currMaterial.diffuseInfo, line);
                            }
                            break;
                        }
                    case "map_ks":
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.specularInfo = new MaterialTextureInfo();
                                currMaterial.specularInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.specularInfo = GetClampInfo(currMaterial.specularInfo, line);
                            }
                            break;
                        }
                    case "map_pr": // roughness, some materials
                    case "map_ns":  // roughness, some materials
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.roughnessInfo = new MaterialTextureInfo();
                                currMaterial.roughnessInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.roughnessInfo = GetClampInfo(currMaterial.roughnessInfo, line);
                            }
                            break;
                        }
                    case "map_pm": // metallic, some materials
                    case "map_refl": // metallic, some materials
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.metallicInfo = new MaterialTextureInfo();
                                currMaterial.metallicInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.metallicInfo = GetClampInfo(currMaterial.metallicInfo, line);
                            }
                            break;
                        }
                    case "map_ke":
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.emissiveInfo = new MaterialTextureInfo();
                                currMaterial.emissiveInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.emissiveInfo = GetClampInfo(currMaterial.emissiveInfo, line);
                            }
                            break;
                        }
                    // Treated as a normal map: isBumpMap stays unset, so FetchData requests no
                    // height-to-normal conversion, unlike bump and map_bump.
                    case "norm":
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.bumpInfo = new MaterialTextureInfo();
                                currMaterial.bumpInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                var tokens = line.Split([' ']);
                                if (tokens.Length > 1)
                                {
                                    var index = -1;
                                    var i = 1;
                                    // After the loop, i points at the token that follows "-bm".
                                    // Example: "bump -bm 0.5 brick.png" stops with i = 2 and reads
                                    // 0.5 as the strength; without "-bm", index stays -1 and
                                    // bumpStrength is left unchanged.
                                    while (i < tokens.Length)
                                    {
                                        if (tokens[i++].ToLowerInvariant() == "-bm")
                                        {
                                            index = i;
                                            break;
                                        }
                                    }
                                    if (index > 0 && tokens.Length >= index)
                                    {
                                        currMaterial.bumpStrength = float.Parse(tokens[i], NumberFormatInfo.InvariantInfo);
                                    }
                                }
                            }
                        }
                        break;
                    case "map_bump":
                    case "bump":
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.bumpInfo = new MaterialTextureInfo();
                                currMaterial.bumpInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                // Marks the image as a height map; FetchData passes this on as
                                // DoNormalMapConversion.
                                currMaterial.bumpInfo.isBumpMap = true;
                                var tokens = line.Split([' ']);
                                if (tokens.Length > 1)
                                {
                                    var index = -1;
                                    var i = 1;
                                    while (i < tokens.Length)
                                    {
                                        if (tokens[i++].ToLowerInvariant() == "-bm")
                                        {
                                            index = i;
                                            break;
                                        }
                                    }
                                    if (index > 0 && tokens.Length >= index)
                                    {
                                        currMaterial.bumpStrength = float.Parse(tokens[i], NumberFormatInfo.InvariantInfo);
                                    }
                                }
                            }
                        }
                        break;
                    case "d":
                        // "d" sets opacity directly and "tr" sets it as 1 - value, so whichever of
                        // the two comes later in the material wins.
                        currMaterial.alpha = float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                    case "map_d":
                        {
                            var str = ExtractMapFilename(line);
                            if (str.Trim().Length > 0)
                            {
                                currMaterial.alphaInfo = new MaterialTextureInfo();
                                currMaterial.alphaInfo.path = ResolveImagePath(defaultImagePath, str, defaultImageExtensions);
                                currMaterial.alphaInfo = GetClampInfo(currMaterial.alphaInfo, line);
                            }
                            break;
                        }
                    case "tr":
                        currMaterial.alpha = 1 - float.Parse(lineSplit[1], NumberFormatInfo.InvariantInfo);
                        break;
                }

            }
        }
    }

    /// <summary>
    /// Sets texture_clamped only when the token right after "-clamp" is "on" (any case). An absent
    /// flag or "off" leaves the info unchanged, and the same object is returned.
    /// </summary>
    private static MaterialTextureInfo GetClampInfo(MaterialTextureInfo mattexInfo, string line)
    {
        var tokens = line.Split([' ']);
        if (tokens.Length > 1)
        {
            var index = -1;
            var i = 1;
            while(i < tokens.Length)
            {
                if (tokens[i++].ToLowerInvariant() == "-clamp")
                {
                    index = i;
                    break;
                }
            }
            if (index > 0 && tokens.Length >= index)
            {
                if (tokens[i].ToLowerInvariant() == "on")
                {
                    mattexInfo.texture_clamped = true;
                }
            }
        }

        return mattexInfo;
    }

    /// <summary>
    /// Builds the data for one node of the tree created by the second pass; InternalData must be a
    /// GroupMaterialIntersectionInfo, which every node made here has. The root gets only ModelData
    /// named after the file, and a node with no face ranges gets neither mesh nor material.
    /// </summary>
    public SceneNodeData FetchData(SceneNode node)
    {
        SceneNodeData data = new(node.NodeId);
        List<FaceIndexRange> faceIndexRangeList = [];

        var intersectInfo = (GroupMaterialIntersectionInfo)node.InternalData;
        // The root is excluded, so even faces stored under default/default go only to the child
        // node created for that pair.
        if (!node.NodeId.IsRoot && intersectionInfoToFaceIndexRangeListDictionary.ContainsKey(intersectInfo))
        {
            faceIndexRangeList = intersectionInfoToFaceIndexRangeListDictionary[intersectInfo];
        }
        if (node.NodeId.IsRoot)
        {
            data.ModelData = new() { Name = Path.GetFileNameWithoutExtension(filename) };
        }
        if (faceIndexRangeList.Count == 0)
        {
            return data;
        }

        var materialName = intersectInfo.MaterialName;

        MeshData mesh = new();
        data.MeshData = mesh;

        // Maps each distinct (vertex, uv, normal) triple to one mesh vertex, so corners that share
        // all three indices reuse a vertex. Example: two triangles sharing an edge with identical
        // triples give 4 vertices instead of 6.
        Dictionary<VertexTableInfo, int> vertexHash = [];

        // These flags depend on the whole file, not this group: if any normal exists, every vertex
        // here gets a normal entry, which keeps the layer arrays parallel to mesh.Vertices.
        var useObjVertexNormals = vertexNormals != null && vertexNormals.Count > 0;
        var useObjTexCoords = texCoords != null && texCoords.Count > 0;

        var geoLayerData = new GeometryLayerData();
        mesh.GeometryLayerData.Add(geoLayerData);
        if (useObjVertexNormals)
        {
            // ControlPoint mapping with Direct reference means entry n of each layer belongs to
            // mesh vertex n, which the appends in the loop below preserve.
            geoLayerData.Normals = new(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct);
        }
        if (useObjTexCoords)
        {
            geoLayerData.TextureCoordinates = new(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct);
        }

        foreach (var ffr in faceIndexRangeList)
        {
            // The +1 accounts for FaceIndexEnd being inclusive.
            mesh.Polygons.Capacity += ffr.FaceIndexEnd - ffr.FaceIndexStart + 1;
            for (var i = ffr.FaceIndexStart; i <= ffr.FaceIndexEnd; i++)
            {
                VertexTableFace face = faceInfo[i];
                PolygonData pd = new();
                pd.VertexIndices.Capacity = face.Vertices.Count;
                for (int vi = 0; vi < face.Vertices.Count; vi++)
                {
                    VertexTableInfo triple = face.Vertices[vi];
                    if (!vertexHash.ContainsKey(triple))
                    {
                        vertexHash.Add(triple, mesh.Vertices.Count);
                        Float4 v = vertices[triple.VertexIndex];
                        mesh.Vertices.Add(v);
                        if (useObjTexCoords)
                        {
                            if (triple.UvIndex >= 0 && triple.UvIndex < texCoords.Count)
                            {
                                geoLayerData.TextureCoordinates.Data.Add(texCoords[triple.UvIndex]);
                            }
                            else
                            {
                                // Corners without a valid uv index still get an entry, so the
                                // coordinate list stays the same length as the vertex list.
                                geoLayerData.TextureCoordinates.Data.Add(new Float2(0, 0));
                            }
                        }
                        if (useObjVertexNormals)
                        {
                            if (triple.NormalIndex >= 0 && triple.NormalIndex < vertexNormals.Count)
                            {
                                // A real normal gets W = 1, and a missing one is all zeros, W
                                // included.
                                geoLayerData.Normals.Data.Add(new Float4(vertexNormals[triple.NormalIndex].X, vertexNormals[triple.NormalIndex].Y, vertexNormals[triple.NormalIndex].Z, 1));
                            }
                            else
                            {
                                geoLayerData.Normals.Data.Add(new Float4(0, 0, 0, 0));
                            }
                        }
                    }
                    pd.VertexIndices.Add(vertexHash[triple]);
                }
                mesh.Polygons.Add(pd);
            }
        }

        #region Load Materials
        // AllSame mapping gives the whole mesh the single material added below, named after the
        // usemtl name of this node's pair.
        geoLayerData.Materials = new(LayerMappingModeType.AllSame, LayerReferenceModeType.Direct);

        DsPBRMaterialData material = new()
        {
            Name = materialName
        };
        geoLayerData.Materials.Data.Add(material);

        if (materialNameToObjMtlInfoDictionary.ContainsKey(materialName))
        {
            MaterialInfo mtlInfo = materialNameToObjMtlInfoDictionary[materialName];

            // Diffuse becomes the base color with alpha fixed at 1; opacity is carried separately
            // by CutOutOpacity.
            material.BaseColor.DefaultValue = new(mtlInfo.diffuse.X, mtlInfo.diffuse.Y, mtlInfo.diffuse.Z, 1);
            material.PbrSpecularColor.DefaultValue = new(mtlInfo.specular.X, mtlInfo.specular.Y, mtlInfo.specular.Z, 1.0f);
            material.PbrMetallic.DefaultValue = mtlInfo.metallic;
            material.PbrRoughness.DefaultValue = mtlInfo.roughness;

            if (mtlInfo.diffuseInfo != null)
            {
                material.DiffuseTextureData = new TextureData()
                {
                    Source = new Uri(mtlInfo.diffuseInfo.path)
                };
                if (mtlInfo.diffuseInfo.texture_clamped)
                {
                    material.DiffuseTextureData.AddressU = TextureData.AddressType.Clamp;
                    material.DiffuseTextureData.AddressV = TextureData.AddressType.Clamp;
                }
            }

            if (mtlInfo.specularInfo != null)
            {
                material.SpecularTextureData = new TextureData()
                {
                    Source = new Uri(mtlInfo.specularInfo.path)
                };
                if (mtlInfo.specularInfo.texture_clamped)
                {
                    material.SpecularTextureData.AddressU = TextureData.AddressType.Clamp;
                    material.SpecularTextureData.AddressV = TextureData.AddressType.Clamp;
                }
            }

            if (mtlInfo.roughnessInfo != null)
            {
                material.RoughnessTextureData = new TextureData()
                {
                    Source = new Uri(mtlInfo.roughnessInfo.path)
                };
                if (mtlInfo.roughnessInfo.texture_clamped)
                {
                    material.RoughnessTextureData.AddressU = TextureData.AddressType.Clamp;
                    material.RoughnessTextureData.AddressV = TextureData.AddressType.Clamp;
                }
            }

            if (mtlInfo.metallicInfo != null)
            {
                material.MetallicTextureData = new TextureData()
                {
                    Source = new Uri(mtlInfo.metallicInfo.path)
                };
                if (mtlInfo.metallicInfo.texture_clamped)
                {
                    material.MetallicTextureData.AddressU = TextureData.AddressType.Clamp;
                    material.MetallicTextureData.AddressV = TextureData.AddressType.Clamp;
                }
            }

            if (mtlInfo.bumpInfo != null)
            {
                material.BumpTextureData = new TextureData()
                {
                    Source = new Uri(mtlInfo.bumpInfo.path)
                };
                material.BumpTextureData.DoNormalMapConversion = mtlInfo.bumpInfo.isBumpMap;
                // Strengths within 0.01 of 1 leave Amplification at its TextureData default.
                // Example: -bm 0.5 sets 0.5, while -bm 1 sets nothing.
                if (mtlInfo.bumpStrength > 1.01 || mtlInfo.bumpStrength < 0.99)
                {
                    material.BumpTextureData.Amplification = mtlInfo.bumpStrength;
                }
            }

            if (mtlInfo.alphaInfo != null)
            {
                material.TransparencyTextureData = new TextureData()
                {
                    Source = new Uri(mtlInfo.alphaInfo.path)
                };
                if (mtlInfo.alphaInfo.texture_clamped)
                {
                    material.TransparencyTextureData.AddressU = TextureData.AddressType.Clamp;
                    material.TransparencyTextureData.AddressV = TextureData.AddressType.Clamp;
                }
            }

            material.CutOutOpacity.DefaultValue = mtlInfo.alpha;
        }
        #endregion

        #region Load Group Layers
        // AllSame mapping with one GroupData labels the whole mesh with this node's group name.
        geoLayerData.Groups = new(LayerMappingModeType.AllSame, LayerReferenceModeType.Direct);
        GroupData gd = new()
        {
            Name = intersectInfo.GroupName
        };
        geoLayerData.Groups.Data.Add(gd);
        #endregion

        return data;
    }

    #region Parsing Utilities
    /// <summary>
    /// Returns one logical line: a physical line ending in "\" is joined to the next with a space
    /// in place of the backslash. Each physical line is trimmed and counted. It returns null only
    /// when the end of the stream is reached with nothing collected.
    /// </summary>
    private string ReadLine(StreamReader fileReader, ref int lineCount)
    {
        string s;
        var ret = string.Empty;

        while ((s = fileReader.ReadLine()) != null)
        {
            s = s.Trim();
            lineCount++;

            var i = s.LastIndexOf("\\");
            // An empty line also takes this branch, because LastIndexOf gives -1, which equals
            // Length - 1. Nothing is appended and reading continues, so blank lines are never
            // returned.
            if (i == s.Length - 1)
            {
                if (s.Length > 0)
                {
                    ret += s.Substring(0, s.Length - 1);
                    ret += " ";
                }
                continue;
            }
            else
            {
                ret += s;
                break;
            }
        }

        if (ret.Length == 0 && s == null)
        {
            return null;
        }

        return ret;
    }

    /// <summary>
    /// Reads one index token from currCharIndex up to the next space, tab or "/". OBJ positive
    /// indices are 1-based and become 0-based; negative ones count back from itemCount. Example:
    /// with 10 items, "3" gives 2 and "-1" gives 9. An empty or unparsable token gives -1.
    /// </summary>
    int ParseAndResolveIndex(string s, ref int currCharIndex, int itemCount)
    {
        var newIndex = s.IndexOfAny([' ', '\t', '/'], currCharIndex);
        string currStr;
        if (newIndex < 0)
        {
            currStr = s.Substring(currCharIndex);
        }
        else
        {
            currStr = s.Substring(currCharIndex, newIndex - currCharIndex);
        }
        int index;
        try
        {
            if (currStr.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = int.Parse(currStr, NumberFormatInfo.InvariantInfo);
                if (index < 0)
                {
                    index += itemCount;
                }
                else
                {
                    index--;
                }
            }
        }
        catch (FormatException)
        {
            index = -1;
        }
        // When no delimiter follows, newIndex is -1, so the cursor becomes 0; callers read a
        // cursor of 0 or less as the end of the string.
        currCharIndex = newIndex + 1;
        return index;
    }

    /// <summary>
    /// Produces one VertexTableInfo per corner in the forms v, v/vt, v//vn and v/vt/vn. The
    /// character just before the cursor tells whether the delimiter was "/" (another field follows)
    /// or a space (the next corner follows).
    /// </summary>
    List<VertexTableInfo> ParseVertexReferences(string str, int charIndexToStart, ICollection<Float4> vertices, ICollection<Float2> texCoords, ICollection<Float3> vertexNormals)
    {
        List<VertexTableInfo> ret = [];

        var s = RemoveMultiSpacesAndTabs(str);
        var currCharIndex = charIndexToStart;

        while (currCharIndex < s.Length)
        {
            VertexTableInfo vInfo = new();
            vInfo.VertexIndex = ParseAndResolveIndex(s, ref currCharIndex, vertices.Count);

            // Example on "f 3/1/2 4//5" from offset 2: "3" gives 2 and the cursor moves to 4 past
            // "/"; uv becomes 0 and normal becomes 1; the space moves on to "4". There, the empty
            // uv field gives -1, normal "5" gives 4, and the cursor 0 ends the loop.
            if (currCharIndex <= 0)
            {
                ret.Add(vInfo);
                break;
            }
            if (!s.Substring(currCharIndex - 1, 1).Equals("/"))
            {
                ret.Add(vInfo);
                continue;
            }

            vInfo.UvIndex = ParseAndResolveIndex(s, ref currCharIndex, texCoords.Count);
            if (currCharIndex <= 0)
            {
                ret.Add(vInfo);
                break;
            }
            if (!s.Substring(currCharIndex - 1, 1).Equals("/"))
            {
                ret.Add(vInfo);
                continue;
            }

            vInfo.NormalIndex = ParseAndResolveIndex(s, ref currCharIndex, vertexNormals.Count);
            if (currCharIndex <= 0)
            {
                ret.Add(vInfo);
                break;
            }
            ret.Add(vInfo);
        }

        return ret;
    }

    /// <summary>
    /// Reduces every run of spaces and tabs to one space and trims the ends. Example: "f\t1  2"
    /// becomes "f 1 2", which the fixed start offset in the second pass depends on.
    /// </summary>
    private string RemoveMultiSpacesAndTabs(string s)
    {
        var splitted = s.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
        string ret = string.Empty;
        foreach (var sp in splitted)
        {
            ret += sp + " ";
        }
        return ret.Trim();
    }
    #endregion
}
