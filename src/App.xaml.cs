using System.Globalization;
using System.Threading;
using System.Windows;

namespace PritaLia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The configured language is applied to the UI thread before MainWindow loads its texts.
            if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
            }
            base.OnStartup(e);
        }
    }
}
