/*
 * Drives a manager against a pipe that the test itself serves as the browser; FakeBrowser only
 * supplies a launchable executable. The tests cover starting and connecting exactly once, and
 * giving up when nobody answers. They also cover whole frames in both directions and token updates
 * raised on the event bus. Finally, after the pipe closes or the handler throws, the same manager
 * must stop and be able to connect again. A frame is a 4-byte length followed by UTF-8 JSON.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BrowserLauncher.WorkspaceBrowser;
using Dazzle.Launcher.WorkspaceBrowser;
using Newtonsoft.Json.Linq;
using Shared;
using Xunit;

namespace BrowserLauncher.Tests
{
    public class BrowserPipeTests
    {
        [Fact]
        public void InitializeStartsTheBrowserWithItsArgumentsAndConnectsOnce()
        {
            using (var browser = new FakeBrowser())
            using (var pipe = new BrowserSide())
            {
                Assert.True(pipe.Manager.Initialize(true));
                Process started = pipe.Manager.GetMainProcess();
                // A second Initialize while connected must neither start another browser nor swap
                // the process, hence one launch line and the same Process object.
                Assert.True(pipe.Manager.Initialize(true));

                Assert.Same(started, pipe.Manager.GetMainProcess());
                Assert.True(pipe.Manager.BrowserRunning());
                // The launch arguments are the registry's command-line arguments followed by
                // --launched-from=cwa.
                Assert.Equal(new[] { "[--profile=test][--launched-from=cwa]" }, browser.Launches(1));
            }
        }

        [Fact]
        public void InitializeFailsAndClosesTheBrowserItStartedWhenNoBrowserAnswers()
        {
            // A 1 s timeout and no BrowserSide, so no pipe is served and Initialize fails quickly.
            using (var browser = new FakeBrowser(connectionTimeoutSecs: 1))
            {
                WorkspaceBrowserManager manager = BrowserManagerFactory.CreateInstance(new RecordingHandler());

                Assert.False(manager.Initialize(true));
                Assert.False(manager.BrowserRunning());
                // Single also proves that exactly one launch happened.
                Assert.True(FakeBrowser.NotRunning(browser.Pids.Single()));
            }
        }

        [Fact]
        public void SendMessageWritesOneWholeFrame()
        {
            using (new FakeBrowser())
            using (var pipe = new BrowserSide())
            {
                Assert.True(pipe.Manager.Initialize(false));
                // Each é takes two bytes in UTF-8, so the body is over 140000 bytes; a length
                // counted in chars, or held in 16 bits, would not match.
                string message = "{\"messageId\":7,\"payload\":\"" + new string('é', 70000) + "\"}";

                Assert.True(pipe.Manager.SendMessage(message));
                Assert.Equal(message, pipe.ReadFrame());
            }
        }

        [Fact]
        public void FramesFromTheBrowserReachTheHandlerWholeAndInOrder()
        {
            using (new FakeBrowser())
            using (var pipe = new BrowserSide())
            {
                Assert.True(pipe.Manager.Initialize(false));
                // The 2 MB body arrives over many pipe reads that must be joined into one message;
                // the small frame after it checks the boundary and the order.
                string large = "{\"messageId\":11,\"payload\":\"" + new string('x', 2000000) + "\"}";

                pipe.WriteFrame(large);
                pipe.WriteFrame("{\"messageId\":4}");

                Assert.Equal(large, pipe.Handler.NextMessage());
                Assert.Equal("{\"messageId\":4}", pipe.Handler.NextMessage());
            }
        }

        [Fact]
        public void WhenTheBrowserClosesOrTheHandlerFailsTheManagerStopsForwardingAndCanConnectAgain()
        {
            using (new FakeBrowser())
            {
                WorkspaceBrowserManager manager;
                RecordingHandler handler;
                using (var pipe = new BrowserSide())
                {
                    manager = pipe.Manager;
                    handler = pipe.Handler;
                    Assert.True(manager.Initialize(false));
                }

                Assert.False(manager.BrowserRunning());
                // Raising after the pipe has closed must not throw out of the event bus, or the
                // test fails here.
                EventManager.Raise("PrimaryTokenUpdated", "after close");
                EventManager.Raise("OIDCTokenUpdated", "after close");

                // The same manager is handed in, so the RecordingHandler from the first
                // BrowserSide stays the one receiving messages.
                using (var pipe = new BrowserSide(manager))
                {
                    Assert.True(manager.Initialize(false));
                    Assert.True(manager.BrowserRunning());

                    handler.Failure = new FormatException("not a browser message");
                    pipe.WriteFrame("not json");
                    // A handler exception ends the manager's connection, which BrowserRunning then
                    // reports as false.
                    Wait.Until(() => !manager.BrowserRunning());
                }
                EventManager.Raise("PrimaryTokenUpdated", "after failure");

                using (new BrowserSide(manager))
                {
                    Assert.True(manager.Initialize(false));
                }
            }
        }

        [Fact]
        public void TokenUpdatesAreSentToTheConnectedBrowser()
        {
            using (new FakeBrowser())
            using (var pipe = new BrowserSide())
            {
                Assert.True(pipe.Manager.Initialize(false));

                EventManager.Raise("PrimaryTokenUpdated", "primary-token");
                EventManager.Raise("OIDCTokenUpdated", "oidc-token");

                // Frames arrive in the order the events were raised, with camelCase payload keys.
                JObject primary = JObject.Parse(pipe.ReadFrame());
                Assert.Equal((int)MessageToBrowser.SetCachedPrimaryTokenToBrowser, (int)primary["messageId"]);
                Assert.Equal("primary-token", (string)primary["payload"]["primaryToken"]);
                JObject oidc = JObject.Parse(pipe.ReadFrame());
                Assert.Equal((int)MessageToBrowser.SetCachedOIDCTokenToBrowser, (int)oidc["messageId"]);
                Assert.Equal("oidc-token", (string)oidc["payload"]["oidcToken"]);
            }
        }
    }
}
