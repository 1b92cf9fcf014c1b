/*
 * Tests the AVDEngine singleton: init and uninit with their callbacks, options and function flags,
 * error texts, the refusal of room calls before init, and the booking, lookup, counting and
 * cancelling of rooms. The engine is shared, so each test depends on EngineTest.Dispose to uninit
 * it and on its own random room id.
 */
using System;
using dorritix.avd;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class EngineTests : EngineTest
    {
        [Fact]
        public void EngineStartsServesAndStops()
        {
            int inited = -1, uninited = -1;
            engine.onInitResult += r => inited = r;
            engine.onUninitResult += r => uninited = r;
            start();
            // initAsync reports through onInitResult before it returns, so inited is already 0
            // here.
            Assert.Equal(0, inited);
            Assert.True(engine.isWorking());
            Assert.NotEmpty(engine.getVersion());
            Assert.Equal(0, engine.setOption(EngineOption.eo_video_codec_priority, "h264"));
            Assert.Equal("h264", engine.getOption(EngineOption.eo_video_codec_priority));
            Assert.True(engine.hasFunction(FunctionType.ft_chat));
            // getFunctions returns a bit mask; masking it with ft_video and getting ft_video back
            // shows that bit is set.
            Assert.Equal((int)FunctionType.ft_video, engine.getFunctions() & (int)FunctionType.ft_video);

            Assert.Equal(0, engine.uninit());
            Assert.Equal(0, uninited);
            Assert.False(engine.isWorking());
        }

        [Fact]
        public void ErrorMessagesNameEachCode()
        {
            Assert.Equal("room does not exist", engine.getErrorMessage(ErrorCode.Err_Room_None));
            // A code with no entry falls back to "unknown error".
            Assert.Equal("unknown error", engine.getErrorMessage(12345));
        }

        [Fact]
        public void RoomCallBeforeInitAndEmptyKeyThrow()
        {
            // start() is not called here, so any room lookup throws a plain Exception carrying a
            // fixed message.
            var e = Assert.Throws<Exception>(() => engine.getRoomByRoomIdAsync(roomId));
            Assert.Equal("AVD引擎尚未初始化", e.Message);
            // An empty app key also throws, and the engine stays stopped.
            Assert.Throws<Exception>(() => engine.initAsync("http://localhost:8080", "", "secret"));
            Assert.False(engine.isWorking());
        }

        [Fact]
        public void RoomsAreScheduledFoundCountedAndCancelled()
        {
            start();
            string named = null;
            int lastResult = -1;
            RoomInfo found = new RoomInfo();
            uint count = 99;
            engine.onScheduleRoomResult += (id, r, rid) => { lastResult = r; named = rid; };
            engine.onGetRoomResult += (uint id, int r, ref RoomInfo info) => { lastResult = r; found = info; };
            engine.onGetUsersCountResult += (id, r, n, rid) => count = n;

            // An empty room id lets the server pick one, which comes back through
            // onScheduleRoomResult.
            Assert.Equal(0, engine.scheduleRoomAsync("Server named", "t", "", "", "o", "", "", "h", 5));
            Assert.False(string.IsNullOrEmpty(named));
            schedule();
            // Booking an id that is already in use fails the call and reports the same code
            // through the callback.
            Assert.Equal(ErrorCode.Err_Room_InUsed, engine.scheduleRoomAsync("again", "t", "", roomId, "o", "", "", "h", 5));
            Assert.Equal(ErrorCode.Err_Room_InUsed, lastResult);

            engine.getRoomByAppRoomIdAsync("app-" + roomId);
            Assert.Equal(0, lastResult);
            Assert.Equal(roomId, found.roomId);
            Assert.Equal("Name " + roomId, Utils.GetUtf8String(found.roomName));
            // Nobody has joined the booked room, so the count comes back as 0.
            engine.getUsersCount(roomId);
            Assert.Equal(0u, count);

            Assert.Equal(0, engine.cancelRoomAsync(roomId));
            // After cancelling, the lookup reports Err_Room_None through onGetRoomResult.
            engine.getRoomByRoomIdAsync(roomId);
            Assert.Equal(ErrorCode.Err_Room_None, lastResult);
        }
    }
}
