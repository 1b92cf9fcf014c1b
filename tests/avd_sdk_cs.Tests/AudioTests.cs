/*
 * Checks the audio modules against a second client made with CApi in the same room. A peer opens
 * and closes its microphone through its own audio handle while the local MAudio events,
 * subscription lists and level reports are watched. The local microphone, the audio device list
 * and audio export are exercised too. Each test begins with joined(), so the engine is started,
 * the room booked and "me" joined before any audio call. The assertions expect every callback to
 * have fired by the time the triggering call returns.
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
    public class AudioTests : EngineTest
    {
        [Fact]
        public void PeerMicrophoneIsNotifiedSubscribedAndMonitored()
        {
            Room room = joined();
            MAudio audio = MAudio.getAudio(room);
            var peer = new Peer(roomId, "peer");
            int peerAudio = peer.audio();
            var notes = new List<string>();
            var levels = new List<string>();
            audio.onMicrophoneStatusNotify += (s, id) => notes.Add(s + " " + id);
            audio.onSubscribeResult += (r, uid) => notes.Add("sub " + r + " " + uid);
            audio.onAudioLevelMonitorNotify += (ref AudioInfo info) => levels.Add(string.Join(",", info.userids));
            // Level monitoring is switched on before the peer opens its microphone, so the first
            // report lists no users and joins to "" while the second lists "peer", matching the
            // two entries checked below.
            Assert.Equal(0, audio.monitorAudioLevel());

            // The peer publishes through its own audio handle; the local side then sees it as
            // ds_published under the device id peer_mic0.
            Assert.Equal(0, CApi.avd_audio_openMicrophone(peerAudio));
            Assert.Equal(DeviceStatus.ds_published, audio.getRemoteMicrophoneStatus("peer"));
            Assert.Equal("peer", audio.getOwnerId("peer_mic0"));
            Assert.Equal(0, audio.subscribeAudioAsync("peer"));
            // Order is part of the check: the publish notification comes before the subscribe
            // result, and both carry result 0.
            Assert.Equal(new[] { "ds_published peer_mic0", "sub 0 peer" }, notes);
            Assert.Equal(new[] { "peer" }, audio.getSubAudioUsers().Select(u => u.userId));
            Assert.True(audio.isAudioSubscribed("peer"));
            Assert.Equal(new[] { "", "peer" }, levels, StringComparer.Ordinal);

            // Closing the peer's microphone drops it from the subscribed list and reports ds_none;
            // a later subscribe fails with Err_Not_Found because nothing of the peer's is
            // published.
            Assert.Equal(0, CApi.avd_audio_closeMicrophone(peerAudio));
            Assert.Empty(audio.getSubAudioUsers());
            Assert.Equal("ds_none peer_mic0", notes.Last());
            Assert.Equal(ErrorCode.Err_Not_Found, audio.subscribeAudioAsync("peer"));
        }

        [Fact]
        public void OwnMicrophoneOpensMutesAndFollowsStatus()
        {
            Room room = joined();
            MAudio audio = MAudio.getAudio(room);
            var peer = new Peer(roomId, "peer");
            int opened = -1;
            audio.onOpenMicrophoneResult += r => opened = r;

            // Muting before the microphone is opened is refused with Err_Wrong_Status.
            Assert.Equal(ErrorCode.Err_Wrong_Status, audio.muteMicrophone());
            Assert.Equal(0, audio.openMicrophoneAsync());
            Assert.Equal(0, opened);
            Assert.True(audio.isAudioPublished("me"));
            Assert.Equal(new[] { "me" }, audio.getPubAudioUsers().Select(u => u.userId));
            // "me" is read through the peer's user manager, so this checks the microphone bit as
            // the other client sees it.
            User me = new User();
            CApi.avd_usermanager_getUser(peer.users(), "me", ref me);
            Assert.True(me.status.isMicrophoneOn());

            Assert.Equal(0, audio.muteMicrophone());
            Assert.True(audio.isMuteMicrophone());
            // Muting keeps the microphone published but reports ds_muted; a remote close command
            // aimed at "me" then takes it to ds_none.
            Assert.Equal(DeviceStatus.ds_muted, audio.getMicrophoneStatus());
            Assert.Equal(0, audio.remotecmdCloseMicrophone("me"));
            Assert.Equal(DeviceStatus.ds_none, audio.getMicrophoneStatus());
        }

        [Fact]
        public void AudioDevicesLeaveTheFakeOutAndCheckTheirArguments()
        {
            Room room = joined();
            var device = new MAudioDevice(MAudio.getAudio(room).getAudioHandle());
            uint volume = 0;
            device.onMicrophoneVolumeChanged += v => volume = v;

            // Both device lists have two fixed entries; an id outside them, such as mic9, gives
            // Err_Not_Found.
            Assert.Equal(new[] { "mic0", "mic1" }, device.getLocalMicrophones().Select(d => d.id));
            Assert.Equal(new[] { "speaker0", "speaker1" }, device.getLocalSpeakers().Select(d => d.id));
            Assert.Equal(ErrorCode.Err_Not_Found, device.setRecordingMicrophone("mic9"));
            Assert.Equal(0, device.setPlayoutSpeaker("speaker1"));
            Assert.Equal("speaker1", device.getPlayoutSpeaker().id);
            Assert.Equal(0, device.setRecordingVolume(77));
            Assert.Equal(77u, volume);
            Assert.Equal(77u, device.getRecordingVolume());
            // A recording volume of 77 is accepted and echoed through onMicrophoneVolumeChanged,
            // but a playout volume of 256 is refused with Err_Invalid_Arg.
            Assert.Equal(ErrorCode.Err_Invalid_Arg, device.setPlayoutVolume(256));
            Assert.Equal(0, device.recordPlayStart());
            // A second recordPlayStart while one is running gives Err_Wrong_Status.
            Assert.Equal(ErrorCode.Err_Wrong_Status, device.recordPlayStart());
            Assert.Equal(ErrorCode.Err_Not_Found, device.playVoice(Path.Combine(Path.GetTempPath(), "no-such.wav"), false));
            device.recordPlayStop();
            device.setPlayoutSpeaker("speaker0");
        }

        [Fact]
        public void ExportOfPublisherGivesOneSilentFrame()
        {
            Room room = joined();
            MAudioexport export = MAudioexport.getAudioexport(room);
            var peer = new Peer(roomId, "peer");
            byte[] frame = null;
            export.onAudioStreamOut += (uid, ts, rate, ch, data, len) => frame = data;

            // Export of a user whose microphone is not open fails with Err_Not_Found.
            Assert.Equal(ErrorCode.Err_Not_Found, export.selectUser4Export("peer", 48000, 2));
            CApi.avd_audio_openMicrophone(peer.audio());
            Assert.Equal(0, export.selectUser4Export("peer", 48000, 2));
            // One frame at 48000 Hz and 2 channels: 480 samples per channel, times 2 channels,
            // times 2 bytes per sample gives 1920 bytes, and every byte is zero.
            Assert.Equal(480 * 2 * 2, frame.Length);
            Assert.All(frame, b => Assert.Equal(0, b));
            Assert.Equal(0, export.stopExport());
        }
    }
}
