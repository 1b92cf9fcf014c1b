/*
 * Tests local recording and server-side records. A FakeVideo capturer published as me_fake0 is fed
 * raw I420 frames by hand. This lets the bytes a recorder writes to a file, or hands to its
 * stream-out callbacks, be compared exactly with the input. The last test drives AVDRecord through
 * create, find, stop, info and delete, reading each result from its callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class RecordTests : EngineTest
    {
        [Fact]
        public void FileRecorderWritesTheFramesOfItsCamera()
        {
            Room room = joined();
            MLocalrecord recorder = MLocalrecord.getMlocalRecoard(room);
            int capturer = publishFake(room, "fake0", VideoFormat.FOURCC_I420);
            string file = Path.GetTempFileName();
            int len = 0;
            // FakeVideo.SizeOf(2, 2) gives the buffer size of one 2x2 frame; a is filled with 1s
            // and b with 2s, so the file shows both frames and their order.
            byte[] a = Enumerable.Repeat((byte)1, FakeVideo.SizeOf(2, 2)).ToArray(), b = Enumerable.Repeat((byte)2, FakeVideo.SizeOf(2, 2)).ToArray();

            Assert.Equal(0, recorder.createRecorder(file, "r1", ref len, true));
            // A second recorder with the same name is refused with Err_Invalid_Arg, even when the
            // file differs.
            Assert.Equal(ErrorCode.Err_Invalid_Arg, recorder.createRecorder(file + "2", "r1", ref len, true));
            // A camera that is not published and a recorder name that does not exist both give
            // Err_Not_Found.
            Assert.Equal(ErrorCode.Err_Not_Found, recorder.selectVideo4Recorder("r1", "me_camera9"));
            Assert.Equal(ErrorCode.Err_Not_Found, recorder.selectVideo4Recorder("r9", "me_fake0"));
            Assert.Equal(0, recorder.selectVideo4Recorder("r1", "me_fake0"));
            fake.fakeVideoCapturer_inputCapturedFrame(capturer, 0, VideoFormat.FOURCC_I420, 2, 2, a, a.Length, 0, false);
            fake.fakeVideoCapturer_inputCapturedFrame(capturer, 1, VideoFormat.FOURCC_I420, 2, 2, b, b.Length, 0, false);
            Assert.Equal(0, recorder.stopRecorder("r1"));
            // The file holds the two raw frames back to back, with nothing added.
            Assert.Equal(a.Concat(b), File.ReadAllBytes(file));
            // Once stopped, the recorder name no longer exists.
            Assert.Equal(ErrorCode.Err_Not_Found, recorder.stopRecorder("r1"));
            File.Delete(file);
            fake.fakeVideoCapturer_destory(ref capturer);
        }

        [Fact]
        public void StreamOutRecorderHandsFramesOverWhole()
        {
            Room room = joined();
            MLocalrecord recorder = MLocalrecord.getMlocalRecoard(room);
            int capturer = publishFake(room, "fake0", VideoFormat.FOURCC_I420);
            var video = new List<byte[]>();
            var audio = new List<byte[]>();
            AVDmlocalrecord_Callback cb = new AVDmlocalrecord_Callback
            {
                onRecordvideoStreamOut = (id, ts, w, h, key, data, len) => video.Add(data),
                onRecordaudioStreamOut = (id, ts, rate, ch, key, data, len) => audio.Add(data),
            };
            // The frame bytes run 0, 1, 2 and so on, wrapping at 256, so any reordering or
            // truncation would show in the comparison.
            byte[] frame = Enumerable.Range(0, FakeVideo.SizeOf(4, 4)).Select(i => (byte)i).ToArray();

            Assert.Equal(0, recorder.createRecorderWithStreamOut(cb, "r2", 0));
            Assert.Equal(0, recorder.selectVideo4Recorder("r2", "me_fake0"));
            Assert.Equal(0, recorder.selectAudio4Recorder("r2", "me"));
            Assert.Equal(0, fake.fakeVideoCapturer_inputCapturedFrame(capturer, 0, VideoFormat.FOURCC_I420, 4, 4, frame, frame.Length, 0, false));
            Assert.Equal(new[] { frame }, video);
            // Next to the video frame, one audio frame of 1920 bytes arrives, the same size as the
            // export frame in AudioTests.
            Assert.Equal(480 * 2 * 2, audio.Single().Length);
            Assert.Equal(0, recorder.stopRecorderAll());
            fake.fakeVideoCapturer_destory(ref capturer);
            // Keeps the callback delegate reachable until recording has stopped, so the garbage
            // collector cannot reclaim it while native code may still call it.
            GC.KeepAlive(cb.onRecordvideoStreamOut);
        }

        [Fact]
        public void ServerRecordIsCreatedFoundStoppedAndDeleted()
        {
            joined();
            AVDRecord records = AVDRecord.instance();
            RecordInfo created = new RecordInfo();
            RecordInfo[] found = null;
            int result = -1;
            records.onCreateRecord += (int id, int r, ref RecordInfo info) => { result = r; created = info; };
            records.onCreateUserRecord += (uint id, int r, ref RecordInfo info) => result = r;
            // onRecordInfos passes a native array pointer and a count; each RecordInfo is read at
            // items + i times its marshalled size.
            records.onRecordInfos += (id, r, total, begin, items, n) =>
                found = Enumerable.Range(0, (int)n).Select(i => Marshal.PtrToStructure<RecordInfo>(items + i * Marshal.SizeOf<RecordInfo>())).ToArray();
            records.onRecordInfo += (uint id, int r, ref RecordInfo info) => { result = r; created = info; };

            RecordInfo info = new RecordInfo { roomId = roomId };
            Assert.Equal(0, records.createRecord(ref info));
            // A new record starts in rs_recording. After stopRecord, getRecordInfo shows
            // rs_availble and a url under the server address.
            Assert.Equal(RecordStatus.rs_recording, created.status);
            Assert.Equal(0, records.findRecordInfos(0, 10, roomId));
            Assert.Equal(new[] { created.id }, found.Select(r => r.id));
            Assert.Equal(0, records.stopRecord(created.id));
            Assert.Equal(0, records.getRecordInfo(created.id));
            Assert.Equal(RecordStatus.rs_availble, created.status);
            Assert.StartsWith("http://localhost:8080/", created.url);
            Assert.Equal(0, records.deleteRecord(created.id));
            // A deleted record can no longer be found.
            Assert.Equal(ErrorCode.Err_Not_Found, records.getRecordInfo(created.id));

            RecordInfo user = new RecordInfo();
            // A user record for someone not in the room gives Err_Not_Found. A record for an
            // unknown room gives Err_Room_None, both as the return value and through
            // onCreateRecord.
            user.initUserInfo(roomId, "nobody");
            Assert.Equal(ErrorCode.Err_Not_Found, records.createUserRecord(ref user));
            RecordInfo unknown = new RecordInfo { roomId = "no-such-room" };
            Assert.Equal(ErrorCode.Err_Room_None, records.createRecord(ref unknown));
            Assert.Equal(ErrorCode.Err_Room_None, result);
        }
    }
}
