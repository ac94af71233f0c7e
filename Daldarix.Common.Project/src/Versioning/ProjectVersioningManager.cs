/*
 * Builds the upgrade path for project files. The constructor registers one XSLT converter per
 * version step, in ascending order from 0.0 to 34.0, and each converter reads its stylesheet from
 * a resource embedded in this assembly. Some steps also get an extension object whose methods the
 * stylesheet can call. XsltExtension_27_01, for example, rewrites a node's serialized XML with a
 * case-insensitive regex and builds a new navigator from the result. The manager keeps no state of
 * its own beyond the converters it hands to the inherited AddVersionConverter, so how a file walks
 * the chain is left to VersioningManager.
 */
using System.Reflection;
using Daldarix.Common.Asset.Streams;
using Daldarix.Common.Asset.Versioning;
using Daldarix.Common.Project.Project;

namespace Daldarix.Common.Project.Versioning {
    #region public class ProjectVersioningManager
    /// <summary>
    /// Has no fields and no overrides. Each new instance rebuilds every converter, resource
    /// provider and extension object, so no two managers share an extension instance.
    /// </summary>
    public class ProjectVersioningManager : VersioningManager, IProjectVersioningManager {
        #region public static float CurrentVersion { get; }

        /// <summary>
        /// Must equal the target version of the last converter registered in the constructor, here
        /// 34.
        /// </summary>
        public static float CurrentVersion {
            get {
                // The value is written as 34f to match the 34.0f target literal of the last
                // registration. Both literals denote the same float value.
                return 34f;
            }
        }
        #endregion

