/*
 * Tests screen sharing. A CApi peer publishes its desktop, which the local user subscribes to,
 * renders and annotates. The local user publishes one of the listed windows and then switches to
 * the screen. The standalone screen recorder is checked for its file and state rules. Results are
 * read from MScreen callbacks in the order they fire.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class ScreenTests : EngineTest
    {
        [Fact]
        public void PeerScreenIsNotifiedSubscribedAndAnnotatedByItsOwnerOnly()
        {
            Room room = joined();
            MScreen screen = MScreen.getScreen(room);
            var peer = new Peer(roomId, "peer");
            var notes = new List<string>();
            UserStatus status = new UserStatus();
            screen.onPublishScreenNotify += (ref ScreenWindow w) => notes.Add("pub " + w.videodevice.device.id + " " + w.type);
            screen.onSubscribeResult += (r, id) => notes.Add("sub " + r + " " + id);
            MUserManager.getUserManager(room).onUserStatusNotify += (s, from) => status = s;

            CScreenWindow desktop = new CScreenWindow();
            // The desktop struct is filled by avd_screen_getScreenWindow(0, 0) and published from
            // the peer; the local side receives it as peer_screen0 of type st_desktop.
            CApi.avd_screen_getScreenWindow(0, 0, ref desktop);
            Assert.Equal(0, CApi.avd_screen_publishScreen(peer.screen(), ref desktop));
            // Publishing also turns on the screen bit in the peer status that the local user
            // manager receives.
            Assert.True(status.isScreenOn());
            Assert.Equal(0, screen.subscribeAsync("peer_screen0"));
            Assert.Equal(new[] { "pub peer_screen0 st_desktop", "sub 0 peer_screen0" }, notes);
            Assert.Equal("peer_screen0", screen.getSubsrcibedScreens().Single().videodevice.device.id);
            VideoRender render = VideoRender.createRender((IntPtr)1);
            Assert.Equal(0, screen.attachRender("peer_screen0", render));
            // startAnnotation on another user's screen gives Err_Wrong_Status;
            // startOtherAnnotation with an attached render is the call that succeeds.
            Assert.Equal(ErrorCode.Err_Wrong_Status, screen.startAnnotation("peer_screen0"));
            Assert.Equal(0, screen.startOtherAnnotation("peer_screen0", render));
            // Frees the native side of the render.
            render.clearNative();
        }

        [Fact]
        public void OwnScreenPublishesAKnownWindowOnce()
        {
            Room room = joined();
            MScreen screen = MScreen.getScreen(room);
            var results = new List<string>();
            screen.onPublishLocalResult += (r, id) => results.Add(r + " " + id);
            List<ScreenWindow> windows = screen.getScreenWindow();
            // getScreenWindow lists one screen and one window.
            Assert.Equal(new[] { "screen0", "window1" }, windows.Select(w => w.videodevice.device.id));

            ScreenWindow unknown = windows[0];
            // Changing the copy's id to one not in the list makes publishing fail with
            // Err_Not_Found, and the callback reports 1011 with the id window9.
            unknown.videodevice.device.id = "window9";
            Assert.Equal(ErrorCode.Err_Not_Found, screen.publishScreenAsync(unknown));
            // Annotation of a window needs that window to be published first.
            Assert.Equal(ErrorCode.Err_Wrong_Status, screen.startAnnotation("me_window1"));
            Assert.Equal(0, screen.publishScreenAsync(windows[1]));
            // With a window already published, a second publish gives Err_Duplicate_Publish and
            // the callback reports 802 with the bare id. swithToScreen then replaces the window
            // with me_screen0.
            Assert.Equal(ErrorCode.Err_Duplicate_Publish, screen.publishScreenAsync(windows[0]));
            Assert.Equal(0, screen.startAnnotation("me_window1"));
            Assert.Equal(0, screen.swithToScreen("screen0"));
            Assert.Equal(new[] { "me_screen0" }, screen.getPublishedScreens().Select(w => w.videodevice.device.id));
            Assert.Equal(0, screen.unpublishScreenAsync());
            // Successful results carry the owner prefix "me_" and failures carry the id as passed;
            // unpublishing adds no entry.
            Assert.Equal(new[] { "1011 window9", "0 me_window1", "802 screen0", "0 me_screen0" }, results);
        }

        [Fact]
        public void ScreenRecorderNeedsAFileAndAStartedRecording()
        {
            var recorder = new MScreenRecorder();
            Assert.Equal(new[] { "screen0", "window1" }, MScreenRecorder.getScreenWindows().Select(w => w.videodevice.device.id));
            // Starting without a file gives Err_Invalid_Arg, and pausing before a start gives
            // Err_Wrong_Status.
            Assert.Equal(ErrorCode.Err_Invalid_Arg, recorder.startScreenRecord());
            Assert.Equal(ErrorCode.Err_Wrong_Status, recorder.pauseScreenRecord());

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            Assert.Equal(0, recorder.setRecorderFile(file));
            Assert.Equal(0, recorder.setRecordedScreen(MScreenRecorder.getScreenWindows()[0]));
            Assert.Equal(0, recorder.startScreenRecord());
            Assert.True(recorder.isStarted());
            // startScreenRecord creates the file right away.
            Assert.True(File.Exists(file));
            Assert.Equal(0, recorder.pauseScreenRecord());
            Assert.Equal(0, recorder.restoreScreenRecord());
            Assert.Equal(0, recorder.stopScreenRecord());
            Assert.False(recorder.isStarted());
            // Frees the native recorder before the file is deleted.
            recorder.clearNative();
            File.Delete(file);
        }
    }
}
