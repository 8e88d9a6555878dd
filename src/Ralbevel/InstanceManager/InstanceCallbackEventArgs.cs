#region using
using System;
#endregion
namespace Ralbevel.InstanceManager
{
    /// <summary>
    /// The command line a later start of the program handed to the first instance.
    /// </summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
        public string[] CommandLineArgs { get; private set; }

        public InstanceCallbackEventArgs(string[] aCommandLineArgs)
        {
            CommandLineArgs = aCommandLineArgs;
        }
    }
}
