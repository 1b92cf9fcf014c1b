/*
 * Tests the local user manager as a CApi peer joins, changes its status, data and name, leaves or
 * is kicked out. Each change is made through the peer's own handles. Each assertion checks the
 * matching MUserManager event or query on the local side right after the call.
 */
using System.Collections.Generic;
using System.Linq;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class ParticipantsTests : EngineTest
    {
        [Fact]
        public void PeerJoinStatusAndLeaveReachTheUserManager()
        {
            Room room = joined();
            MUserManager users = MUserManager.getUserManager(room);
            var events = new List<string>();
            UserStatus status = new UserStatus();
            users.onUserJoinNotify += (ref User u) => events.Add("join " + u.userId);
            users.onUserStatusNotify += (s, from) => status = s;
            users.onUserLeaveNotify += (ref User u) => events.Add("leave " + u.userId);

            var peer = new Peer(roomId, "peer");
            // Participants are listed in join order, with the local user first.
            Assert.Equal(new[] { "me", "peer" }, users.getParticipants().Select(u => u.userId));
            Assert.Equal(2u, users.getParticipantsCount());
            Assert.True(users.hasUser("peer"));
            Assert.Equal("Me", Utils.GetUtf8String(users.getSelfUser().userName));

            // The status is a bit mask: setting microphone_has and microphone_on leaves the camera
            // bit clear, as the three checks below confirm.
            Assert.Equal(0, CApi.avd_usermanager_updateSelfUserStatus(peer.users(), (uint)(Status.microphone_has | Status.microphone_on)));
            Assert.True(status.hasMicrophone());
            Assert.True(status.isMicrophoneOn());
            Assert.False(status.isCameraOn());

            // The peer leaves with reason 0, and the local list goes back to just "me".
            CApi.avd_room_leave(peer.handle, 0);
            Assert.Equal(new[] { "join peer", "leave peer" }, events);
            Assert.Equal(new[] { "me" }, users.getParticipants().Select(u => u.userId));
        }

        [Fact]
        public void SelfDataAndUpdatesReachTheOthers()
        {
            Room room = joined();
            var peer = new Peer(roomId, "peer");
            string data = null;
            User updated = new User();
            MUserManager users = MUserManager.getUserManager(room);
            users.onUserDataNotify += (bytes, size, from) => data = System.Text.Encoding.UTF8.GetString(bytes);
            users.onUserUpdateNotify += (ref User u) => updated = u;
            int peerUsers = peer.users();

            // The peer's data arrives both as the byte array of onUserDataNotify and in the user
            // record that getUser returns.
            Assert.Equal(0, CApi.avd_usermanager_updateSelfUserData(peerUsers, "seat=4"));
            Assert.Equal("seat=4", data);
            Assert.Equal("seat=4", users.getUser("peer").userData);
            // The peer renames itself by sending a modified record with a new 32-byte name; the
            // local side receives it through onUserUpdateNotify.
            User renamed = users.getUser("peer");
            renamed.userName = Utils.StrToUtf8ByteArray("Peer Two", 32, true);
            Assert.Equal(0, CApi.avd_usermanager_updateUser(peerUsers, ref renamed));
            Assert.Equal("Peer Two", Utils.GetUtf8String(updated.userName));
            Assert.Equal(0, users.updateSelfUserData("mine"));
            Assert.Equal("mine", users.getSelfUserData());
            Assert.Equal("me", users.getSelfUserId());
        }

        [Fact]
        public void KickoutReachesThePeer()
        {
            Room room = joined();
            var peer = new Peer(roomId, "peer");
            // A kickout by "me" reaches the peer as a leave indication with reason 0 from "me".
            // The peer is then gone, so a second kickout gives Err_Not_Found.
            Assert.Equal(0, room.kickoutUser("peer"));
            Assert.Contains("leave 0 me", peer.events);
            Assert.False(MUserManager.getUserManager(room).hasUser("peer"));
            Assert.Equal(ErrorCode.Err_Not_Found, room.kickoutUser("peer"));
        }
    }
}
