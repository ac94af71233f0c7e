namespace Daldarix.UI.Configuration {

    /// <summary>
    /// The commands of the first-run window; the first-run controller binds them on the window.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true)]
    public static class FirstRunCommands {
        public static readonly System.Windows.Input.RoutedCommand Browse = new System.Windows.Input.RoutedUICommand("Browse", "Browse", typeof(FirstRunCommands));
        public static readonly System.Windows.Input.RoutedCommand Continue = new System.Windows.Input.RoutedUICommand("Continue", "Continue", typeof(FirstRunCommands));
    }
}
