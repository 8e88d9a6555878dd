#region using
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Controls;

using Ralbevel.Exceptions;
using Ralbevel.InstanceManager;
using Ralbevel.Localization;
#endregion
namespace FentaRen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // most Essential 
        [STAThread]
        public static void Main(string[] args)
        {
            // The handler is registered before the App exists, so exceptions on any thread,
            // including during startup, reach the reporter.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // main entry point
            try
            {
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception ex)
            {
                // Only exceptions escaping Run on this thread land here. Main then returns and the
                // process ends.
                new EMExceptionReporter(ex);
            }
        }

        // Global Exception Handler 
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so the reporter may receive null.
            new EMExceptionReporter(e.ExceptionObject as Exception);
        }


        // When the Application start-up event fires the main window instance will start up
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Create the startup window
            Window mainWindow = new Window1();
            // Window1 is created and set as MainWindow before the splash. The splash therefore
            // never becomes MainWindow, and OnActivated and the callback find Window1.
            Current.MainWindow = mainWindow;


            // Create the splashscreen
            try
            {
                Window splash = new SuperEasySplash.splashScreen();
                splash.Show();
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Startup override to attach to the existing instance if the app is already started
        /// </summary>
        /// <param name="e">Startup event args</param>
        // Create Instance
        protected override void OnStartup(StartupEventArgs e)
        {
            // Should only have one running process of this app.
            // first check for single instance
            bool isFirstInstance =
              ApplicationInstanceManager.CreateSingleInstance(
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Name,
                SingleInstanceCallback);

            // if not the firstInstance then exit
            if (!isFirstInstance)
            {
                // A second instance exits here, after its arguments were passed to the first
                // instance. Returning before base.OnStartup means the Startup event is not raised
                // for it.
                Shutdown();
                return;
            }
            
            // The provider is set before base.OnStartup raises Startup, so windows created there
            // can already translate.
            TranslationManager.Instance.TranslationProvider = new XMLTranslationProvider("Resources", System.Reflection.Assembly.GetExecutingAssembly());
            base.OnStartup(e);
        }

        /// <summary>
        /// When started expl as default command to open media we need to append arguments 
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // get current MainWindow
            Window1 mw = this.MainWindow as Window1;
            if (mw == null) return;
            // Activated is raised every time the application gains focus, so this hands over the
            // same process arguments on each activation.
            mw.ApendArgs(Environment.GetCommandLineArgs());
        }
        // Interaction
        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            // Invoke runs the lambda on the UI thread and blocks the caller until it has finished.
            if (args == null || Dispatcher == null) return;

            // run on WPF thread...
            Action<Boolean> a = (x) =>
            {
                // get current MainWindow
                Window1 mw = this.MainWindow as Window1;
                if (mw == null) return;
                // add new args
                mw.ApendArgs(args.CommandLineArgs);
                mw.Activate(x);
            };
            this.Dispatcher.Invoke(a, true);
        }
    }
}
