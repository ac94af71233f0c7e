/*
 * Converts one old render definition from a project file into a new RenderOutputSettings element
 * during a version upgrade. The single public method loads the whole project into one document and
 * the render definition alone into a second, then builds a full tree of default settings in a
 * third. It reads the definition's Command element to choose the capture mode and, depending on
 * the command type, copies frame, orbit, camera or configuration data. Each remaining setting is
 * then overwritten only when an element with a matching name exists. The frame range becomes start
 * and end times through the frame rate, and the finished element is returned as a new navigator.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

using Daldarix.Common.Base;
using Daldarix.Common.Asset.Versioning;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Common.Project.Versioning
{
    /// <summary>
    /// Upgrade helper for version 31_11: builds a RenderOutputSettings element from an old render
    /// definition. It starts from defaults and overwrites each one a matching element is found for.
    /// </summary>
    public class XsltExtension_31_11 : IVersionConverterXslExtension
    {
        /// <summary>
        /// The Uri is created once, when the object is built, so every read returns the same
        /// instance. The stylesheet binds its calls to this class through this value.
        /// </summary>
        public Uri XmlNamespace { get; } = new Uri("bsxsl:Extension_31_11");

        /// <summary>
        /// renderDef is expected to be the render definition element inside a loaded project. It is
        /// never moved, because only a clone goes to the root, so renderDef.OuterXml later still
        /// gives just the definition. The method throws when the command lacks an xsi:type
        /// attribute, when an all-cameras or all-configurations command meets a BaseNode without
        /// xsi:type, or when the frame numbers or frame rate are not numeric.
        /// </summary>
        public XPathNavigator TransformRenderDefinitionToRenderOutputSettings(XPathNavigator renderDef)
        {
            //Fix root navigator reference
            XPathNavigator renderDefNav = renderDef.Clone();
            // The navigator is moved to the root, so projectDoc holds the whole project. That is
            // needed to list every camera and configuration node.
            renderDefNav.MoveToRoot();

            // projectDoc is loaded on every call, but only the all-cameras and all-configurations
            // branches read it.
            XmlDocument projectDoc = new XmlDocument();
            projectDoc.LoadXml(renderDefNav.OuterXml);

            // roDoc only creates nodes, so every element of the result belongs to this document.
            XmlDocument roDoc = new XmlDocument();
            // roRoot is never appended to roDoc. It is only serialized through its OuterXml.
            XmlElement roRoot = roDoc.CreateElement("RenderOutputSettings");
            //==============================
            XmlElement captureMode = roDoc.CreateElement("CaptureMode");
            // Image is the fallback capture mode when there is no Command element or its type
            // matches none of the branches below.
            captureMode.InnerText = "Image";
            roRoot.AppendChild(captureMode);
            //==============================
            XmlElement animationSettings = roDoc.CreateElement("AnimationSettings");
            // The animation group always starts as a video over a time range. Only DoMovieEncoding
            // set to false changes the type.
            roRoot.AppendChild(animationSettings);
            XmlElement animationType = roDoc.CreateElement("AnimationType");
            animationType.InnerText = "Video";
            animationSettings.AppendChild(animationType);
            XmlElement animationRange = roDoc.CreateElement("AnimationRange");
            animationRange.InnerText = "TimeRange";
            animationSettings.AppendChild(animationRange);
            XmlElement animationStartTime = roDoc.CreateElement("AnimationStartTime");
            // Both times are left empty here and are always filled after the command is read, so
            // the result has them even for single-frame commands.
            animationSettings.AppendChild(animationStartTime);
            XmlElement animationEndTime = roDoc.CreateElement("AnimationEndTime");
            animationSettings.AppendChild(animationEndTime);
            //==============================
            XmlElement mediaSettings = roDoc.CreateElement("MediaSettings");
            roRoot.AppendChild(mediaSettings);
            // PNG is replaced only when the definition has an OutputExtension element.
            XmlElement imageFormat = roDoc.CreateElement("ImageFormat");
            imageFormat.InnerText = "PNG";
            mediaSettings.AppendChild(imageFormat);
            // MP4 is replaced only by an AnimationExtension child, which is read only for
            // animation, turntable and sky study commands.
            XmlElement videoFormat = roDoc.CreateElement("VideoFormat");
            videoFormat.InnerText = "MP4";
            mediaSettings.AppendChild(videoFormat);
            XmlElement includeAlpha = roDoc.CreateElement("IncludeAlpha");
            includeAlpha.InnerText = "false";
            mediaSettings.AppendChild(includeAlpha);
            XmlElement keepSource = roDoc.CreateElement("KeepSource");
            keepSource.InnerText = "true";
            mediaSettings.AppendChild(keepSource);
            //==============================
            XmlElement outputSettings = roDoc.CreateElement("OutputSettings");
            roRoot.AppendChild(outputSettings);
            XmlElement jobName = roDoc.CreateElement("JobName");
            // JobName and OutputFolder start as empty text, not xsi:nil, so a definition without
            // OutputPrefix or OutputPath gives empty elements.
            jobName.InnerText = "";
            outputSettings.AppendChild(jobName);
            XmlElement outputFolder = roDoc.CreateElement("OutputFolder");
            outputFolder.InnerText = "";
            outputSettings.AppendChild(outputFolder);
            // Cameras and Configurations get guid children only from the matching all-cameras or
            // all-configurations command. ModelSets and AnimationSets are never filled here and
            // always stay empty.
            XmlElement cameras = roDoc.CreateElement("Cameras");
            outputSettings.AppendChild(cameras);
            XmlElement configurations = roDoc.CreateElement("Configurations");
            outputSettings.AppendChild(configurations);
            XmlElement modelSets = roDoc.CreateElement("ModelSets");
            outputSettings.AppendChild(modelSets);
            XmlElement animationSets = roDoc.CreateElement("AnimationSets");
            outputSettings.AppendChild(animationSets);
            //==============================
            XmlElement qualitySettings = roDoc.CreateElement("QualitySettings");
            roRoot.AppendChild(qualitySettings);
            XmlElement renderingMethod = roDoc.CreateElement("RenderingMethod");
            // These quality defaults are overwritten by RendererSelection, RefineUntil, FrameCount
            // and RenderTimeInMilli when present.
            renderingMethod.InnerText = "Accurate";
            qualitySettings.AppendChild(renderingMethod);
            XmlElement terminationCriterion = roDoc.CreateElement("TerminationCriterion");
            terminationCriterion.InnerText = "FrameCount";
            qualitySettings.AppendChild(terminationCriterion);
            XmlElement frameCount = roDoc.CreateElement("FrameCount");
            frameCount.InnerText = "100";
            qualitySettings.AppendChild(frameCount);
            XmlElement renderMilliseconds = roDoc.CreateElement("RenderMilliseconds");
            renderMilliseconds.InnerText = "60000";
            qualitySettings.AppendChild(renderMilliseconds);
            //This shouldn't be set to default false, but can't appy to old animation jobs as it would exceed limits
            XmlElement denoiserEnabled = roDoc.CreateElement("DenoiserEnabled");
            denoiserEnabled.InnerText = "false";
            qualitySettings.AppendChild(denoiserEnabled);
            XmlElement renderPassesOptions = roDoc.CreateElement("RenderPassesOptions");
            renderPassesOptions.InnerText = "None";
            qualitySettings.AppendChild(renderPassesOptions);
            //===============================
            XmlElement sizeSettings = roDoc.CreateElement("SizeSettings");
            roRoot.AppendChild(sizeSettings);
            XmlElement printResolutionDpi = roDoc.CreateElement("PrintResolutionDpi");
            // Default size of 1920 by 1080 at 96 dpi, replaced by the Resolution and PrintDPI
            // elements.
            printResolutionDpi.InnerText = "96";
            sizeSettings.AppendChild(printResolutionDpi);
            XmlElement refWidth = roDoc.CreateElement("ReferenceWidthPixels");
            refWidth.InnerText = "1920";
            sizeSettings.AppendChild(refWidth);
            XmlElement refHeight = roDoc.CreateElement("ReferenceHeightPixels");
            refHeight.InnerText = "1080";
            sizeSettings.AppendChild(refHeight);
            //==============================
            XmlElement interactiveSettings = roDoc.CreateElement("InteractiveSettings");
            roRoot.AppendChild(interactiveSettings);
            XmlElement interactiveType = roDoc.CreateElement("InteractiveType");
            // These orbit defaults stay unless a panoramic turntable command supplies its own
            // values. With the defaults, one orbit from 0 to 360 degrees is taken in 30 images.
            interactiveType.InnerText = "Orbits";
            interactiveSettings.AppendChild(interactiveType);
            XmlElement numOrbits = roDoc.CreateElement("NumOrbits");
            numOrbits.InnerText = "1";
            interactiveSettings.AppendChild(numOrbits);
            XmlElement numImagesPerOrbit = roDoc.CreateElement("NumImagesPerOrbit");
            numImagesPerOrbit.InnerText = "30";
            interactiveSettings.AppendChild(numImagesPerOrbit);
            XmlElement startAngle = roDoc.CreateElement("StartAngle");
            startAngle.InnerText = "0";
            interactiveSettings.AppendChild(startAngle);
            XmlElement endAngle = roDoc.CreateElement("EndAngle");
            endAngle.InnerText = "360";
            interactiveSettings.AppendChild(endAngle);
            //==============================
            XmlElement frameComp = roDoc.CreateElement("FrameComplexityEstimate");
            // FrameComplexityEstimate and AnimationTime are overwritten by same-named elements
            // from the definition.
            frameComp.InnerText = "0";
            roRoot.AppendChild(frameComp);
            XmlElement animationTime = roDoc.CreateElement("AnimationTime");
            animationTime.InnerText = "0";
            roRoot.AppendChild(animationTime);
            // Filename and ProjectName are left with no text when missing and, unlike
            // ClusterHeadNode and the Materials elements, never get xsi:nil.
            XmlElement filename = roDoc.CreateElement("Filename");
            roRoot.AppendChild(filename);
            XmlElement projName = roDoc.CreateElement("ProjectName");
            roRoot.AppendChild(projName);
            XmlElement deleteWhenDone = roDoc.CreateElement("DeleteFileWhenComplete");
            deleteWhenDone.InnerText = "false";
            roRoot.AppendChild(deleteWhenDone);
            XmlElement renderEng = roDoc.CreateElement("RenderEngine");
            renderEng.InnerText = "Stellar";
            roRoot.AppendChild(renderEng);
            XmlElement clusterHeadNode = roDoc.CreateElement("ClusterHeadNode");
            roRoot.AppendChild(clusterHeadNode);
            XmlElement materialsFile = roDoc.CreateElement("MaterialsFile");
            roRoot.AppendChild(materialsFile);
            XmlElement materialsLocation = roDoc.CreateElement("MaterialsLocation");
            roRoot.AppendChild(materialsLocation);
            XmlElement materialsTarget = roDoc.CreateElement("MaterialsTarget");
            roRoot.AppendChild(materialsTarget);
            XmlElement enableFinalThumb = roDoc.CreateElement("EnableFinalThumbnail");
            enableFinalThumb.InnerText = "false";
            roRoot.AppendChild(enableFinalThumb);
            XmlElement thumbnailResolution = roDoc.CreateElement("ThumbnailResolution");
            // The default thumbnail is 128 by 72, the same 16:9 ratio as the 1920 by 1080 default
            // size.
            thumbnailResolution.SetAttribute("X", "128");
            thumbnailResolution.SetAttribute("Y", "72");
            roRoot.AppendChild(thumbnailResolution);
            XmlElement renderLocation = roDoc.CreateElement("RenderLocation");
            renderLocation.InnerText = "Local";
            roRoot.AppendChild(renderLocation);
            XmlElement frameRateFps = roDoc.CreateElement("AnimationFramesPerSecond");
            // Left empty here, then always set to the final frame rate string after the command is
            // read.
            roRoot.AppendChild(frameRateFps);
            XmlElement updateInterval = roDoc.CreateElement("UpdateInterval");
            updateInterval.InnerText = "10";
            roRoot.AppendChild(updateInterval);
            XmlElement renderApp = roDoc.CreateElement("RenderApplication");
            renderApp.InnerText = "Visualize";
            roRoot.AppendChild(renderApp);

            XmlDocument renderDefDoc = new XmlDocument();
            // renderDefDoc holds only the render definition. Every lookup below takes the first
            // element with that name at any depth.
            renderDefDoc.LoadXml(renderDef.OuterXml);

            //convert render definition object info to render output
            string fps = "60";
            // Defaults kept as strings so command values can replace them before one parse. With
            // no animation command, the range is 1 to 300 at 60 fps, which gives a start of
            // (1-1)/60 = 0 s and an end of 300/60 = 5 s.
            string startFrame = "1";
            string endFrame = "300";
            XmlNodeList rdCommand = renderDefDoc.GetElementsByTagName("Command");
            XmlNode commandNode = null;
            if (rdCommand.Count > 0)
            {
                // Only the first Command element at any depth is used, and any others are ignored.
                commandNode = rdCommand[0];
            }

            XmlNodeList rdAnimationTime = renderDefDoc.GetElementsByTagName("AnimationTime");
            if (rdAnimationTime.Count > 0)
            {
                animationTime.InnerText = rdAnimationTime[0].InnerText;
            }

            // With no Command element, the capture mode stays Image and the default frame range is
            // still turned into times.
            if (commandNode != null)
            {
                // The command must carry an xsi:type attribute, or this line throws.
                if (commandNode.Attributes["xsi:type"].Value == "SingleFrameRenderDefinitionCommand")
                {
                    captureMode.InnerText = "Image"; // explicitly, even though already default
                }
                else if (commandNode.Attributes["xsi:type"].Value == "AnimationRenderDefinitionCommand" ||
                   commandNode.Attributes["xsi:type"].Value == "TurntableRenderDefinitionCommand" ||
                   commandNode.Attributes["xsi:type"].Value == "SkyStudyRenderDefinitionCommand")
                {
                    // Animation, turntable and sky study commands all become Animation. Their
                    // direct children may override the frame rate, frame range, encoding and video
                    // format.
                    captureMode.InnerText = "Animation";
                    foreach (XmlNode childNode in commandNode.ChildNodes)
                    {
                        if (childNode.Name == "OutputFPS")
                        {
                            fps = childNode.InnerText;
                        }
                        else if (childNode.Name == "StartFrame")
                        {
                            startFrame = childNode.InnerText;
                        }
                        else if (childNode.Name == "EndFrame")
                        {
                            endFrame = childNode.InnerText;
                        }
                        else if (childNode.Name == "DoMovieEncoding" && childNode.InnerText == "false")
                        {
                            // The text must be exactly false, because the comparison is
                            // case-sensitive. Any other value leaves the type as Video.
                            animationType.InnerText = "ImageSequence";
                        }
                        else if (childNode.Name == "AnimationExtension")
                        {
                            // The extension text is copied as it is, with no mapping to format
                            // names.
                            videoFormat.InnerText = childNode.InnerText;
                        }
                    }
                }
                else if (commandNode.Attributes["xsi:type"].Value == "PanoramicRenderDefinitionCommand")
                {
                    // No child values are read for plain panoramic commands.
                    captureMode.InnerText = "Panoramic";
                }
                else if (commandNode.Attributes["xsi:type"].Value == "PanoTurntableRenderDefinitionCommand")
                {
                    // Old panoramic turntables are mapped to the orbit interactive mode.
                    captureMode.InnerText = "Interactive"; // default is orbit, and there's no way to indicate previous pano/orbit distinction
                    foreach (XmlNode childNode in commandNode.ChildNodes)
                    {
                        if (childNode.Name == "EndAngle")
                        {
                            // The orbit values are copied as text without any check that they are
                            // numbers or in range.
                            endAngle.InnerText = childNode.InnerText;
                        }
                        else if (childNode.Name == "NumOrbitalImages")
                        {
                            numImagesPerOrbit.InnerText = childNode.InnerText;
                        }
                        else if (childNode.Name == "NumOrbits")
                        {
                            numOrbits.InnerText = childNode.InnerText;
                        }
                        else if (childNode.Name == "StartAngle")
                        {
                            startAngle.InnerText = childNode.InnerText;
                        }
                    }
                }
                else if (commandNode.Attributes["xsi:type"].Value == "AllCamerasRenderDefinitionCommand")
                {
                    // Every CameraNode in the whole project is listed as a camera to render.
                    XmlNodeList camBaseNodes = projectDoc.GetElementsByTagName("BaseNode");
                    // Every BaseNode in the project must have an xsi:type attribute, or this check
                    // throws. Guids are added in document order, and duplicates are kept.
                    foreach(XmlNode baseNode in camBaseNodes)
                    {
                        if (baseNode.Attributes["xsi:type"].Value == "CameraNode")
                        {
                            XmlElement camGuidElem = roDoc.CreateElement("guid");
                            cameras.AppendChild(camGuidElem);
                            // The element is appended before its text is set. Both steps act on
                            // the same element, so the result is the same.
                            camGuidElem.InnerText = baseNode.Attributes["Guid"].Value;
                        }
                    }
                }
                else if (commandNode.Attributes["xsi:type"].Value == "AllConfigurationsRenderDefinitionCommand")
                {
                    XmlNodeList configBaseNodes = projectDoc.GetElementsByTagName("BaseNode");
                    foreach (XmlNode baseNode in configBaseNodes)
                    {
                        // Configuration guids are gathered the same way as the camera guids above,
                        // from every ConfigurationNode in the whole project.
                        if (baseNode.Attributes["xsi:type"].Value == "ConfigurationNode")
                        {
                            XmlElement configGuidElem = roDoc.CreateElement("guid");
                            configurations.AppendChild(configGuidElem);
                            configGuidElem.InnerText = baseNode.Attributes["Guid"].Value;
                        }
                    }
                }
            }

            // The frame rate is written even for non-animation commands, which then give the
            // default 60.
            frameRateFps.InnerText = fps;
            // Frames are 1-based and the start time is the start of that frame. For example,
            // StartFrame 31 at 30 fps gives (31-1)/30 = 1 s, and EndFrame 300 gives 300/30 = 10 s.
            // Values below 1 are clamped to 1, and parsing uses the invariant culture.
            animationStartTime.InnerText = XmlConvert.ToString(TimeSpan.FromSeconds((Math.Max(1, int.Parse(startFrame, CultureInfo.InvariantCulture)) - 1) / float.Parse(fps, CultureInfo.InvariantCulture)));
            // XmlConvert writes the TimeSpan as an xs:duration, so 10 seconds becomes PT10S. Frame
            // numbers must parse as integers. A frame rate of 0 makes the division infinite or
            // NaN, which TimeSpan.FromSeconds rejects with an exception.
            animationEndTime.InnerText = XmlConvert.ToString(TimeSpan.FromSeconds((Math.Max(1, int.Parse(endFrame, CultureInfo.InvariantCulture))) / float.Parse(fps, CultureInfo.InvariantCulture)));

            XmlNodeList rdClusterHeadNode = renderDefDoc.GetElementsByTagName("ClusterHeadNode");
            if (rdClusterHeadNode.Count > 0)
            {
                clusterHeadNode.InnerText = rdClusterHeadNode[0].InnerText;
            }
            else
            {
                // A missing value is written as xsi:nil instead of an empty element, so it reads
                // back as null.
                XmlAttribute isNilAttribute = roDoc.CreateAttribute("xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                // The attribute is created with the XML Schema instance namespace, so the xsi
                // prefix resolves to that namespace when the element is written out.
                isNilAttribute.Value = "true";
                clusterHeadNode.Attributes.Append(isNilAttribute);
            }

            XmlNodeList rdDeleteAfterComplete = renderDefDoc.GetElementsByTagName("DeleteFileWhenComplete");
            if (rdDeleteAfterComplete.Count > 0)
            {
                // DeleteFileWhenComplete, EnableFinalThumbnail, Filename and
                // FrameComplexityEstimate are copied as plain text from the first matching
                // element.
                deleteWhenDone.InnerText = rdDeleteAfterComplete[0].InnerText;
            }

            XmlNodeList rdDoFinalThumbnail = renderDefDoc.GetElementsByTagName("EnableFinalThumbnail");
            if (rdDoFinalThumbnail.Count > 0)
            {
                enableFinalThumb.InnerText = rdDoFinalThumbnail[0].InnerText;
            }

            XmlNodeList rdFilename = renderDefDoc.GetElementsByTagName("Filename");
            if (rdFilename.Count > 0)
            {
                filename.InnerText = rdFilename[0].InnerText;
            }

            XmlNodeList rdFrameComp = renderDefDoc.GetElementsByTagName("FrameComplexityEstimate");
            if (rdFrameComp.Count > 0)
            {
                frameComp.InnerText = rdFrameComp[0].InnerText;
            }

            XmlNodeList rdMaterialsFile = renderDefDoc.GetElementsByTagName("MaterialsFile");
            if (rdMaterialsFile.Count > 0)
            {
                // MaterialsFile, MaterialsLocation and MaterialsTarget follow the same pattern:
                // copy the text when present, otherwise mark the element as nil.
                materialsFile.InnerText = rdMaterialsFile[0].InnerText;
            }
            else
            {
                XmlAttribute isNilAttribute = roDoc.CreateAttribute("xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                isNilAttribute.Value = "true";
                materialsFile.Attributes.Append(isNilAttribute);
            }

            XmlNodeList rdMaterialsLocation = renderDefDoc.GetElementsByTagName("MaterialsLocation");
            if (rdMaterialsLocation.Count > 0)
            {
                materialsLocation.InnerText = rdMaterialsLocation[0].InnerText;
            }
            else
            {
                XmlAttribute isNilAttribute = roDoc.CreateAttribute("xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                isNilAttribute.Value = "true";
                materialsLocation.Attributes.Append(isNilAttribute);
            }

            XmlNodeList rdMaterialsTarget = renderDefDoc.GetElementsByTagName("MaterialsTarget");
            if (rdMaterialsTarget.Count > 0)
            {
                materialsTarget.InnerText = rdMaterialsTarget[0].InnerText;
            }
            else
            {
                XmlAttribute isNilAttribute = roDoc.CreateAttribute("xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                isNilAttribute.Value = "true";
                materialsTarget.Attributes.Append(isNilAttribute);
            }

            XmlNodeList rdOutputExtension = renderDefDoc.GetElementsByTagName("OutputExtension");
            if (rdOutputExtension.Count > 0)
            {
                // The extension text is mapped to an image format enum and written as that enum's
                // name.
                ImageOutputFormats outputFormat = rdOutputExtension[0].InnerText.GetOutputFormat();
                // The written value is the enum member's name, not the original extension text.
                imageFormat.InnerText = outputFormat.ToString();
            }

            XmlNodeList rdShowAlpha = renderDefDoc.GetElementsByTagName("ShowAlpha");
            if (rdShowAlpha.Count > 0)
            {
                // The old ShowAlpha flag becomes IncludeAlpha, copied as text.
                includeAlpha.InnerText = rdShowAlpha[0].InnerText;
            }

            // The old OutputPrefix becomes the job name, and OutputPath becomes the output folder.
            XmlNodeList rdJobName = renderDefDoc.GetElementsByTagName("OutputPrefix");
            if (rdJobName.Count > 0)
            {
                jobName.InnerText = rdJobName[0].InnerText;
            }

            XmlNodeList rdOutputFolder = renderDefDoc.GetElementsByTagName("OutputPath");
            if (rdOutputFolder.Count > 0)
            {
                outputFolder.InnerText = rdOutputFolder[0].InnerText;
            }
            
            XmlNodeList rdProjName = renderDefDoc.GetElementsByTagName("ProjectName");
            if (rdProjName.Count > 0)
            {
                // ProjectName, DenoiserEnabled and FrameCount are copied as text from the first
                // element found, replacing the defaults set above.
                projName.InnerText = rdProjName[0].InnerText;
            }

            XmlNodeList rdUseDenoiser = renderDefDoc.GetElementsByTagName("DenoiserEnabled");
            if (rdUseDenoiser.Count > 0)
            {
                denoiserEnabled.InnerText = rdUseDenoiser[0].InnerText;
            }

            XmlNodeList rdFrameCount = renderDefDoc.GetElementsByTagName("FrameCount");
            if (rdFrameCount.Count > 0)
            {
                frameCount.InnerText = rdFrameCount[0].InnerText;
            }

            XmlNodeList rdRenderingMethod = renderDefDoc.GetElementsByTagName("RendererSelection");
            if (rdRenderingMethod.Count > 0)
            {
                // The old RendererSelection text is copied into RenderingMethod without mapping,
                // so it must already use the new value names.
                renderingMethod.InnerText = rdRenderingMethod[0].InnerText;
            }

            XmlNodeList rdRmilli = renderDefDoc.GetElementsByTagName("RenderTimeInMilli");
            if (rdRmilli.Count > 0)
            {
                // RenderTimeInMilli is the old name for the time budget in milliseconds, and
                // RefineUntil the old name for the termination criterion.
                renderMilliseconds.InnerText = rdRmilli[0].InnerText;
            }

            XmlNodeList rdRenderPassesOptions = renderDefDoc.GetElementsByTagName("RenderPassesOptions");
            if (rdRenderPassesOptions.Count > 0)
            {
                renderPassesOptions.InnerText = rdRenderPassesOptions[0].InnerText;
            }
            
            XmlNodeList rdRefineUntil = renderDefDoc.GetElementsByTagName("RefineUntil");
            if (rdRefineUntil.Count > 0)
            {
                terminationCriterion.InnerText = rdRefineUntil[0].InnerText;
            }

            XmlNodeList rdRenderApp = renderDefDoc.GetElementsByTagName("RenderApplication");
            if (rdRenderApp.Count > 0)
            {
                // RenderApplication, RenderEngine and RenderLocation keep their names and are
                // copied as text.
                renderApp.InnerText = rdRenderApp[0].InnerText;
            }

            XmlNodeList rdRenderEngine = renderDefDoc.GetElementsByTagName("RenderEngine");
            if (rdRenderEngine.Count > 0)
            {
                renderEng.InnerText = rdRenderEngine[0].InnerText;
            }

            XmlNodeList rdRenderLocation = renderDefDoc.GetElementsByTagName("RenderLocation");
            if (rdRenderLocation.Count > 0)
            {
                renderLocation.InnerText = rdRenderLocation[0].InnerText;
            }

            XmlNodeList rdPrintDpi = renderDefDoc.GetElementsByTagName("PrintDPI");
            if (rdPrintDpi.Count > 0)
            {
                // The old PrintDPI value becomes PrintResolutionDpi.
                printResolutionDpi.InnerText = rdPrintDpi[0].InnerText;
            }

            XmlNodeList rdResolution = renderDefDoc.GetElementsByTagName("Resolution");
            if (rdResolution.Count > 0)
            {
                // Resolution and ThumbnailResolution must have both X and Y attributes when
                // present.
                refWidth.InnerText = rdResolution[0].Attributes["X"].Value;
                refHeight.InnerText = rdResolution[0].Attributes["Y"].Value;
            }

            XmlNodeList rdThumbnailResolution = renderDefDoc.GetElementsByTagName("ThumbnailResolution");
            if (rdThumbnailResolution.Count > 0)
            {
                // SetAttribute replaces the default 128 and 72 with the old values. Both X and Y
                // must be present.
                thumbnailResolution.SetAttribute("X", rdThumbnailResolution[0].Attributes["X"].Value);
                thumbnailResolution.SetAttribute("Y", rdThumbnailResolution[0].Attributes["Y"].Value);
            }

            XmlNodeList rdUpdateInterval = renderDefDoc.GetElementsByTagName("UpdateInterval");
            if (rdUpdateInterval.Count > 0)
            {
                // UpdateInterval is copied as text, replacing the default of 10.
                updateInterval.InnerText = rdUpdateInterval[0].InnerText;
            }

            // Only the new settings element is returned. The render definition itself is not
            // included.
            return XPathHelpers.BuildNavigatorFromXmlString(roRoot.OuterXml);
        }
    }
}
