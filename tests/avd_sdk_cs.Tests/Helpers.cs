/*
 * Holds the shared fixtures. EngineTest starts the singleton engine, books a room under a fresh
 * id, joins it as "me" and stops the engine in Dispose. Peer is a second client built straight on
 * CApi handles; it joins the same room and records its callbacks as strings. Because the engine is
 * process-wide, parallel test runs are turned off for the whole assembly. A Peer creates module
 * handles from its room handle only when asked, and publishFake links a FakeVideo capturer to the
 * joined room's video module.
 */
using System;
using System.Collections.Generic;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace avd_sdk_cs.Tests
{
    /// <summary>Starts the engine for a test and stops it after; each test books its own room.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly AVDEngine engine = AVDEngine.instance();
        /// <summary>
        /// The id is "r" plus the first 12 hex digits of a new GUID, so each test books a room no
        /// other test has used.
        /// </summary>
        protected readonly string roomId = "r" + Guid.NewGuid().ToString("N").Substring(0, 12);

        protected void start()
        {
            Assert.Equal(0, engine.initAsync("http://localhost:8080", "key", "secret"));
        }

        protected void schedule(string confPassword = "", string hostPassword = "", uint maxAttendee = 0)
        {
            // Names the room "Name <id>" with app room id "app-<id>"; the room and engine tests
            // read these back.
            Assert.Equal(0, engine.scheduleRoomAsync("Name " + roomId, "Topic", "app-" + roomId, roomId, "owner", confPassword, hostPassword, "host", maxAttendee));
        }

        /// <summary>The engine started, the room booked and joined as "me".</summary>
        protected Room joined()
        {
            start();
            schedule();
            Room room = Room.obtain(roomId);
            Assert.Equal(0, room.joinAsync("me", "Me", ""));
            return room;
        }

        protected readonly FakeVideo fake = new FakeVideo();
        /// <summary>
        /// Callbacks handed to each fake capturer: onStart returns true and onStop does nothing.
        /// </summary>
        protected AVDFakeVideo_Callback fakeCB = new AVDFakeVideo_Callback { onStart = () => true, onStop = () => { } };

        /// <summary>A fake capturer publishing the room's camera id as &lt;userId&gt;_id.</summary>
        protected int publishFake(Room room, string id, uint fourcc)
        {
            int capturer = 0;
            // Creates a capturer for the given fourcc and publishes it as a local camera under the
            // given device id; the recorder tests then address it as me_<id>.
            Assert.Equal(0, fake.fakeVideoCapturer_create(ref capturer, fourcc, 0, ref fakeCB));
            CCamera cam = Peer.camera(id);
            Assert.Equal(0, fake.video_publishLocalCameraWithFakeCapturer(MVideo.getVideo(room).getMvideoHandle(), ref cam, capturer));
            return capturer;
        }

        public void Dispose()
        {
            // Uninit runs only when the engine is working, since some tests never start it or stop
            // it themselves.
            if (engine.isWorking())
                engine.uninit();
        }
    }

    /// <summary>Another machine's client in the same room, made with CApi directly.</summary>
    public sealed class Peer
    {
        /// <summary>
        /// Room handle from avd_room_init; every module method below derives its handle from it.
        /// </summary>
        public readonly int handle;
        public readonly int joinResult;
        public readonly string userId;
        public readonly List<string> events = new List<string>();
        /// <summary>
        /// The callback structs are fields handed to the native init calls by ref. Only the room
        /// callbacks and the chat private-message callback are filled; the other module structs
        /// stay empty.
        /// </summary>
        AVDRoom_Callback cb;
        AVDUserManager_Callback userCB;
        AVDChat_Callback chatCB;
        AVDAudio_Callback audioCB;
        AVDVideo_Callback videoCB;
        AVDScreen_Callback screenCB;
        MWhiteBoard_Callback boardCB;

        public Peer(string roomId, string userId, string password = "")
        {
            this.userId = userId;
            cb.onJoinResult = (h, result) => events.Add("join " + result);
            cb.onLeaveIndication = (h, reason, fromId) => events.Add("leave " + reason + " " + fromId);
            cb.onRoomStatusNotify = (h, status) => events.Add("status " + status);
            CApi.avd_room_init(roomId, ref cb, out handle);
            // The user name is packed as a 32-byte UTF-8 array. The join result is stored rather
            // than asserted, so tests can check refusals.
            User user = new User { userId = userId, userName = Utils.StrToUtf8ByteArray(userId, 32, true) };
            joinResult = CApi.avd_room_join(handle, ref user, password, null);
        }

        public int users()
        {
            int h = 0;
            CApi.avd_usermanager_init(handle, ref userCB, ref h);
            return h;
        }

        public int audio()
        {
            int h = 0;
            CApi.avd_audio_init(handle, ref audioCB, ref h);
            return h;
        }

        public int video()
        {
            int h = 0;
            CApi.avd_video_init(handle, ref videoCB, ref h);
            return h;
        }

        public int screen()
        {
            int h = 0;
            CApi.avd_screen_init(handle, ref screenCB, ref h);
            return h;
        }

        public int board()
        {
            int h = 0;
            CApi.avd_whitebord_init(handle, ref boardCB, ref h);
            return h;
        }

        /// <summary>A camera as the app describes one: a local device id.</summary>
        public static CCamera camera(string id)
        {
            // Builds a managed Camera with only its device id set, then converts it into the
            // CCamera struct that the native calls take.
            Camera cam = new Camera();
            cam.Init();
            cam.videodevice.device.id = id;
            CCamera c = new CCamera();
            MVideo.convertCCamertFromCamer(ref c, cam);
            return c;
        }

        public int chat()
        {
            int h = 0;
            // Only the private-message callback is set; it adds "private <text>" to events, which
            // ChatTests looks for.
            chatCB.onPrivateMessage = (int hh, ref Message m) => events.Add("private " + Utils.GetUtf8String(m.message));
            CApi.avd_chat_init(handle, ref chatCB, ref h);
            return h;
        }
    }
}
