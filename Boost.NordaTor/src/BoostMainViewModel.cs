namespace Boost.NordaTor
{
    /// <summary>
    /// The main window's data: the hub manager's node, client and status values and the settings.
    /// </summary>
    public class BoostMainViewModel
    {
        public BoostMainViewModel(IHubManager hubManager, IBoostSettings boostSettings)
        {
            HubManager = hubManager;
            BoostSettings = boostSettings;
        }

        public IHubManager HubManager { get; }

        public IBoostSettings BoostSettings { get; }
    }
}
