/*
 * Test harness for both sides of the browser. FakeBrowser registers a shell script in HKCU as the
 * browser executable, then reads back the pids and bracketed arguments that each launch leaves
 * beside it. BrowserSide serves the native messaging pipe under the name the manager connects to,
 * and exchanges length-prefixed UTF-8 frames with it. RecordingHandler queues each message the
 * manager hands over, or throws a chosen exception instead. Wait.Until polls for up to 10 s; both
 * disposers use it so that processes are gone, and the manager has seen the pipe close, before the
 * next test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrowserLauncherHelper;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Model;
using Microsoft.Win32;
using Xunit;

namespace BrowserLauncher.Tests
{
    internal static class Wait
    {
        /// <summary>
        /// Polls every 50 ms for up to 200 rounds, about 10 s, then checks once more after the
        /// loop, so a condition met during the last sleep still passes.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            if (!condition())
            {
                throw new TimeoutException("condition not met in 10 s");
            }
        }
    }

    /// <summary>
    /// Registers as the browser, in HKCU, a script that records its arguments and then sleeps.
    /// </summary>
    internal sealed class FakeBrowser : IDisposable
    {
        private const string RegPath = @"SOFTWARE\Obrotro\ObrotroEnterpriseBrowser";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<Process> _running = new List<Process>();
        private string Script => Path.Combine(_dir, "browser.sh");

        public FakeBrowser(int connectionTimeoutSecs = 10)
        {
            Directory.CreateDirectory(_dir);
            // The script appends its pid and its bracketed arguments, one line per launch, to
            // files next to itself ($0). It then execs sleep, so the recorded pid is the very
            // process Dispose kills.
            File.WriteAllText(Script, "#!/bin/sh\necho $$ >> \"$0.pids\"\nprintf '[%s]' \"$@\" >> \"$0.args\"\necho >> \"$0.args\"\n" +
                "exec sleep 30\n");
            // The script has to be executable for Process.Start to run it directly.
            Process.Start("chmod", "+x " + Script).WaitForExit();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                key.SetValue("ObrotroEnterpriseBrowserInstallPath", Script);
                key.SetValue("ObrotroEnterpriseBrowserCmdLineArgs", "--profile=test");
                key.SetValue("ConnectionTimeoutSecs", connectionTimeoutSecs);
            }
        }

        /// <summary>
        /// A browser that already runs: a copy of sleep named ObrotroEnterpriseBrowser.
        /// </summary>
        public Process StartRunningBrowser()
        {
            // The file name gives the copied sleep the browser's process name, which is what the
            // process queries look for. File.Copy does not overwrite, so call this at most once
            // per instance.
            string exe = Path.Combine(_dir, Constants.ObrotroWorkspaceBrowser);
            File.Copy("/bin/sleep", exe);
            Process running = Process.Start(exe, "30");
            _running.Add(running);
            return running;
        }

        public static void SetInstallPath(string path)
        {
            // Opened writable; the key exists only while a FakeBrowser lives, and otherwise
            // OpenSubKey returns null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath, true))
            {
                key.SetValue("ObrotroEnterpriseBrowserInstallPath", path);
            }
        }

        /// <summary>
        /// One line a launch, each argument in brackets.
        /// </summary>
        public string[] Launches(int count)
        {
            // Waits until at least count lines exist, then returns all of them, so comparing with
            // a whole array also catches extra launches.
            Wait.Until(() => File.Exists(Script + ".args") && File.ReadAllLines(Script + ".args").Length >= count);
            return File.ReadAllLines(Script + ".args");
        }

        public int[] Pids => File.Exists(Script + ".pids") ? File.ReadAllLines(Script + ".pids").Select(int.Parse).ToArray() : new int[0];

        public void Dispose()
        {
            // Covers both the script launches and the copies started by StartRunningBrowser.
            int[] pids = Pids.Concat(_running.Select(p => p.Id)).ToArray();
            foreach (int pid in pids)
            {
                try
                {
                    // GetProcessById throws ArgumentException for a pid that no longer runs, and
                    // Kill throws InvalidOperationException for a process that has exited; both
                    // count as already gone.
                    Process.GetProcessById(pid).Kill();
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                {
                    // already gone
                }
            }
            // Waiting here lets later tests, such as the process queries, start with no browser
            // alive.
            Wait.Until(() => pids.All(NotRunning));
            // Removes the whole Obrotro tree, including any V2 key, so the next test starts
            // unregistered.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Obrotro", false);
            Directory.Delete(_dir, true);
        }

        public static bool NotRunning(int pid)
        {
            try
            {
                return Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// The browser's end of the native messaging pipe, served by the test, with a manager made by
    /// the factory. Disposing it closes the pipe and waits until the manager has seen that.
    /// </summary>
    internal sealed class BrowserSide : IDisposable
    {
        public readonly RecordingHandler Handler = new RecordingHandler();
        public readonly WorkspaceBrowserManager Manager;
        /// <summary>
        /// Named like the browser's pipe with the session id appended. It allows a single instance
        /// and is asynchronous, so that connecting and reading can be waited on with timeouts.
        /// </summary>
        private readonly NamedPipeServerStream _pipe = new NamedPipeServerStream(
            Constants.MessagingHostPipeName + "-" + Process.GetCurrentProcess().SessionId,
            PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        private readonly Task _connected;

        public BrowserSide(WorkspaceBrowserManager manager = null)
        {
            Manager = manager ?? BrowserManagerFactory.CreateInstance(Handler);
            // The server listens before any Initialize runs, so the manager finds the pipe when it
            // connects.
            _connected = _pipe.WaitForConnectionAsync();
        }

        public string ReadFrame()
        {
            byte[] length = Read(4);
            return Encoding.UTF8.GetString(Read(BitConverter.ToInt32(length, 0)));
        }

        public void WriteFrame(string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            _connected.Wait();
            _pipe.Write(BitConverter.GetBytes(body.Length), 0, 4);
            _pipe.Write(body, 0, body.Length);
            _pipe.Flush();
        }

        private byte[] Read(int count)
        {
            _connected.Wait();
            var buffer = new byte[count];
            // A pipe read may return fewer bytes than asked for, so this loops; a read lasting
            // over 10 s, or one returning 0, means the manager sent nothing more.
            for (int total = 0; total < count;)
            {
                Task<int> read = _pipe.ReadAsync(buffer, total, count - total);
                if (!read.Wait(10000) || read.Result == 0)
                {
                    throw new IOException("no frame from the manager");
                }
                total += read.Result;
            }
            return buffer;
        }

        public void Dispose()
        {
            if (Manager.BrowserRunning())
            {
                // The manager's connection has to be accepted here before closing can reach it.
                _connected.Wait();
            }
            // Closing the server end is how the manager learns the browser has closed. The wait
            // then lets a reused manager begin its next connection cleanly.
            _pipe.Dispose();
            Wait.Until(() => !Manager.BrowserRunning());
        }
    }

    internal sealed class RecordingHandler : IBrowserMessageHandler
    {
        /// <summary>
        /// ProcessMessage adds to this queue and NextMessage takes from it with a 10 s limit,
        /// whichever thread delivers the message.
        /// </summary>
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
        public Exception Failure;

        public string NextMessage()
        {
            Assert.True(Messages.TryTake(out string message, 10000), "no message reached the handler");
            return message;
        }

        public void ProcessMessage(byte[] messageInBytes)
        {
            if (Failure != null)
            {
                // The message is not recorded when Failure is set.
                throw Failure;
            }
            Messages.Add(Encoding.UTF8.GetString(messageInBytes));
        }

        public bool Initialized { get; set; }
        public IGlobalState State { get; set; }
        public SecondaryDSAuthTokenDispatcher SecondaryDSAuthTokenDispatcher { get; set; }
        public CookieDispatcher CookieDispatcher { get; set; }
        public HandshakeHandler HandshakeHandler { get; set; }
        public SendTokenDispatcher SendTokenDispatcher { get; set; }
        public StoreConfigDispatcher StoreConfigDispatcher { get; set; }
        public ReInitializeUIHandler ReInitializeUI { get; set; }
        public SendCebWSUICallbackDispatcher SendCebWSUICallbackDispatcher { get; set; }
        public ICebWSUIHandler cebWSUIHandler { set { } }
        public void SetCookieTransporter(IIDPCookieTransporter cookieTransporter) { }
        public IIDPCookieTransporter GetCookieTransporter() => null;
        public SSOIdentityProvidersCookies GetIDPCookiesFromClient(HashSet<string> idpDomains) => null;
        public void StartAppPService(string message) { }
        public void SendReachabilityInfo(string message) { }
        public void SendCachedTokenToCEB(string message) { }
    }
}
