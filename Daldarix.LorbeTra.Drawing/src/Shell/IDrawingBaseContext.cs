namespace Daldarix.LorbeTra.Drawing.Shell {
    using Daldarix.Common.Graphics.Framework;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Exchange.Imaging.Types;
    using Daldarix.ObjectPanarchy.Panarchy.Attributes;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Low;
    using Daldarix.LorbeTra.Drawing.Manage;
    using System.Reflection;

    /// <summary>
    /// The Independent Drawing Context - This context uses and is responsible for nothing but manipulating
    /// the <c>DeviceContext</c> associated with the drawing it does.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDrawingBaseContext {
        /// <summary>
        /// Container for accessing all state in this framework
        /// relating to creating the device and the surfaces from
        /// <c>DXGI</c>.
        /// </summary>
        [Build(CreationRules.OnlyAccessedWithImmediateExecution)]
        [Implementation(typeof(DrawingManager))]
        IDrawingManager DrawingManager { get; }

        /// <summary>
        /// The Implementation attributes name the concrete type the object builder makes for each
        /// property.
        /// </summary>
        [Implementation(typeof(GlobalDrawingSettings))]
        IGlobalDrawingSettings GlobalDrawingSettings { get; }

        /// <summary>
        /// The device manager and drawing manager are built only when first used, and then at once,
        /// as their Build rule says.
        /// </summary>
        [Build(CreationRules.OnlyAccessedWithImmediateExecution)]
        [Implementation(typeof(DeviceManager))]
        IDeviceManager DeviceManager { get; }

        [Implementation(typeof(DrawProfiling))]
        IDrawProfiling DrawProfiling { get; }

        [Implementation(typeof(AdapterMonitorEnumerator))]
        IAdapterMonitorEnumerator AdapterMonitorEnumerator { get; }

        /// <summary>
        /// Registers this translator as the provider of Image to BaseTexture conversion for the
        /// rest of the context.
        /// </summary>
        [Provides(typeof(ITranslator<Image, BaseTexture>))]
        ImageTranslatorTexture ImageTranslatorTexture { get; }

        [Implementation(typeof(WPFInteropImageManager))]
        IWPFInteropImageManager WpfInteropImageManager { get; }
    }
}
