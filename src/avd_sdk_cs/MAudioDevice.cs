/*
 * Manages the local audio devices of one native audio module. It is built from an audio handle,
 * such as the one MAudio.getAudioHandle returns, and registers six callbacks with native init to
 * get its own handle. On top of that handle it offers device listing, selection, volume and sound
 * playback as checked pass-through calls. Native CDevice records are turned into Device values
 * through MVideo.convertCDeviceToDevice, in the list and getter methods as well as in the plug-in
 * and plug-out callbacks. It is not an MModule, so it keeps its own handle and status check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class MAudioDevice
    {
        public delegate void D_onMicrophonePlugin(ref Device item);
        public event D_onMicrophonePlugin onMicrophonePlugin;

        public delegate void D_onMicrophonePlugout(ref Device item);
        public event D_onMicrophonePlugout onMicrophonePlugout;

        public delegate void D_onSpeakerPlugin(ref Device item);
        public event D_onSpeakerPlugin onSpeakerPlugin;

        public delegate void D_onSpeakerPlugout(ref Device item);
        public event D_onSpeakerPlugout onSpeakerPlugout;

        public delegate void D_onMicrophoneVolumeChanged(uint volume);
        public event D_onMicrophoneVolumeChanged onMicrophoneVolumeChanged;

        public delegate void D_onSpeakerVolumeChanged(uint volume);
        public event D_onSpeakerVolumeChanged onSpeakerVolumeChanged;

        /// <summary>
        /// Holds the callback delegates passed to native init, which keeps them reachable while
        /// this object lives.
        /// </summary>
        AVDAudioDevice_Callback apiCB;
        /// <summary>
        /// A zero handle means init produced none or clearNative has run; every public call passes
        /// through this guard first.
        /// </summary>
        void checkStatus()
        {
            if (handle == 0)
                throw new Exception("MAudioDevice 尚未初始化");
        }

        int handle = 0;

        public MAudioDevice(int audioHandle)
        {
            apiCB.onMicrophonePlugin = OnMicrophonePlugin;
            apiCB.onMicrophonePlugout = OnMicrophonePlugout;
            apiCB.onSpeakerPlugin = OnSpeakerPlugin;
            apiCB.onSpeakerPlugout = OnSpeakerPlugout;
            apiCB.onMicrophoneVolumeChanged = OnMicrophoneVolumeChanged;
            apiCB.onSpeakerVolumeChanged = OnSpeakerVolumeChanged;
            // handle starts at zero and is filled here; if init leaves it at zero, every later
            // call throws from checkStatus.
            CApi.avd_audiodevice_init(audioHandle, ref apiCB, ref handle);
            Trace.WriteLine(string.Format("MAudioDevice handle：{0}", handle));
        }

        ~MAudioDevice()
        {
            clearNative();
            Trace.WriteLine(string.Format("~MAudioDevice handle：{0}", handle));
        }

        public void clearNative()
        {
            Trace.WriteLine(string.Format("MAudioDevice clearNative handle：{0}", handle));
            // Setting handle back to zero after uninit makes a second call, such as an explicit
            // one followed by the finalizer, skip the native uninit.
            if (handle != 0)
            {
                CApi.avd_audiodevice_uninit(handle);
            }
            handle = 0;
        }

        /// <summary>
        /// 获取本地麦克风设备列表
        /// </summary>
        public List<Device> getLocalMicrophones()
        {
            checkStatus();
            List<Device> imps = new List<Device>();
            // Reads the count, then fetches and converts each microphone by index.
            uint count = CApi.avd_audiodevice_getMicrophoneCount(handle);
            if (count == 0)
                return imps;

            for (uint i = 0; i < count; i++)
            {
                Device imp = new Device();
                CDevice device = new CDevice();
                CApi.avd_audiodevice_getMicrophone(handle, i, out device);
                MVideo.convertCDeviceToDevice(device, ref imp);
                // Entries whose name contains fake_audio_device are dropped, so the list can be
                // shorter than count and its positions need not match native indexes.
                if(imp.name.Contains("fake_audio_device"))
                {
                    continue;
                }
                imps.Add(imp);
            }
            return imps;
        }

        /// <summary>
        /// 获取本地扬声器设备列表
        /// </summary>
        public List<Device> getLocalSpeakers()
        {
            checkStatus();
            List<Device> imps = new List<Device>();
            uint count = CApi.avd_audiodevice_getSpeakerCount(handle);
            if (count == 0)
                return imps;

            for (uint i = 0; i < count; i++)
            {
                Device imp = new Device();
                CDevice device = new CDevice();
                CApi.avd_audiodevice_getSpeaker(handle, i, out device);
                // Speakers are not filtered, so list position i is native index i.
                MVideo.convertCDeviceToDevice(device, ref imp);
                imps.Add(imp);
            }
            return imps;
        }

        /// <summary>
        /// 获取正在使用的录音麦克风
        /// </summary>
        public Device getRecordingMicrophone()
        {
            checkStatus();

            Device imp = new Device();
            CDevice device = new CDevice();
            // The device in use comes back through the out CDevice and is converted into a new
            // Device.
            CApi.avd_audiodevice_getRecordingMicrophone(handle, out device);
            MVideo.convertCDeviceToDevice(device, ref imp);
            return imp;
        }

        public int setRecordingMicrophone(String deviceId)
        {
            checkStatus();
            // Takes a device id string and returns the native status code unchanged.
            return CApi.avd_audiodevice_setRecordingMicrophone(handle, deviceId);
        }

        /// <summary>
        /// 获取正在使用的播音扬声器
        /// </summary>
        public Device getPlayoutSpeaker()
        {
            checkStatus();
            Device imp = new Device();
            CDevice device = new CDevice();
            CApi.avd_audiodevice_getPlayoutSpeaker(handle, out device);
            MVideo.convertCDeviceToDevice(device, ref imp);
            return imp;
        }

        public int setPlayoutSpeaker(String deviceId)
        {
            checkStatus();
            return CApi.avd_audiodevice_setPlayoutSpeaker(handle, deviceId);
        }

        /// <summary>
        /// 获取麦克风采集的音量        
        /// </summary>
        public uint getRecordingVolume()
        {
            checkStatus();
            return CApi.avd_audiodevice_getRecordingVolume(handle);
        }

        public int setRecordingVolume(uint volume)
        {
            checkStatus();
            // No range check is made here; the volume goes to native code as given and its status
            // code is returned.
            return CApi.avd_audiodevice_setRecordingVolume(handle, volume);
        }

        /// <summary>
        /// 获取扬声器的播放音量
        /// </summary>
        public uint getPlayoutVolume()
        {
            checkStatus();
            return CApi.avd_audiodevice_getPlayoutVolume(handle);
        }

        public int setPlayoutVolume(uint volume)
        {
            checkStatus();
            return CApi.avd_audiodevice_setPlayoutVolume(handle,volume);
        }

        public int recordPlayStart()
        {
            checkStatus();
            // Pairs with recordPlayStop; both only forward the handle and return the native
            // status.
            return CApi.avd_audiodevice_recordPlayStart(handle);
        }
        public int recordPlayStop()
        {
            checkStatus();
            return CApi.avd_audiodevice_recordPlayStop(handle);
        }

        public int playVoice(String file,bool loop)
        {
            checkStatus();
            // file and loop go to native code unchanged; stopVoice is the matching call that ends
            // playback.
            return CApi.avd_audiodevice_playVoice(handle,file,loop);
        }
        public int stopVoice()
        {
            checkStatus();
            return CApi.avd_audiodevice_stopVoice(handle);
        }

        //==================回调函数=====
        private void OnMicrophonePlugin(int handle, ref CDevice device)
        {
            // Converts the native device only when a handler is attached and gives handlers a new
            // Device by reference; the other three plug events follow the same pattern.
            if (onMicrophonePlugin != null)
            {
                Device imp = new Device();
                MVideo.convertCDeviceToDevice(device, ref imp);
                onMicrophonePlugin(ref imp);
            }
        }   

        private void OnMicrophonePlugout(int handle, ref CDevice device)
        {
            if (onMicrophonePlugout != null)
            {
                Device imp = new Device();
                MVideo.convertCDeviceToDevice(device, ref imp);
                onMicrophonePlugout(ref imp);
            }
        }

        private void OnSpeakerPlugin(int handle, ref CDevice device)
        {
            if (onSpeakerPlugin != null)
            {
                Device imp = new Device();
                MVideo.convertCDeviceToDevice(device, ref imp);
                onSpeakerPlugin(ref imp);
            }
        }

        private void OnSpeakerPlugout(int handle, ref CDevice device)
        {
            if (onSpeakerPlugout != null)
            {
                Device imp = new Device();
                MVideo.convertCDeviceToDevice(device, ref imp);
                onSpeakerPlugout(ref imp);
            }
        }

        private void OnMicrophoneVolumeChanged(int handle, uint volume)
        {
            // Volume callbacks forward the uint without conversion.
            if (onMicrophoneVolumeChanged != null)
                onMicrophoneVolumeChanged(volume);
        }

        private void OnSpeakerVolumeChanged(int handle, uint volume)
        {
            if (onSpeakerVolumeChanged != null)
                onSpeakerVolumeChanged(volume);
        }
    }
}
