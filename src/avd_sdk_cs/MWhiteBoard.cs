/*
 * Wraps a native whiteboard module for one room: the constructor registers managed callbacks with
 * the native layer and receives a module handle, and each operation forwards that handle plus a
 * board id to a CApi function and returns the native integer result. Board descriptions cross the
 * boundary through two converters: outgoing Whiteboard objects are packed into fixed-size,
 * zero-terminated UTF-8 byte arrays inside a TWhiteboard, and incoming TWhiteboard structs from
 * list queries or callbacks are unpacked back into Whiteboard objects. Native notifications arrive
 * in the private On* handlers, which convert board data where present and raise the matching
 * public events. The handle is released by clearNative, called directly or from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using dorritix.avd.imp;

namespace dorritix.avd
{
   public class MWhiteBoard : MModule
    {
        /// <summary>
        /// Holds the delegates handed to the native layer; keeping them in an instance field keeps
        /// them reachable for as long as this object lives, so native code can still call them
        /// after the constructor returns.
        /// </summary>
        private imp.MWhiteBoard_Callback apiCB = new imp.MWhiteBoard_Callback();
        /// <summary>
        /// In every event below, the first argument is the handle the native layer passed to the
        /// callback, forwarded unchanged.
        /// </summary>
        public delegate void D_onCreateBoardNotify(int handle, Whiteboard board);
        public event D_onCreateBoardNotify onCreateBoardNotify;
        public delegate void D_onRemoveBoardNotify(int handle, string bid);
        public event D_onRemoveBoardNotify onRemoveBoardNotify;
        public delegate void D_onUpdateBoardNotify(int handle, Whiteboard board);
        public event D_onUpdateBoardNotify onUpdateBoardNotify;
        public delegate void D_onShareBoardNotify(int handle, Whiteboard board);
        public event D_onShareBoardNotify onShareBoardNotify;
        public delegate void D_onCloseBoardNotify(int handle, string bid);
        public event D_onCloseBoardNotify onCloseBoardNotify;
        public delegate void D_onSaveBmpNotify(int handle, int ret, string filename);
        public event D_onSaveBmpNotify  onSaveBmpNotify;
        public delegate void D_onSetBackgroundResult(int handle,string bid ,int ret,string filename);
        public event D_onSetBackgroundResult onSetBackgroundResult;
        public MWhiteBoard(Room room): base(room, Type.whiteboard)
        {

            // Each native callback slot is bound to a private handler of this instance before
            // init, so the struct is complete when it is handed to the native init call.
            apiCB.onCloseBoardNotify = new imp.imp_onCloseBoardNotify(OnCloseBoardNotify);
            apiCB.onCreateBoardNotif = new imp.imp_onCreateBoardNotify(OnCreateBoardNotify);
            apiCB.onRemoveBoardNotify = new imp.imp_onRemoveBoardNotify(OnRemoveBoardNotify);
            apiCB.onSaveBmpNotify = new imp.imp_onSaveBmpNotify(OnSaveBmpNotify);
            apiCB.onShareBoardNotify = new imp.imp_onShareBoardNotify(OnShareBoardNotify);
            apiCB.onUpdateBoardNotify = new imp.imp_onUpdateBoardNotify(OnUpdateBoardNotify);
            apiCB.onSetBackgroundResult = new imp.imp_onSetBackgroundResult(OnSetBackgroundResult);
            // The native init writes the module handle into this.handle through the ref argument;
            // a handle of 0 is what clearNative and the list queries treat as not initialized.
            imp.CApi.avd_whitebord_init(room.getHandle(), ref apiCB, ref this.handle);
            Trace.WriteLine(string.Format("MWhiteboard handle：{0}",handle));
        }
        ~MWhiteBoard()
        {
            // The finalizer also releases the native module, covering objects that are collected
            // without an explicit clearNative call.
            clearNative();
            Trace.WriteLine(string.Format("~MWhiteBoard handle：{0}", handle));
        }
        /// <summary>
        /// 获取Whiteboard当前句柄
        /// </summary>
        /// <returns></returns>
        public int getWhiteboardHandle()
        {
            return  this.handle;
        }
        /// <summary>
        /// 模块 dispose前清理本地占用资源
        /// </summary>
        public override void clearNative()
        {
            Trace.WriteLine(string.Format("MWhiteBoard clearNative handle：{0}",handle));
            // Uninit runs only for a nonzero handle; the base class cleanup follows in either
            // case.
            if(this.handle!=0)
            {
                imp.CApi.avd_whitebord_uninit(this.handle);
            }
            base.clearNative();
        }
        /// <summary>
        /// 获取白板模块
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static MWhiteBoard getWhiteboard(Room room)
        {
            // Looks the module up in the room by type and casts it; a module object of another
            // class raises InvalidCastException, while null passes through as null.
            return (MWhiteBoard)room.getModule(Type.whiteboard);
        }
        /// <summary>
        /// 创建白板
        /// </summary>
        /// <param name="wb"></param>
        /// <returns></returns>
        public int createBoard(Whiteboard wb)
        {
            checkStatus();
            TWhiteboard cwb = new TWhiteboard();
            // Init is called on the fresh struct before its fields are filled from wb.
            cwb.Init();
            convertWhiteboard2C(wb, ref cwb);
            // The packed struct is passed by reference, and the native return code goes back to
            // the caller unchanged.
            return imp.CApi.avd_createBoard(this.handle,ref cwb);
        }
        /// <summary>
        /// 共享白板
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int shareBoard(string id)
        {
            checkStatus();
            // Like removeBoard and closeBoard below, this forwards the id after checkStatus and
            // returns the native code as is.
            return imp.CApi.avd_shareBoard(this.handle, id);
        }
        /// <summary>
        /// 删除白板
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int removeBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_removeBoard(this.handle, id);
        }
        /// <summary>
        /// 关闭白板
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int closeBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_closeBoard(this.handle, id);
        }
        /// <summary>
        /// 更新白板属性
        /// </summary>
        /// <param name="id"></param>
        /// <param name="wb"></param>
        /// <returns></returns>
        public int updateBoard(string id, Whiteboard wb)
        {
            checkStatus();
            TWhiteboard cwb = new TWhiteboard();
            cwb.Init();
            convertWhiteboard2C(wb, ref cwb);
            // Unlike createBoard, the packed struct goes to the native update by value, together
            // with the id of the board to change.
            return imp.CApi.avd_updateBoard(this.handle, id,cwb);
        }
        /// <summary>
        /// 设置白板背景图片
        /// </summary>
        /// <param name="id"></param>
        /// <param name="filepathname"></param>
        /// <returns></returns>
        public int setBackground(string id, string filepathname, int timeout = 5000)
        {
            checkStatus();
            // A null or empty id or file path returns -1 without a native call; timeout defaults
            // to 5000 and is passed through unchanged.
            if (String.IsNullOrEmpty(id) || (String.IsNullOrEmpty(filepathname))) return -1;
            return imp.CApi.avd_setBackground(this.handle, id, filepathname,timeout);
        }

        /// <summary>
        /// Color overload: the four channel values go to the native call as char values, with no
        /// range check here.
        /// </summary>
        public int setBackground(string id, char r, char g, char b, char a)
        {
            checkStatus();
            return imp.CApi.avd_setBackground(this.handle, id, r, g, b, a);
        }
        /// <summary>
        /// 设置白板每一个标注的宽度
        /// </summary>
        /// <param name="id"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public int setWidth(string id, int width)
        {
            checkStatus();
            return imp.CApi.avd_setWidth(this.handle, id, width);
        }
        /// <summary>
        /// 设置白板每一个标注的高度
        /// </summary>
        /// <param name="id"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public int setHeight(string id, int height)
        {
            checkStatus();
            return imp.CApi.avd_setHeight(this.handle, id, height);
        }
        /// <summary>
        /// 关联白板
        /// </summary>
        /// <param name="id"></param>
        /// <param name="winid"></param>
        /// <returns></returns>
        public int attachBoard(string id, UInt32 winid)
        {
            checkStatus();
            // winid is passed to the native layer as a 32-bit unsigned window id alongside the
            // board id.
            return imp.CApi.avd_attachBoard(this.handle, id, winid);
        }
        /// <summary>
        /// 解除关联白板
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int detachBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_detachBoard(this.handle, id);
        }
        /// <summary>
        /// Utf8编码bytes 转string
        /// </summary>
        /// <param name="utf8String"></param>
        /// <returns></returns>
        public static string GetDefaultString(byte[] utf8String)
        {
            // Finds the first zero byte and decodes only the bytes before it; with no zero byte
            // the whole array is decoded. For {0x61, 0x62, 0, 0x63} the result is "ab".
            int len = Array.IndexOf(utf8String, (byte)0);
            return System.Text.Encoding.UTF8.GetString(utf8String, 0, len < 0 ? utf8String.Length : len);
        }
        /// <summary>
        /// 取得utf8字符串需要的内存（字节）
        /// </summary>
        /// <param name="str"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static byte[] GetUtf8Bytes(string str, int max)
        {
            // A nonpositive max is logged and yields a single zero byte, which reads back as an
            // empty zero-terminated string.
            if (max <= 0 )
            {
                Trace.WriteLine(String.Format("GetUtf8Bytes erro ,max = {0}",max));
                return new byte[1];
            }
             
            // Null or empty input yields max zero bytes.
            if (!string.IsNullOrEmpty(str))
            {
                byte[] buffer = new byte[max];
                byte[] srcBuffer = System.Text.Encoding.UTF8.GetBytes(str);
                // If the encoded text is shorter than max it is copied whole and the rest stays
                // zero; otherwise at most max-1 bytes are copied so the last byte stays 0 as a
                // terminator. The loop after this steps back over UTF-8 continuation bytes
                // (10xxxxxx) so a multi-byte character is never split: with max = 4 and "a€" (61
                // E2 82 AC), copylen starts at 3, steps back past AC and 82 to 1, and only "a" is
                // copied.
                int copylen = buffer.Length > srcBuffer.Length ? srcBuffer.Length : buffer.Length - 1;
                while (copylen > 0 && copylen < srcBuffer.Length && (srcBuffer[copylen] & 0xC0) == 0x80) copylen--;
                Array.Copy(srcBuffer, buffer, copylen);
                return buffer;
            }
            else
                return new byte[max];
        }
        /// <summary>
        /// 白板属性，C#的白板对象转C白板对象
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="cwb"></param>
        public void convertWhiteboard2C(Whiteboard wb, ref TWhiteboard cwb)
        {
            // Board id, title, description and background file name are capped at 128 bytes
            // including the terminator, the owner id at Utils.Max_UserId; longer text is cut at a
            // character boundary by GetUtf8Bytes.
            cwb.boardId = GetUtf8Bytes(wb.boardId,128);
            cwb.ownId = GetUtf8Bytes(wb.ownId,Utils.Max_UserId);
            cwb.title = GetUtf8Bytes(wb.title,128);
            cwb.description = GetUtf8Bytes(wb.description,128);
            cwb.filenamebkg = GetUtf8Bytes(wb.filenamebkg,128);
            cwb.displayheight = wb.displayheight;
            cwb.displaywidth = wb.displaywidth;
            cwb.height = wb.height;
            cwb.width = wb.width;
            cwb.wndid = wb.wndid;
            cwb.parentid = wb.parentid;
            // Booleans become 1 or 0 bytes for the native struct.
            cwb.toolbar = Convert.ToByte(wb.toolbar);
            cwb.usetoolbarimg = Convert.ToByte(wb.usetoolbarimg);
            cwb.clr.setColor(wb.clr.r, wb.clr.g, wb.clr.b, wb.clr.a);
        }
        /// <summary>
        /// 白板属性，C白板对象转C#白板对象
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="cwb"></param>
        public void convertWhiteboard2Csharp(TWhiteboard cwb, ref Whiteboard wb)
        {
            // Each text field is decoded up to its first zero byte.
            wb.boardId = GetDefaultString(cwb.boardId);
            wb.ownId = GetDefaultString(cwb.ownId);
            wb.title = GetDefaultString(cwb.title);
            wb.description = GetDefaultString(cwb.description);
            wb.filenamebkg = GetDefaultString(cwb.filenamebkg);
            wb.displayheight = cwb.displayheight;
            wb.displaywidth = cwb.displaywidth;
            wb.height = cwb.height;
            wb.width = cwb.width;
            wb.wndid = cwb.wndid;
            wb.parentid = cwb.parentid;
            // Any nonzero byte maps to true.
            wb.toolbar = Convert.ToBoolean(cwb.toolbar);
            wb.usetoolbarimg = Convert.ToBoolean(cwb.usetoolbarimg);
            wb.clr.setColor(cwb.clr.r, cwb.clr.g, cwb.clr.b, cwb.clr.a);
        }
        /// <summary>
        /// 获取白板列表
        /// </summary>
        /// <returns></returns>
        public List<Whiteboard> getWhiteBoards()
        {
            checkStatus();
            List<Whiteboard> result = new List<Whiteboard>();
            // This check follows checkStatus and throws when no native handle was obtained.
            if (this.handle == 0)
                throw new Exception("视频模块尚未初始化");
            UInt32 count = imp.CApi.avd_getWhiteBoardCount(this.handle);
            if (count == 0)
                return result;
            else
            {
                // Boards are fetched by index from 0 to count-1, each into a fresh struct, and
                // added to the list in that index order.
                for (UInt32 i = 0; i < count; ++i)
                {
                    TWhiteboard cwb = new TWhiteboard();
                    Whiteboard wb=new Whiteboard();
                    imp.CApi.avd_getWhiteBoard(this.handle, i, ref cwb);
                    convertWhiteboard2Csharp(cwb, ref wb);
                    result.Add(wb);
                }
                return result;
            }
        }
        /// <summary>
        /// 获取共享白板列表
        /// </summary>
        /// <returns></returns>
        public List<Whiteboard> getSharedWhiteBoards()
        {
            checkStatus();
            List<Whiteboard> result = new List<Whiteboard>();
            if (this.handle == 0)
                throw new Exception("视频模块尚未初始化");
            // Same pattern as getWhiteBoards, but counting and fetching only the shared boards.
            UInt32 count = imp.CApi.avd_getSharedWhiteCount(this.handle);
            if (count == 0)
                return result;
            else
            {
                for (UInt32 i = 0; i < count; ++i)
                {
                    TWhiteboard cwb = new TWhiteboard();
                    Whiteboard wb = new Whiteboard();
                    imp.CApi.avd_getSharedWhiteBoard(this.handle, i, ref cwb);
                    convertWhiteboard2Csharp(cwb, ref wb);
                    result.Add(wb);
                }
                return result;
            }
        }
        /// <summary>
        /// 重绘所有白板标注
        /// </summary>
        public void redrawallannotaiton()
        {
            // Forwards straight to the native redraw; unlike the other operations, no checkStatus
            // call precedes it.
            imp.CApi.avd_redrawall(this.handle);
        }
        /// <summary>
        /// Each native callback handler raises its public event only when it has a subscriber; a
        /// null event means none is attached.
        /// </summary>
        void OnCloseBoardNotify(int handle, string bid)
        {
            if (onCloseBoardNotify != null)
                onCloseBoardNotify(handle,bid);
        }
        void OnCreateBoardNotify(int handle, TWhiteboard board)
        {
            // The native struct is converted before the subscriber check, so the conversion runs
            // even with no subscriber; the share and update handlers follow the same order.
            Whiteboard wb = new Whiteboard();
            convertWhiteboard2Csharp(board, ref wb);
            if (onCreateBoardNotify != null)
                onCreateBoardNotify(handle, wb);
        }
        void OnRemoveBoardNotify(int handle, string bid)
        {
            if (onRemoveBoardNotify != null)
                onRemoveBoardNotify(handle, bid);
        }
        void OnSaveBmpNotify(int handle, int ret, string filename)
        {
            if (onSaveBmpNotify != null)
                onSaveBmpNotify(handle, ret, filename);
        }
        void OnShareBoardNotify(int handle, TWhiteboard board)
        {
            Whiteboard wb = new Whiteboard();
            convertWhiteboard2Csharp(board, ref wb);
            if (onShareBoardNotify != null)
                onShareBoardNotify(handle, wb);
        }
        void OnUpdateBoardNotify(int handle, TWhiteboard board)
        {
            Whiteboard wb = new Whiteboard();
            convertWhiteboard2Csharp(board, ref wb);
            if (onUpdateBoardNotify != null)
                onUpdateBoardNotify(handle, wb);
        }
        /// <summary>
        /// The native msg argument is not forwarded; subscribers receive the handle, board id,
        /// result code and file name.
        /// </summary>
        void OnSetBackgroundResult(int handle, string bid,int ret,string msg,string filename)
        {
            if (onSetBackgroundResult != null)
                onSetBackgroundResult(handle, bid,ret, filename);
        }
    }
}
