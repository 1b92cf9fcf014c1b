/*
 * Exercises the video module of a joined room: publishing the local camera, following a peer's
 * camera published through the C API, per-camera data and remote commands, device and capability
 * listing, rendering frames from a fake capturer, and fake capturer start and stop control. Each
 * test takes a fresh room from joined() and an MVideo from MVideo.getVideo, records events into
 * local variables, acts, then checks both return codes and event order. Peer actions go through
 * CApi calls on the handle from peer.video(), so the local module sees them as remote
 * notifications whose ids join the peer's user id and the device id.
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
    public class VideoTests : EngineTest
    {
        [Fact]
        public void OwnCameraPublishesOnceUnderTheUsersId()
        {
            Room room = joined();
            MVideo video = MVideo.getVideo(room);
            var results = new List<string>();
            // Handlers record result code and device id, so the list keeps every result event in
            // call order, including the rejected duplicate.
            video.onPublishLocalResult += (r, id) => results.Add(r + " " + id);
            video.onUnpublishLocalResult += (r, id) => results.Add("un " + r + " " + id);

            Assert.Equal(0, video.publishLocalCameraAsync());
            // A second publish of the same camera is rejected, yet its result event still fires;
            // the expected list shows it with a nonzero code between the success and the
            // unpublish.
            Assert.Equal(ErrorCode.Err_Duplicate_Publish, video.publishLocalCameraAsync());
            // The local camera's id joins the user id "me" and the device id "camera0".
            Assert.True(video.isCameraPublished("me_camera0"));
            Assert.True(video.isSelfDevice("me_camera0"));
            Assert.Equal("Me", video.getOwnerName("me_camera0"));
            Assert.Equal("video", room.getMediaStats("me_camera0").media_type);
            Assert.Equal(0, video.unpublishLocalCameraAsync());
            Assert.Equal(new[] { "0 me_camera0", "802 me_camera0", "un 0 me_camera0" }, results);
            Assert.Empty(video.getPublishedCameras());
        }

        [Fact]
        public void PeerCameraIsNotifiedSubscribedRenderedAndEnds()
        {
            Room room = joined();
            MVideo video = MVideo.getVideo(room);
            var peer = new Peer(roomId, "peer");
            // peer.video() yields the native video handle the peer acts through.
            int peerVideo = peer.video();
            var notes = new List<string>();
            UserStatus status = new UserStatus();
            video.onPublishCameraNotify += (ref Camera c) => notes.Add("pub " + c.videodevice.device.id);
            video.onUnpublishCameraNotify += (ref Camera c) => notes.Add("unpub " + c.videodevice.device.id);
            video.onSubscribeResult += (r, id) => notes.Add("sub " + r + " " + id);
            // Keeps the latest user status so the peer's camera-on flag can be checked after
            // publish and after unpublish.
            MUserManager.getUserManager(room).onUserStatusNotify += (s, from) => status = s;

            CCamera back = Peer.camera("camera1");
            // Publishing camera1 as the peer raises the publish notification, turns the peer's
            // camera status on and shows the camera with type back_c.
            Assert.Equal(0, CApi.avd_video_publishLocalCameraWithDevice(peerVideo, ref back));
            Assert.True(status.isCameraOn());
            Assert.Equal(CameraType.back_c, video.getPublishedCameras().Single().type);
            Assert.Equal(0, video.subscribeAsync("peer_camera1"));
            Assert.Equal("peer_camera1", video.getSubsrcibedCameras().Single().videodevice.device.id);
            // A nonzero window pointer is needed, since createRender returns null for IntPtr.Zero.
            VideoRender render = VideoRender.createRender((IntPtr)1);
            Assert.Equal(0, video.attachRender("peer_camera1", render));
            Assert.Equal(0, video.changeSubscribedVideoQuality("peer_camera1", VideoQuality.quality_high));

            // Unpublishing at the peer also ends the local subscription, so later quality changes
            // and resubscribes for that id return Err_Not_Found.
            Assert.Equal(0, CApi.avd_video_unpublishLocalCameraWithDeviceId(peerVideo, "camera1"));
            Assert.Equal(new[] { "pub peer_camera1", "sub 0 peer_camera1", "unpub peer_camera1" }, notes);
            Assert.False(status.isCameraOn());
            Assert.Empty(video.getSubsrcibedCameras());
            Assert.Equal(ErrorCode.Err_Not_Found, video.changeSubscribedVideoQuality("peer_camera1", VideoQuality.quality_high));
            Assert.Equal(ErrorCode.Err_Not_Found, video.subscribeAsync("peer_camera1"));
            render.clearNative();
        }

        [Fact]
        public void CameraDataAndRemoteCommandsActForTheOwner()
        {
            Room room = joined();
            MVideo video = MVideo.getVideo(room);
            var peer = new Peer(roomId, "peer");
            peer.video();
            string data = null;
            video.onCameraDataNotify += (level, desc, from) => data = level + " " + desc + " " + from;

            // Init is called before the nested device id is set.
            Camera cam = new Camera();
            cam.Init();
            cam.videodevice.device.id = "peer_camera0";
            // remotecmdPublishCamera acts on another user's camera by id; its effect is seen
            // through isCameraPublished.
            Assert.Equal(0, video.remotecmdPublishCamera(cam));
            Assert.True(video.isCameraPublished("peer_camera0"));
            Assert.Equal(0, video.publishLocalCameraAsync());
            // Updating the own camera's data changes its description locally but raises no
            // onCameraDataNotify, as the null check below shows.
            Assert.Equal(0, video.updateCameraData("me_camera0", 2, "podium"));
            Assert.Null(data);
            Assert.Equal("podium", video.getPublishedCameras().Single(c => c.videodevice.device.id == "me_camera0").videodevice.description);
            // The pair 900 and 100 is refused with Err_Invalid_Arg.
            Assert.Equal(ErrorCode.Err_Invalid_Arg, video.setVideoBitrate("me_camera0", 900, 100));
            Assert.Equal(0, video.remotecmdUnpublishCamera("peer_camera0"));
            Assert.False(video.isCameraPublished("peer_camera0"));
        }

        [Fact]
        public void VideoDevicesListCamerasAndCapabilities()
        {
            Room room = joined();
            MVideo video = MVideo.getVideo(room);
            // MVideoDevice is built on the same native handle as the MVideo.
            var devices = new MVideoDevice(video.getMvideoHandle());
            var peer = new Peer(roomId, "peer");
            int peerVideo = peer.video();
            var caps = new List<string>();
            video.onCameraCapabilityNotify += (from, w, h, fps) => caps.Add(from + " " + w + "x" + h);

            Assert.Equal(new[] { "camera0", "camera1" }, devices.getLocalCameras().Select(c => c.videodevice.device.id));
            // camera0 offers heights 480 and 720, while an unknown device gives an empty list
            // rather than an error.
            Assert.Equal(new uint[] { 480, 720 }, devices.getCameraCapabilities("camera0").Select(c => c.height));
            Assert.Empty(devices.getCameraCapabilities("camera9"));
            var hd = new CameraCapability { width = 1280, height = 720, maxFPS = 30 };
            // 320x240 is not among camera0's capabilities, so it is refused; 1280x720 is accepted
            // below and raises no capability event.
            Assert.Equal(ErrorCode.Err_Video_NotSupportResolution, devices.setCaptureCapability("camera0", new CameraCapability { width = 320, height = 240, maxFPS = 30 }));
            Assert.Equal(0, video.publishLocalCameraAsync());
            Assert.Equal(0, devices.setCaptureCapability("camera0", hd));
            Assert.Empty(caps);
            Assert.Equal(0, devices.setDefaultCamera("camera1"));
            Assert.Equal("camera1", devices.getDefaultCamera().videodevice.device.id);
            // Restores camera0 as the default without checking the result.
            devices.setDefaultCamera("camera0");

            CCamera front = Peer.camera("camera0");
            CApi.avd_video_publishLocalCameraWithDevice(peerVideo, ref front);
            Assert.Equal(new[] { "peer_camera0" }, devices.getRemoteCameras("peer").Select(c => c.videodevice.device.id));
            int capturer = 0;
            // One I420 fake capturer is shared by all twenty peer cameras published below.
            fake.fakeVideoCapturer_create(ref capturer, VideoFormat.FOURCC_I420, 0, ref fakeCB);
            for (int i = 1; i <= 20; i++)
            {
                CCamera more = Peer.camera("fake" + i);
                Assert.Equal(0, CApi.avd_video_publishLocalCameraWithFakeCapturer(peerVideo, ref more, capturer));
            }
            // The peer's remote list holds 20 entries after the loop.
            Assert.Equal(20, devices.getRemoteCameras("peer").Count);
            fake.fakeVideoCapturer_destory(ref capturer);
        }

        [Fact]
        public void RenderCapturesTheLastFrameAFakeCapturerFed()
        {
            Room room = joined();
            MVideo video = MVideo.getVideo(room);
            // A zero window handle yields no render at all.
            Assert.Null(VideoRender.createRender(IntPtr.Zero));
            VideoRender render = VideoRender.createRender((IntPtr)1);
            var fake = new FakeVideo();
            int capturer = 0;
            // onStart returning true lets the capturer start when a preview or publish asks it to.
            AVDFakeVideo_Callback cb = new AVDFakeVideo_Callback { onStart = () => true, onStop = () => { } };
            Assert.Equal(0, fake.fakeVideoCapturer_create(ref capturer, VideoFormat.FOURCC_I420, 0, ref cb));
            // The byte count for a 4x2 frame comes from FakeVideo.SizeOf; filling each byte with
            // its index makes the captured file comparable byte for byte.
            byte[] frame = Enumerable.Range(0, FakeVideo.SizeOf(4, 2)).Select(i => (byte)i).ToArray();
            // Frames are refused with Err_Wrong_Status until the capturer has been started.
            Assert.Equal(ErrorCode.Err_Wrong_Status, fake.fakeVideoCapturer_inputCapturedFrame(capturer, 0, VideoFormat.FOURCC_I420, 4, 2, frame, frame.Length, 0, false));

            CCamera cam = Peer.camera("fake0");
            // Previewing through the fake capturer starts it and routes its frames to the render.
            Assert.Equal(0, fake.video_previewLocalCameraWithFakeCapturer(video.getMvideoHandle(), ref cam, capturer, render.nativeHandle()));
            Assert.True(fake.fakeVideoIsRunning(capturer));
            Assert.Equal(0, render.enableCapture(true));
            string file = Path.GetTempFileName();
            // Capture is on but no frame has arrived yet, so Err_Not_Available.
            Assert.Equal(ErrorCode.Err_Not_Available, render.captureImage(file, 90));
            // A 4x4 size with a buffer sized for 4x2 is refused as Err_Invalid_Arg.
            Assert.Equal(ErrorCode.Err_Invalid_Arg, fake.fakeVideoCapturer_inputCapturedFrame(capturer, 0, VideoFormat.FOURCC_I420, 4, 4, frame, frame.Length, 0, false));
            Assert.Equal(0, fake.fakeVideoCapturer_inputCapturedFrame(capturer, 0, VideoFormat.FOURCC_I420, 4, 2, frame, frame.Length, 0, false));
            Assert.Equal(0, render.captureImage(file, 90));
            // The captured image holds exactly the raw bytes last fed in.
            Assert.Equal(frame, File.ReadAllBytes(file));
            Assert.Equal(ErrorCode.Err_Invalid_Arg, render.setScalingType((AVDScalingType)0));

            Assert.Equal(0, render.enableCapture(false));
            // With capture off, captureImage returns Err_Wrong_Status.
            Assert.Equal(ErrorCode.Err_Wrong_Status, render.captureImage(file, 90));
            File.Delete(file);
            render.clearNative();
            fake.fakeVideoCapturer_destory(ref capturer);
        }

        [Fact]
        public void FakeCapturerStartsOnlyWhenItsCallbackOrEventSaysSo()
        {
            Room room = joined();
            MVideo video = MVideo.getVideo(room);
            var fake = new FakeVideo();
            int capturer = 0, stopped = 0;
            // onStart returning false refuses the start, so publishing fails with Err_Failure,
            // nothing is published, and destroying the unstarted capturer never calls onStop.
            AVDFakeVideo_Callback cb = new AVDFakeVideo_Callback { onStart = () => false, onStop = () => stopped++ };
            fake.fakeVideoCapturer_create(ref capturer, VideoFormat.FOURCC_H264, 0, ref cb);
            CCamera cam = new CCamera();
            cam.Init();
            cam.videodevice.device.id = "fake0";

            Assert.Equal(ErrorCode.Err_Failure, fake.video_publishLocalCameraWithFakeCapturer(video.getMvideoHandle(), ref cam, capturer));
            Assert.False(fake.fakeVideoIsRunning(capturer));
            Assert.Empty(video.getPublishedCameras());
            fake.fakeVideoCapturer_destory(ref capturer);
            Assert.Equal(0, stopped);

            // With an empty callback struct, the FakeVideo's own onStart and onStop events decide
            // instead; the started capturer calls onStop once on destroy.
            fake.onStart += () => true;
            fake.onStop += () => stopped++;
            cb = new AVDFakeVideo_Callback();
            fake.fakeVideoCapturer_create(ref capturer, VideoFormat.FOURCC_H264, 0, ref cb);
            Assert.Equal(0, fake.video_publishLocalCameraWithFakeCapturer(video.getMvideoHandle(), ref cam, capturer));
            fake.fakeVideoCapturer_destory(ref capturer);
            Assert.Equal(1, stopped);
        }

        [Fact]
        public void EncodedFramesOfAPublishedFakeCameraShowInMediaStats()
        {
            Room room = joined();
            int stopped = 0;
            // onStop is set on the shared callback before publishFake, so the stop on destroy can
            // be counted.
            fakeCB.onStop = () => stopped++;
            int capturer = publishFake(room, "fake0", VideoFormat.FOURCC_H264);

            // One 100-byte encoded frame of 320x240 is enough for media stats of "me_fake0" to
            // report codec H264 and width 320.
            Assert.Equal(0, fake.fakeVideoCapturer_inputEncodedFrame(capturer, 0, 320, 240, new byte[100], 100));
            MediaStats stats = room.getMediaStats("me_fake0");
            Assert.Equal("H264", stats.codec_name);
            Assert.Equal(320, stats.frame_width);
            fake.fakeVideoCapturer_destory(ref capturer);
            Assert.Equal(1, stopped);
        }
    }
}
