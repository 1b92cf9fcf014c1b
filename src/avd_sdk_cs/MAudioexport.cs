/*
 * Streams one user's audio data out to managed code. selectUser4Export picks the user, sample rate
 * and channel count, and native code then delivers blocks through OnAudioStreamOut. That method
 * copies each block into a byte array before raising onAudioStreamOut, and stopExport ends the
 * stream. The instance registers with its room under Type.audioexport, and the finalizer stops an
 * active export before releasing the native handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class MAudioexport : MModule
    {
        public delegate void D_OnAudioStreamOut(String userId, UInt64 timestamp_ns, Int32 sampleRate, Int32 channels, byte[] data, uint len);
        public event D_OnAudioStreamOut onAudioStreamOut;

        /// <summary>
        /// Keeps the callback delegate reachable while this object lives, since native code calls
        /// through it.
        /// </summary>
        Audioexport_Callback apiCB;
        public MAudioexport(Room room)
            :base(room, Type.audioexport)
        {
            apiCB.audioStreamOut = OnAudioStreamOut;
            CApi.avd_Audioexport_init(room.getHandle(), ref apiCB, ref handle);
            Trace.WriteLine(string.Format("MAudioexport handle：{0}", handle));
        }


        ~MAudioexport()
        {
            Trace.WriteLine(string.Format("~MAudioexport handle：{0}", handle));
            // Ordering stop before uninit means the export ends while the native module still
            // exists; the zero check keeps stopExport, which runs checkStatus, off a module that
            // never got a handle.
            if (handle != 0)
            {
                stopExport();
            }
            clearNative();
        }


        public override void clearNative()
        {
            Trace.WriteLine(string.Format("MAudioexport clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_Audioexport_uninit(handle);
            }
            base.clearNative();
        }


        public static MAudioexport getAudioexport(Room room)
        {
            return (MAudioexport)room.getModule(Type.audioexport);
        }

        /// <summary>
        /// 选择导出音频数据的用户
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="freq"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public int selectUser4Export(String userId, Int32 freq, Int32 channels)
        {
            checkStatus();
            // freq and channels are requested here; each delivered block reports its own
            // sampleRate and channels.
            return CApi.avd_Audioexport_selectUser4Export(handle, userId, freq, channels);
        }

        /// <summary>
        /// 停止音频数据导出
        /// </summary>
        public int stopExport()
        {
            Trace.WriteLine(string.Format("MAudioexport stopExport handle：{0}", handle));
            checkStatus();
            return CApi.avd_Audioexport_stopExport(handle);
        }

        private void OnAudioStreamOut(int handle, string userId, UInt64 timestamp_ns, Int32 sampleRate, Int32 channels, IntPtr data, uint len)
        {
            if (onAudioStreamOut != null)
            {
                // Copies len bytes from the native pointer into a new managed array, so handlers
                // hold data independent of the native buffer once the callback returns; no copy is
                // made when nobody is subscribed.
                byte[] outByte = new byte[len];

                Marshal.Copy(data, outByte, 0, (int)len);
                onAudioStreamOut(userId, timestamp_ns, sampleRate, channels, outByte, len);
            }
        }
    }

}
