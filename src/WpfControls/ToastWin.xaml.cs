using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PritaLia.WpfControls
{
    /// <summary>
    /// ToastWin.xaml 的交互逻辑
    /// </summary>
    public partial class ToastWin : Window
    {
        public ToastWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the message in its own window and closes it about three seconds later. Any failure
        /// is swallowed, so a notice can silently fail to appear.
        /// </summary>
        public static void Show(string messgae)
        {
            try
            {
                var toast = new ToastWin();
                toast.labMsg.Text = messgae;

                // Elapsed runs on a thread-pool thread, not the UI thread, so the close has to be
                // sent through the window's Dispatcher.
                // It fires once and is released with the close.
                var timer = new System.Timers.Timer(3000) { AutoReset = false, Enabled = true };
                timer.Elapsed += new System.Timers.ElapsedEventHandler(
                    (sender, e) =>
                    {
                        timer.Dispose();
                        if (toast == null)
                        {
                            return;
                        }
                        toast.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                toast.Close();
                            }
                            catch (Exception)
                            {
                            }
                        }));
                    });
                timer.Start();
                toast.Show();
            }
            catch (Exception)
            {
            }
        }
    }
}
