using System.Windows;

namespace Boost.NordaTor.UI
{
    /// <summary>
    /// The render history window. Only one is open at a time: GetInstance hands back the open one,
    /// or a new one once it has been closed.
    /// </summary>
    public partial class BoostHistoryMenu : Window
    {
        private static BoostHistoryMenu _instance;

        private BoostHistoryMenu(IHubManager hubManager)
        {
            InitializeComponent();
            DataContext = hubManager;
            Closed += (sender, e) => _instance = null;
        }

        public static BoostHistoryMenu GetInstance(IHubManager hubManager)
        {
            return _instance ?? (_instance = new BoostHistoryMenu(hubManager));
        }

        public void ShowOrActivateWindow()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Show();
            Activate();
        }
    }
}
