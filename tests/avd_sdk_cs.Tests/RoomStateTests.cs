/*
 * Tests the state a joined room keeps: app data, room status, options and the booked info. It also
 * tests raw data sent between the local user and a CApi peer, and the traffic counts kept once
 * stats are on.
 */
using System.Collections.Generic;
using System.Text;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class RoomStateTests : EngineTest
    {
        [Fact]
        public void AppDataStatusAndInfoAreTheRoomsOwn()
        {
            Room room = joined();
            string got = null;
            RoomStatus status = RoomStatus.rs_scheduled;
            room.onAppDataNotify += (k, v) => got = k + "=" + v;
            room.onRoomStatusNotify += s => status = s;

            // updateAppData raises onAppDataNotify with the key and value before it returns, and
            // getAppData then reads back the stored value.
            Assert.Equal(0, room.updateAppData("topic", "budget"));
            Assert.Equal("topic=budget", got);
            Assert.Equal("budget", room.getAppData("topic"));
            Assert.Equal(0, room.updateRoomStatus(RoomStatus.rs_locked));
            Assert.Equal(RoomStatus.rs_locked, status);
            Assert.Equal(RoomStatus.rs_locked, room.getRoomStatus());
            Assert.Equal(0, room.setOption(RoomOption.ro_audio_auto_subscribe, "1"));
            Assert.Equal("1", room.getOption(RoomOption.ro_audio_auto_subscribe));

            // The name, topic and app room id are the ones set by schedule() in EngineTest.
            RoomInfo info = room.getRoomInfo();
            Assert.Equal("Name " + roomId, Utils.GetUtf8String(info.roomName));
            Assert.Equal("Topic", room.getRoomTopic());
            Assert.Equal("app-" + roomId, room.getAppRoomId());
            Assert.Equal(roomId, room.getRoomId());
        }

        [Fact]
        public void PublicDataArrivesWholeAndIsCounted()
        {
            Room room = joined();
            var peer = new Peer(roomId, "peer");
            byte[] got = null;
            string from = null;
            room.onPublicData += (data, len, fromId) => { got = data; from = fromId; };
            // Stats are switched on before any data moves, so both directions are counted.
            room.enableStats(true);

            byte[] bytes = Encoding.UTF8.GetBytes("hello, room");
            Assert.Equal(0, CApi.avd_room_sendPublicData(peer.handle, bytes, (uint)bytes.Length));
            Assert.Equal(bytes, got);
            Assert.Equal("peer", from);
            Assert.Equal(0, room.sendPrivateData("hi", "peer"));

            RoomStats stats = room.getRoomStats();
            // The bytes received are the 11 bytes of "hello, room", and the 2 bytes sent are the
            // "hi" of the private data.
            Assert.Equal(bytes.Length, stats.netstats.bytes_received);
            Assert.Equal(2, stats.netstats.bytes_sent);
            // The addresses are the loopback address and the server URL given to initAsync.
            Assert.Equal("127.0.0.1", stats.local_address);
            Assert.Equal("http://localhost:8080", stats.remote_address);
        }

        [Fact]
        public void PrivateDataToUserNotInRoomFails()
        {
            Room room = joined();
            // Private data to a user who is not in the room gives Err_Not_Found.
            Assert.Equal(ErrorCode.Err_Not_Found, room.sendPrivateData("hi", "nobody"));
        }
    }
}
