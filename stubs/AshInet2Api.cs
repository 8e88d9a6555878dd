// STAND-IN for AshInet2Api, the vendor's internet and registration service (news menus,
// registration, buying), which cannot be had here. A plain stand-in: its menus are empty, billing
// answers that the program is not paid for, menu items do nothing, and the registration/trial
// check (StartAllChecks) always refuses, so Window1 ends the program right after its window loads.
using System;
using System.Reflection;
using System.Windows.Controls;

namespace Cygnicon.CyUtil.Win32
{
    public static class AshInet2Api
    {
        public enum AinetResult
        {
            NOTHING_DONE,
            NO_FULL_LICENSE_KEY,
            FULL_LICENSE_KEY
        }

        public enum AinetMenuType
        {
            MyAshampoo,
            Settings
        }

        // The language last handed over; nothing here reads it.
        private static string s_sLanguageName = null;

        public static bool Initialize(IntPtr hWnd, string languageName)
        {
            s_sLanguageName = languageName;
            return true;
        }

        /// <summary>
        /// The registration/trial check. No stand-in may pass it: it always fails.
        /// </summary>
        public static bool StartAllChecks()
        {
            return false;
        }

        public static void SetLanguage(string languageName)
        {
            s_sLanguageName = languageName;
        }

        /// <summary>
        /// An empty menu: the stand-in has no internet menu items.
        /// </summary>
        public static ContextMenu GetMenu(AinetMenuType type)
        {
            return new ContextMenu();
        }

        /// <summary>
        /// Adds no items: the menu comes back unchanged.
        /// </summary>
        public static ContextMenu AddMenu2ContextMenu(ContextMenu menu, AinetMenuType type)
        {
            return menu;
        }

        /// <summary>
        /// Never a full licence.
        /// </summary>
        public static int ainet_RegistrationManagerIsFullVersion()
        {
            return (int)AinetResult.NO_FULL_LICENSE_KEY;
        }

        /// <summary>
        /// Processes no menu item (registering, buying): nothing is done.
        /// </summary>
        public static int ainet_ProcessMenuItem(IntPtr hWnd, int item)
        {
            return (int)AinetResult.NOTHING_DONE;
        }

        /// <summary>
        /// The program's version.
        /// </summary>
        public static string GetProductDisplayVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        public static void ainet_Shutdown(IntPtr hWnd)
        {
        }
    }
}
