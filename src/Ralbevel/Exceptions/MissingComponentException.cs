#region using
using System;
#endregion
namespace Ralbevel.Exceptions
{
    /// <summary>
    /// Thrown when a file or folder the program needs is missing; the message names it.
    /// </summary>
    public class MissingComponentException : Exception
    {
        public ActionType Action { get; private set; }

        public MissingComponentException(string sComponent, ActionType action)
            : base(String.Format("Missing component: {0}", sComponent))
        {
            Action = action;
        }
    }
}
