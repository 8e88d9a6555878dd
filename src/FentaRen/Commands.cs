/*
 * Defines three application-wide routed UI commands, About, Help and Settings, each created once
 * in the static constructor with F12, F1 and F4 as its key gesture.
 */
using System.Windows.Input;

namespace FentaRen
{
    public class Commands
    {
        /// <summary>
        /// The static constructor runs before any of the properties is first read, so a binding
        /// never sees a null command.
        /// </summary>
        static Commands()
        {
            About = new RoutedUICommand("_About", "About", typeof(Commands),
                                         new InputGestureCollection{
                                             new KeyGesture(Key.F12, ModifierKeys.None, "F12")});
            Help = new RoutedUICommand("_Help", "Help", typeof(Commands), 
                                        new InputGestureCollection {
                                            new KeyGesture(Key.F1, ModifierKeys.None, "F1") });
            Settings = new RoutedUICommand("_Settings", "Settings", typeof(Commands),
                                        new InputGestureCollection {
                                            new KeyGesture(Key.F4, ModifierKeys.None, "F4") });

        }

        static RoutedUICommand about;
        public static RoutedUICommand About
        {
            get { return about; }
            // Private setters mean only this class can replace a command.
            private set { about = value; }
        }
        static RoutedUICommand help;
        public static RoutedUICommand Help
        {
            get { return help; }
            private set { help = value; }
        }


        static RoutedUICommand settings;
        public static RoutedUICommand Settings
        {
            get { return settings; }
            private set { settings = value; }
        }
    }
}
