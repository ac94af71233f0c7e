/*
 * Splash screen that offers only Show and Close.
 */
namespace Daldarix.Common.Interfaces
{
    public interface ISplashScreen
    {
        void Show();
        void Close();
    }
}