        /// <summary>
        /// Registers one converter per version step; each step's target must be the next step's
        /// source, or files older than the gap cannot reach CurrentVersion.
        /// </summary>
        public ProjectVersioningManager() {
            // The stylesheets are embedded resources of this assembly, so resource names must
            // match the Daldarix.Common.Project.Versioning namespace plus the file name.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Resource file names use underscores for the dot, so 0_1 means 0.1 and 0_11 means
            // 0.11.
            AddVersionConverter(new VersionConverterXsl(0.0f, 0.1f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_0-0_1.xslt")));
            // Chain links hold because each source literal is spelled exactly like the previous
            // target, here 0.1f. 0.1f is not exact in binary, but the same literal always yields
            // the same float, so the two compare equal.
            AddVersionConverter(new VersionConverterXsl(0.1f, 0.11f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_1-0_11.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.11f, 0.12f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_11-0_12.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.12f, 0.13f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_12-0_13.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.13f, 0.14f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_13-0_14.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.14f, 0.15f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_14-0_15.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.15f, 0.16f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_15-0_16.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.16f, 0.17f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_16-0_17.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.17f, 0.18f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_17-0_18.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.18f, 0.19f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_18-0_19.xslt")));
            // Version 0.2 is the step after 0.19, as 0_19-0_20 shows; the float 0.2f and 0.20 are
            // the same value.
            AddVersionConverter(new VersionConverterXsl(0.19f, 0.2f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_19-0_20.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.2f, 0.21f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_20-0_21.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.21f, 0.22f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_21-0_22.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.22f, 0.23f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_22-0_23.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.23f, 0.24f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_23-0_24.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.24f, 0.25f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_24-0_25.xslt")));
            AddVersionConverter(new VersionConverterXsl(0.25f, 0.26f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_25-0_26.xslt")));

            {
                // Steps whose stylesheets call custom functions get an extension object added
                // before registration.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(0.26f, 0.27f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_26-0_27.xslt"));
                // The extension object is attached to this converter before it is handed over, so
                // only the 0.26 to 0.27 stylesheet gets this XsltExtension_0_27 instance. Plain
                // steps are built without one.
                versionConverterXsl.AddExtensionObject(new XsltExtension_0_27());
                AddVersionConverter(versionConverterXsl);
            }

            {
                // Each block scopes its own versionConverterXsl variable, which is why the same
                // name can be declared again here for the 0.27 to 0.28 step.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(0.27f, 0.28f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_27-0_28.xslt"));
                // A new XsltExtension_0_28 here carries the joint type dictionary used only by
                // this step's stylesheet.
                versionConverterXsl.AddExtensionObject(new XsltExtension_0_28());
                AddVersionConverter(versionConverterXsl);
            }

            // Registered inline because this step has no extension object attached.
            AddVersionConverter(new VersionConverterXsl(0.28f, 0.29f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_28-0_29.xslt")));

            {
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(0.29f, 0.3f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_29-0_30.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_0_30());
                AddVersionConverter(versionConverterXsl);
            }

            AddVersionConverter(new VersionConverterXsl(0.3f, 0.31f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_30-0_31.xslt")));

            // 0.31 to 0.32 is the last step in the 0.x range before the jump to 11.0.
            AddVersionConverter(new VersionConverterXsl(0.31f, 0.32f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_31-0_32.xslt")));

            // The version numbering jumps from 0.32 to 11.0 in one step; no intermediate versions
            // exist between them.
            AddVersionConverter(new VersionConverterXsl(0.32f, 11.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.0_32-11_0.xslt")));

            // The source 11.0f matches the 11.0f target of the jump from 0.32. A file at 0.32
            // therefore moves to 11.0 and then to 11.01.
            AddVersionConverter(new VersionConverterXsl(11.0f, 11.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_0-11_01.xslt")));

            AddVersionConverter(new VersionConverterXsl(11.01f, 11.02f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_01-11_02.xslt")));
            AddVersionConverter(new VersionConverterXsl(11.02f, 11.03f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_02-11_03.xslt")));
            AddVersionConverter(new VersionConverterXsl(11.03f, 11.04f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_03-11_04.xslt")));

            {
                // 11.04 to 11.05 and 11.05 to 11.06 each receive their own extension type. Neither
                // step shares an object with the other.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(11.04f, 11.05f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_04-11_05.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_11_05());
                AddVersionConverter(versionConverterXsl);
            }
            {
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(11.05f, 11.06f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_05-11_06.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_11_06());
                AddVersionConverter(versionConverterXsl);
            }

            // Versions jump from 11.06 directly to 12.0.
            AddVersionConverter(new VersionConverterXsl(11.06f, 12.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.11_06-12_00.xslt")));

            {
                // 12.0f is the target of the jump from 11.06. This step gets XsltExtension_12_01
                // before the next jump, which goes to 26.0.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(12.0f, 12.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.12_00-12_01.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_12_01());
                AddVersionConverter(versionConverterXsl);
            }

            // Versions jump from 12.01 to 26.0 in one stylesheet.
            AddVersionConverter(new VersionConverterXsl(12.01f, 26.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.12_01-26_00.xslt")));

            {
                // The source 26.0f matches the target of the 12.01 to 26.0 step. Traced from
                // 12.01, the chain holds two registered steps to reach 26.01.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(26.0f, 26.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.26_00-26_01.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_26_01());
                AddVersionConverter(versionConverterXsl);
            }

            AddVersionConverter(new VersionConverterXsl(26.01f, 26.02f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.26_01-26_02.xslt")));
            // 26.02 steps up to the whole version 27.0 rather than 26.03. The same pattern recurs
            // at 27.01, 28.02, 30.01 and 31.11.
            AddVersionConverter(new VersionConverterXsl(26.02f, 27.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.26_02-27_00.xslt")));

            {
                // The extension below reports the namespace URI bsxsl:Extension_27_01 and rewrites
                // with a regex over the node's OuterXml. A name such as MyStaticBodyPhysicsHelper
                // would also become MyNullUserPhysicsHelper. The result is a new navigator, not
                // the original node.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(27.0f, 27.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.27_00-27_01.xslt"));
                // Supplies SetStaticUserPhysicsToNull to the 27.0 to 27.01 stylesheet.
                versionConverterXsl.AddExtensionObject(new XsltExtension_27_01());
                AddVersionConverter(versionConverterXsl);
            }

            AddVersionConverter(new VersionConverterXsl(27.01f, 28.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.27_01-28_00.xslt")));

            AddVersionConverter(new VersionConverterXsl(28.0f, 28.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.28_00-28_01.xslt")));
            AddVersionConverter(new VersionConverterXsl(28.01f, 28.02f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.28_01-28_02.xslt")));
            AddVersionConverter(new VersionConverterXsl(28.02f, 29.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.28_02-29_00.xslt")));

            // 29.0 to 30.0 is a single whole-version step with no fractional versions in between.
            AddVersionConverter(new VersionConverterXsl(29.0f, 30.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.29_00-30_00.xslt")));

            {
                // 30.0 to 30.01 gets a fresh XsltExtension_30_01, created anew each time the
                // constructor runs.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(30.0f, 30.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.30_00-30_01.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_30_01());
                AddVersionConverter(versionConverterXsl);
            }

            AddVersionConverter(new VersionConverterXsl(30.01f, 31.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.30_01-31_00.xslt")));

            {
                // This is the first of three extension-backed steps in a row, running 31.0, 31.01,
                // 31.1 and 31.11.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(31.0f, 31.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.31_00-31_01.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_31_01());
                AddVersionConverter(versionConverterXsl);
            }

            {
                // 31.1 is written 31_10 in resource names and follows 31.01, so it lies between
                // 31.01 and 31.11.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(31.01f, 31.1f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.31_01-31_10.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_31_10());
                AddVersionConverter(versionConverterXsl);
            }

            {
                // 31.1f and 31.11f are different floats, and 31.1 is below 31.11. This step's
                // source equals the previous target and its target stays above it, which keeps the
                // chain ascending.
                VersionConverterXsl versionConverterXsl = new VersionConverterXsl(31.1f, 31.11f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.31_10-31_11.xslt"));
                versionConverterXsl.AddExtensionObject(new XsltExtension_31_11());
                AddVersionConverter(versionConverterXsl);
            }

            // A plain step that closes the 31.x series by stepping up to the whole version 32.0.
            AddVersionConverter(new VersionConverterXsl(31.11f, 32.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.31_11-32_00.xslt")));

            // Traced from 32.0, the chain holds two registered steps: this one to 33.0 and the
            // next to 34.0, which equals CurrentVersion.
            AddVersionConverter(new VersionConverterXsl(32.0f, 33.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.32_00-33_00.xslt")));

            // Adding a version means appending a step from 34 here and raising CurrentVersion to
            // its target.
            AddVersionConverter(new VersionConverterXsl(33.0f, 34.0f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.33_00-34_00.xslt")));
        }
    }
    #endregion
}
