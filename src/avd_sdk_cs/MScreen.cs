/*
 * Bridges the room's native screen-sharing module and .NET events. The constructor fills every
 * apiCB delegate field with a private handler and then passes the struct by ref to
 * avd_screen_init, which writes the module handle. When native code calls back, the On* handlers
 * drop the leading handle argument. They convert any CScreenWindow into a ScreenWindow through
 * MVideo and raise the matching public event only when it has subscribers. Outgoing calls go
 * through checkStatus and return the native code directly. The three listing queries read a count
 * first and then fetch each window by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorritix.avd.imp;
using System.Diagnostics;

namespace dorritix.avd
{
    public class MScreen : MModule
        {
            public delegate void D_onScreenStatusNotify( DeviceStatus status,string fromId);
            public delegate void D_onScreenDataNotify( int level,String description,String fromId);
            public delegate void D_onPublishScreenNotify(ref ScreenWindow from);
            public delegate void D_onUnpublishScreenNotify(ref ScreenWindow from);
            public delegate void D_onPublishLocalResult(int result,string deviceId);
            public delegate void D_onUnpublishLocalResult(int result, string deviceId);
            public delegate void D_onSubscribeResult(int result,string deviceId);
            public delegate void D_onUnsubscribeResult(int result, string deviceId);

            public event D_onScreenStatusNotify onScreenStatusNotify;
            public event D_onScreenDataNotify onScreenDataNotify;
            public event D_onPublishScreenNotify onPublishScreenNotify;
            public event D_onUnpublishScreenNotify onUnpublishScreenNotify;
            public event D_onPublishLocalResult onPublishLocalResult;
            public event D_onUnpublishLocalResult onUnpublishLocalResult;
            public event D_onSubscribeResult onSubscribeResult;
            public event D_onUnsubscribeResult onUnsubscribeResult;

        /// <summary>
        /// As a field, the struct keeps its delegate objects referenced for as long as this
        /// instance is alive.
        /// </summary>
        private AVDScreen_Callback apiCB;
        public MScreen(Room room) : base(room, Type.screen)
        {
            // Every field is assigned before avd_screen_init so that the struct passed by ref
            // already carries all eight handlers.
            apiCB.onScreenStatusNotify = new imp_onScreenStatusNotify(OnScreenStatusNotify);
            apiCB.onScreenDataNotify = new imp_onScreenDataNotify(OnScreenDataNotify);
            apiCB.onPublishScreenNotify = new imp_onPublishScreenNotify(OnPublishScreenNotify);
            apiCB.onUnpublishScreenNotify = new imp_onUnpublishScreenNotify(OnUnpublishScreenNotify);
            // The native publish and unpublish result callbacks feed the managed events named
            // onPublishLocalResult and onUnpublishLocalResult.
            apiCB.onPublishScreenResult = new imp_onPublishScreenResult(OnPublishLocalResult);
            apiCB.onUnpublishScreenResult = new imp_onUnpublishScreenResult(OnUnpublishLocalResult);

            apiCB.onSubscribeResult= new imp_onSubscribeResult(OnSubscribeResult);
            apiCB.onUnsubscribeResult= new imp_onUnsubscribeResult(OnUnsubscribeResult);
            CApi.avd_screen_init(room.getHandle(), ref apiCB, ref handle);

            Trace.WriteLine(String.Format("MScreen handle：{0}", handle));
        }
        ~MScreen()
        {
            clearNative();
            Trace.WriteLine(String.Format("~MScreen handle：{0}", handle));

        }

        public override void clearNative()
        {
            Trace.WriteLine(String.Format("MScreen clearNative handle：{0}", handle));
            // Skips the native release when handle is 0, for example when init wrote no handle.
            if (handle != 0)
            {
                CApi.avd_screen_uninit(handle);
            }
            base.clearNative();
        }

        public static MScreen getScreen(Room room)
        {
            return (MScreen)room.getModule(Type.screen);
        }

        public int publishScreenAsync(ScreenWindow win)
        {
            checkStatus();
            CScreenWindow cwin = new CScreenWindow();
            // The managed window is converted into the native struct layout before it is passed by
            // ref.
            MVideo.converCScreenWindowFromSCrrenWnd(ref cwin, win);
            // The return value is only the immediate native code. The native publish-result
            // callback is wired to onPublishLocalResult.
            return CApi.avd_screen_publishScreen(handle, ref cwin);
        }

        public int unpublishScreenAsync()
        {
            checkStatus();
            return CApi.avd_screen_unpublishScreen(handle);
        }

        public int swithToScreen(string winId)
        {
            checkStatus();

            return CApi.avd_screen_swithToScreen(handle, winId);
        }

        public int subscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_screen_subscribe(handle, deviceid);
        }

        public int unsubscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_screen_unsubscribe(handle, deviceid);
        }

        public List<ScreenWindow> getPublishedScreens()
        {
            checkStatus();
            List<ScreenWindow> list = new List<ScreenWindow>();
            // count is an int compared with a uint index, so both are widened to long. A negative
            // count therefore also yields an empty list. For example, count 3 fetches indices 0, 1
            // and 2, and each index gets a fresh CScreenWindow that is converted and appended.
            int count = CApi.avd_screen_getPublishedScreenCount(handle);
            if (count > 0)
            {
                for (uint i = 0; i < count; i++)
                {
                    ScreenWindow win = new ScreenWindow();
                    CScreenWindow cwin = new CScreenWindow();
                    CApi.avd_screen_getPublishedScreen(handle, i, ref cwin);
                    MVideo.converCScreenWindowToSCrrenWnd(cwin, ref win);
                    list.Add(win);
                }
            }
            return list;
        }

        public List<ScreenWindow> getSubsrcibedScreens()
        {
            checkStatus();
            List<ScreenWindow> list = new List<ScreenWindow>();
            // Follows the same count-then-index pattern as getPublishedScreens, using the
            // subscribed-screen queries.
            int count = CApi.avd_screen_getSubscribedScreenCount(handle);

            if (count > 0)
            {
                for (uint i = 0; i < count; i++)
                {
                    ScreenWindow win = new ScreenWindow();
                    CScreenWindow cwin = new CScreenWindow();
                    CApi.avd_screen_getSubscribedScreen(handle, i, ref cwin);
                    MVideo.converCScreenWindowToSCrrenWnd(cwin, ref win);
                    list.Add(win);
                }
            }
            return list;
        }

        public int attachRender(string deviceid, VideoRender render)
        {

            // The null test comes before checkStatus, so a null render returns Err_Null_Pointer
            // whatever the module state.
            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }

            checkStatus();

            // Native code receives the render's own native handle, not the managed object.
            return CApi.avd_screen_attachRender(handle, deviceid, render.nativeHandle());
        }

        public int detachRender(VideoRender render)
        {

            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }

            checkStatus();

            // The render is matched by its native handle. detachRenderWithDeviceId matches by
            // device id instead.
            return CApi.avd_screen_detachRender(handle, render.nativeHandle());
        }

        public int detachRenderWithDeviceId(string deviceId)
        {
            checkStatus();
            return CApi.avd_screen_detachRenderWithDeviceId(handle, deviceId);
        }

        public List<ScreenWindow> getScreenWindow()
        {
            checkStatus();
            List<ScreenWindow> list = new List<ScreenWindow>();
            // count is unsigned here, so 0 is the only empty case.
            uint count = CApi.avd_screen_getScreenWindowCount(handle);
            if (count == 0)
            {
                return list;
            }
            else
            {
                for (uint i = 0; i < count; i++)
                {
                    ScreenWindow win = new ScreenWindow();
                    CScreenWindow cwin = new CScreenWindow();
                    CApi.avd_screen_getScreenWindow(handle, i, ref cwin);
                    MVideo.converCScreenWindowToSCrrenWnd(cwin, ref win);
                    list.Add(win);
                }
            }
            return list;
        }

        public int startAnnotation(string screenId)
        {
            checkStatus();

            return CApi.avd_screen_startAnnotation(handle, screenId);
        }

        public int stopAnnotation(string screenId)
        {
            checkStatus();

            return CApi.avd_screen_stopAnnotation(handle, screenId);
        }

        public int startOtherAnnotation(string screenId, VideoRender renderHandle)
        {
            // As with attachRender, a null render returns an error code before the status check
            // runs.
            if (renderHandle == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }
            checkStatus();

            return CApi.avd_screen_startOtherAnnotation(handle, screenId, renderHandle.nativeHandle());
        }

        public int setAnnotationBarPosition(int x, int y)
        {
            checkStatus();

            return CApi.avd_screen_setAnnotationBarPosition(handle, x, y);
        }


        /// <summary>
        /// The native handle parameter shadows the field and is not forwarded to subscribers.
        /// </summary>
        private void OnScreenStatusNotify(int handle, DeviceStatus status, string fromId)
        {
            if (onScreenStatusNotify != null) onScreenStatusNotify(status, fromId);
        }
        private void OnScreenDataNotify(int handle, int level, string description, string fromId)
        {
            if (onScreenDataNotify != null) onScreenDataNotify(level, description, fromId);
        }
        private void OnPublishScreenNotify(int handle, ref CScreenWindow from)
        {
            // The native struct is converted only when someone has subscribed. Subscribers receive
            // the converted local window by ref.
            if (onPublishScreenNotify != null)
            {
                ScreenWindow win = new ScreenWindow();
                MVideo.converCScreenWindowToSCrrenWnd(from, ref win);
                onPublishScreenNotify(ref win);
            }
        }
        private void OnUnpublishScreenNotify(int handle, ref CScreenWindow from)
        {
            if (onUnpublishScreenNotify != null)
            {
                ScreenWindow win = new ScreenWindow();
                MVideo.converCScreenWindowToSCrrenWnd(from, ref win);
                onUnpublishScreenNotify(ref win);
            }
        }

        private void OnPublishLocalResult(int handle, int result, string deviceId)
        {
            if (onPublishLocalResult != null) onPublishLocalResult(result, deviceId);
        }

        private void OnUnpublishLocalResult(int handle, int result,string deviceId)
        {
            if (onUnpublishLocalResult != null) onUnpublishLocalResult(result, deviceId);
        }

        private void OnSubscribeResult(int handle, int result, string deviceId)
        {
            if (onSubscribeResult != null) onSubscribeResult(result, deviceId);
        }

        private void OnUnsubscribeResult(int handle, int result, string deviceId)
        {
            if (onUnsubscribeResult != null) onUnsubscribeResult(result, deviceId);
        }
    }
 }
