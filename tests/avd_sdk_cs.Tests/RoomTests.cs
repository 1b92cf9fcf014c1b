/*
 * Tests the life of a Room: obtaining it, joining with its connection events, passwords, size
 * limit and duplicate users, closing it for all members, rejoining and destroying it. Room.obtain
 * returns the same object for an id until destoryRoom is called. A join needs the engine to be
 * started first.
 */
using System;
using System.Collections.Generic;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class RoomTests : EngineTest
    {
        [Fact]
        public void JoinConnectsCountsAndLeaves()
        {
            start();
            schedule();
            uint count = 0;
            engine.onGetUsersCountResult += (id, r, n, rid) => count = n;
            Room room = Room.obtain(roomId);
            var events = new List<string>();
            room.onConnectionStatus += s => events.Add(s.ToString());
            room.onJoinResult += r => events.Add("join " + r);

            Assert.Equal(0, room.joinAsync("me", "Me", ""));
            // A join reports cs_connecting, then cs_connected, then the join result, all before
            // joinAsync returns.
            Assert.Equal(new[] { "cs_connecting", "cs_connected", "join 0" }, events);
            Assert.Same(room, Room.obtain(roomId));
            // The server counts one user while "me" is joined, and none after leave.
            engine.getUsersCount(roomId);
            Assert.Equal(1u, count);

            Assert.Equal(0, room.leave());
            engine.getUsersCount(roomId);
            Assert.Equal(0u, count);
        }

        [Fact]
        public void JoinOnRoomObtainedWhileStoppedThrows()
        {
            // start() is not called, so joining a room obtained while the engine is stopped throws
            // with a fixed message.
            Room room = Room.obtain(roomId);
            var e = Assert.Throws<Exception>(() => room.joinAsync("me", "Me", ""));
            Assert.Equal("Room 尚未初始化", e.Message);
        }

        [Fact]
        public void JoinIsRefusedByRoomPasswordSizeAndDuplicates()
        {
            start();
            // Joining an id that was never booked gives Err_Room_None.
            Assert.Equal(ErrorCode.Err_Room_None, Room.obtain(roomId).joinAsync("me", "Me", ""));
            // Books the room with attendee password "conf", host password "host" and a limit of 2
            // users. A wrong password gives Err_Auth_Failed, while the host password is accepted.
            schedule("conf", "host", 2);
            Room room = Room.obtain(roomId);
            Assert.Equal(ErrorCode.Err_Auth_Failed, room.joinAsync("me", "Me", "wrong"));
            Assert.Equal(0, room.joinAsync("me", "Me", "host"));
            Assert.Equal(0, new Peer(roomId, "peer", "conf").joinResult);
            var third = new Peer(roomId, "third", "conf");
            // The third user goes over the limit of 2 and gets Err_Room_OutofUser.
            Assert.Equal(ErrorCode.Err_Room_OutofUser, third.joinResult);
            room.leave();
            // After "me" leaves there is space again, but joining as "peer", who is still in the
            // room, gives Err_User_DuplicateJoin.
            User again = new User { userId = "peer", userName = new byte[32] };
            Assert.Equal(ErrorCode.Err_User_DuplicateJoin, CApi.avd_room_join(third.handle, ref again, "conf", null));
        }

        [Fact]
        public void CloseRoomEndsItForEveryone()
        {
            Room room = joined();
            var peer = new Peer(roomId, "peer");
            RoomStatus status = RoomStatus.rs_scheduled;
            room.onRoomStatusNotify += s => status = s;

            Assert.Equal(0, room.closeRoom());
            Assert.Equal(RoomStatus.rs_closed, status);
            // Closing reaches the peer as a leave indication with reason Err_Room_Close from "me",
            // and a later join returns that same code.
            Assert.Contains("leave " + ErrorCode.Err_Room_Close + " me", peer.events);
            Assert.Equal(ErrorCode.Err_Room_Close, room.joinAsync("me", "Me", ""));
        }

        [Fact]
        public void RejoinAfterLeaveAndDestroyRoom()
        {
            Room room = joined();
            room.leave();
            Assert.Equal(0, room.reJoin());
            Room.destoryRoom(room);
            // destoryRoom sets the handle to 0 and drops the cached object, so obtain builds a new
            // one.
            Assert.Equal(0, room.getHandle());
            Assert.NotSame(room, Room.obtain(roomId));
        }
    }
}
