// Stand-ins for the desktop client's helper libraries: its install probe (CWAHelper), its window
// helper (ProcessHelper) and its event bus (EventManager), on which its token service raises
// "PrimaryTokenUpdated" and "OIDCTokenUpdated".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dazzle.Logger;
using Microsoft.Win32;

namespace UtilityDotNet
{
    public enum InstalledPackages
    {
        NONE,
        INDEPENDENT
    }

    public class CWAHelper
    {
        // The browser counts as installed on its own when its installer registered the V2 key.
        public InstalledPackages GetInstalledPackages()
        {
            const string independentBrowserKey = @"SOFTWARE\Obrotro\ObrotroEnterpriseBrowserV2";
            using (RegistryKey machine = Registry.LocalMachine.OpenSubKey(independentBrowserKey))
            using (RegistryKey user = Registry.CurrentUser.OpenSubKey(independentBrowserKey))
            {
                return machine != null || user != null ? InstalledPackages.INDEPENDENT : InstalledPackages.NONE;
            }
        }
    }
}

namespace Dazzle.BaseClassLibrary.Utility
{
    public class ProcessHelper
    {
        public Process GetMainWindowProcess(string processName)
        {
            return Process.GetProcessesByName(processName).FirstOrDefault();
        }

        // There is no window manager here: it only traces the process whose window it would raise.
        public void BringWindowToForeground(string processName)
        {
            Tracer.CEB.Trace("BringWindowToForeground: {0}, process {1}", processName, GetMainWindowProcess(processName)?.Id);
        }
    }
}

namespace Shared
{
    public static class EventManager
    {
        private static readonly Dictionary<string, Action<object>> Handlers = new Dictionary<string, Action<object>>();

        public static void Register(List<string> eventNames, Action<object> handler)
        {
            lock (Handlers)
            {
                foreach (string eventName in eventNames)
                {
                    Handlers.TryGetValue(eventName, out Action<object> registered);
                    Handlers[eventName] = registered + handler;
                }
            }
        }

        public static void Unregister(List<string> eventNames, Action<object> handler)
        {
            lock (Handlers)
            {
                foreach (string eventName in eventNames)
                {
                    Handlers.TryGetValue(eventName, out Action<object> registered);
                    Handlers[eventName] = registered - handler;
                }
            }
        }

        // The host's token service calls this when a token changes; the data goes to each
        // handler registered for that event name.
        public static void Raise(string eventName, object data)
        {
            Action<object> handlers;
            lock (Handlers)
            {
                Handlers.TryGetValue(eventName, out handlers);
            }

            handlers?.Invoke(data);
        }
    }
}
