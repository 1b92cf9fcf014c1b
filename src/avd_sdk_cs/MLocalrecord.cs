/*
 * Wraps the room's native local-recording module. The constructor gets a native handle from
 * avd_localrecord_init using the room's handle. Each public recorder method calls checkStatus
 * first, then passes that handle and its arguments to the matching CApi function and returns the
 * native integer unchanged. Recorders are addressed by the recorderId string, so the id given at
 * creation is the key for later select and stop calls. clearNative, which the finalizer also runs,
 * releases the handle only when it is nonzero and then hands over to the base module.
 */
using System;
using System.Collections.Generic;
using dorritix.avd.imp;
using System.Diagnostics;

namespace dorritix.avd
{
    public class MLocalrecord:MModule
    {
        /// <summary>
        /// Its two stream-out fields are filled in createRecorderWithStreamOut with delegates to
        /// this class's trace-only handlers.
        /// </summary>
        private AVDmlocalrecord_Callback apiCB;
        //调用者的回调交给了native，在此保持引用，免被回收
        private Dictionary<string, AVDmlocalrecord_Callback> streamOutCBs = new Dictionary<string, AVDmlocalrecord_Callback>();

        public MLocalrecord(Room room) : base(room, Type.localrecord)
        {
            CApi.avd_localrecord_init(room.getHandle(), ref handle);
            Trace.WriteLine(String.Format("MLocalrecord rchandle：{0}", handle));
        }
        ~MLocalrecord()
        {
            clearNative();
            Trace.WriteLine(String.Format("~MLocalrecord rchandle：{0}", handle));
        }

        /// <summary>
        /// A null result from getModule passes through the cast as null. A module of another type
        /// stored under localrecord makes the cast throw InvalidCastException.
        /// </summary>
        public static MLocalrecord getMlocalRecoard(Room room)
        {
            return (MLocalrecord)room.getModule(Type.localrecord);
        }

        public override void clearNative()
        {
            Trace.WriteLine(String.Format("MLocalrecord clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_localrecord_uninit(handle);
            }

            base.clearNative();
        }

        public int createRecorder(String filePath, String recorderId, ref int len, Boolean continueDecode)
        {
            checkStatus();
            // len is passed by ref, so the native call can write a value back to the caller. The
            // final argument is always true here.
            return CApi.avd_localrecord_createRecorder(handle, filePath, recorderId, ref len, continueDecode,true);
        }

        /// <summary>
        /// Here len is a value parameter, so anything the native call writes into it stays inside
        /// this method.
        /// </summary>
        public int createRecorderWithStreamOut(AVDmlocalrecord_Callback cb, string recorderId, int len, Boolean continueDecode = true)
        {
            checkStatus();

            apiCB.onRecordvideoStreamOut = new imp_record_videoStreamOut(onRecordvideoStreamOut);
            apiCB.onRecordaudioStreamOut = new imp_record_audioStreamOut(onRecordaudioStreamOut);
            // Indexer assignment replaces any callback already stored for the same recorderId, so
            // only the most recent one per id stays referenced.
            streamOutCBs[recorderId] = cb;
            return CApi.avd_localrecord_createRecorderWithStreamOut(handle, ref cb, recorderId, ref len, continueDecode);
        }

        public int selectVideo4Recorder(string recorderId, string deviceId)
        {
            checkStatus();
            return CApi.avd_localrecord_selectVideo4Recorder(handle, recorderId, deviceId);
        }

        public int selectAudio4Recorder(string recorderId, string userId)
        {
            checkStatus();
            return CApi.avd_localrecord_selectAudio4Recorder(handle, recorderId, userId);
        }

        public int selectAllAudio4Recorder(string recorderId)
        {
            checkStatus();
            return CApi.avd_localrecord_selectAllAudio4Recorder(handle, recorderId);
        }

        public int selectAllAudioWithoutMe4Recorder(string recorderId)
        {
            checkStatus();
            return CApi.avd_localrecord_selectAllAudioWithoutMe4Recorder(handle, recorderId);
        }

        public int stopRecorder(string recorderId)
        {
            checkStatus();
            return CApi.avd_localrecord_stopRecorder(handle, recorderId);
        }

        public int stopRecorderAll()
        {
            checkStatus();
            return CApi.avd_localrecord_stopRecorderAll(handle);
        }

        /// <summary>
        /// Writes only the recorderId to the trace output.
        /// </summary>
        private void onRecordvideoStreamOut(string recorderId, UInt64 timestamp_ns, int w, int h, Boolean isKeyFrame, Byte[] data, uint len)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("MLocalrecord record video recorderId：{0}", recorderId));
        }

        private void onRecordaudioStreamOut(string recorderId, UInt64 timestamp_ns,int sampleRate,int channels,Boolean isKeyFrame, Byte[] data, uint len)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("MLocalrecord record audio recorderId：{0}", recorderId));
        }
    }
}
