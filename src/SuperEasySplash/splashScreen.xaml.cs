using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace SuperEasySplash
{
    /// <summary>
    /// Shows the product caption and name for a moment, then shows the application's main window
    /// and closes itself.
    /// </summary>
    public partial class splashScreen : Window
    {
        private const double c_dSplashSeconds = 2d;

        private DispatcherTimer m_timerSplash = new DispatcherTimer();

        public splashScreen()
        {
            InitializeComponent();

            AssemblyProductAttribute productAttr = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            txt_ProductName.Text = productAttr.Product;

            m_timerSplash.Interval = TimeSpan.FromSeconds(c_dSplashSeconds);
            m_timerSplash.Tick += new EventHandler(m_timerSplash_Tick);
            m_timerSplash.Start();
        }

        private void m_timerSplash_Tick(object sender, EventArgs e)
        {
            m_timerSplash.Stop();
            // The main window is shown before the splash closes, so the application never runs
            // out of windows in between.
            Application.Current.MainWindow.Show();
            Close();
        }
    }
}
