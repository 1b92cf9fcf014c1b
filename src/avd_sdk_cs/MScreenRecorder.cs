/*
 * Wraps one native screen recorder whose handle the constructor obtains. Each setter and the
 * start, stop, pause and restore calls check the handle, write a trace line and forward to the
 * matching native function, returning its status code. clearNative or the finalizer destroys the
 * native object once and zeroes the handle, after which every instance method throws. The static
 * getScreenWindows lists capturable windows through an unmanaged buffer and needs no instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using dorritix.avd.imp;

namespace dorritix.avd
{
    public class MScreenRecorder
    {
        protected int handle = 0;

        protected void checkStatus()
        {
            if (handle == 0)
                throw new System.Exception("MScreenRecorder 尚未初始化");
        }

        /// <summary>
        /// avd_screenrecorder_create fills handle through its out parameter; if it leaves 0, the
        /// object still exists but every later instance call fails in checkStatus.
        /// </summary>
        public MScreenRecorder()
        {
            if (handle == 0)
            {
                CApi.avd_screenrecorder_create(out handle);
            }

            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder handle：{0}", handle));
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object and releases the native recorder if
        /// clearNative was not called first.
        /// </summary>
        ~MScreenRecorder()
        {
            clearNative();
            System.Diagnostics.Trace.WriteLine(string.Format("~MScreenRecorder handle：{0}", handle));
        }

        /// <summary>
        /// Can be called more than once: the native destroy runs only while handle is nonzero, and
        /// the handle is zeroed afterwards.
        /// </summary>
        public void clearNative()
        {
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_screenrecorder_destroy(handle);
            }
            handle = 0;
        }

        public int setRecorderFile(string filename)
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder filename：{0}", filename));
            return CApi.avd_screenrecorder_setRecorderFile(handle, filename);
        }

        public int setVideoFps(uint fps)
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder fps：{0}", fps));
            return CApi.avd_screenrecorder_setVideoFps(handle, fps);
        }

        public int setVideoBitRate(uint bitRate)
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder bitRate：{0}", bitRate));
            return CApi.avd_screenrecorder_setVideoBitRate(handle, bitRate);
        }

        public int setVideoResolution(uint width, uint height)
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder bitRate：{0}{1}", width, height));
            return CApi.avd_screenrecorder_setVideoResolution(handle, width, height);
        }

        public int setRecordedAudio(AudioRecordedType recordedAudio)
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder bitRate：{0}", recordedAudio));
            return CApi.avd_screenrecorder_setRecordedAudio(handle, recordedAudio);
        }

        /// <summary>
        /// The managed ScreenWindow is copied into a fresh CScreenWindow by MVideo's converter, and
        /// that struct is passed by reference to the native call.
        /// </summary>
        public int setRecordedScreen(ScreenWindow win)
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder setRecordedScreen"));
            CScreenWindow cw = new CScreenWindow();
            MVideo.converCScreenWindowFromSCrrenWnd(ref cw, win);
            return CApi.avd_screenrecorder_setRecordedScreen(handle, ref cw);
        }

        public int startScreenRecord()
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder startScreenRecord"));
            return CApi.avd_screenrecorder_startScreenRecord(handle);
        }

        public int stopScreenRecord()
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder stopScreenRecord"));
            return CApi.avd_screenrecorder_stopScreenRecord(handle);
        }

        public int pauseScreenRecord()
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder pauseScreenRecord"));
            return CApi.avd_screenrecorder_pauseScreenRecord(handle);
        }

        public int restoreScreenRecord()
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder restoreScreenRecord"));
            return CApi.avd_screenrecorder_restoreScreenRecord(handle);
        }
        public bool isStarted()
        {
            checkStatus();
            System.Diagnostics.Trace.WriteLine(string.Format("MScreenRecorder isStarted"));
            return CApi.avd_screenrecorder_isStarted(handle);
        }

        public static List<ScreenWindow> getScreenWindows()
        {
            int size = 0;
            List<ScreenWindow> windows = new List<ScreenWindow>();
            // The native function takes a pointer to a pointer: wins[0] holds the address of a
            // buffer sized for 100 CScreenWindow structs, and that address is copied into the
            // pointer-sized block pWins.
            IntPtr[] wins = { IntPtr.Zero};
            int cswSize = Marshal.SizeOf(typeof(CScreenWindow));
            wins[0] = Marshal.AllocHGlobal(cswSize * 100);
            IntPtr pWins = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            Marshal.Copy(wins, 0, pWins, 1);
            CApi.avd_getScreenWindows(out size, pWins);

            // The buffer has room for 100 entries, so a larger reported count is cut down; a
            // report of 130 reads only the first 100, and a count of 0 gives an empty list.
            if (100 < size)
                size = 100;

            for (int i = 0; i < size; i++)
            {
                // Entry i starts i * cswSize bytes after the buffer start; with a struct size of
                // S, entry 2 is read at base + 2S.
                CScreenWindow cw = (CScreenWindow)Marshal.PtrToStructure(wins[0] + i * cswSize, typeof(CScreenWindow));
                ScreenWindow sw = new ScreenWindow();
                MVideo.converCScreenWindowToSCrrenWnd(cw, ref sw);
                windows.Add(sw);
            }

            // Both unmanaged blocks are freed only after every entry has been converted into a
            // managed ScreenWindow, so the returned list does not refer to them.
            Marshal.FreeHGlobal(wins[0]);
            Marshal.FreeHGlobal(pWins);
            return windows;
        }
    }
}
