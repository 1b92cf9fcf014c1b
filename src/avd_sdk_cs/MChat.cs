/*
 * Sends and receives room text chat through a native chat module and pages through message
 * history. Outgoing text is encoded to UTF-8 bytes and sent with its byte length. Incoming
 * messages arrive as native Message structures, which converMsgStruc turns into cMessage values by
 * decoding the UTF-8 name and text. History reads share one unmanaged buffer sized for
 * once_max_item messages and grown on demand; the paging methods call the Inner readers page by
 * page until count, capped at all_max_item, is reached or a page comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// 文字聊天类
    /// </summary>
    public class MChat : MModule
    {
        public delegate void D_onPublicMessage(cMessage message);
        public event D_onPublicMessage onPublicMessage;

        public delegate void D_onPrivateMessage(cMessage message);
        public event D_onPrivateMessage onPrivateMessage;

        /// <summary>
        /// Keeps both chat callback delegates reachable while this object lives.
        /// </summary>
        AVDChat_Callback apiCB;
        /// <summary>
        /// ptArray[0] is the unmanaged block that receives Message structures; pt is an unmanaged
        /// pointer-sized cell holding that block's address, and pt is what the native history calls
        /// take.
        /// </summary>
        IntPtr[] ptArray;
        IntPtr pt;
        /// <summary>
        /// Byte size of one Message, the stride used to read entries out of the block.
        /// </summary>
        int msgSize = 0;
        /// <summary>
        /// Buffer capacity in messages and also the page size the paging methods request;
        /// reinitPtBuff can raise it.
        /// </summary>
        int once_max_item = 20;
        /// <summary>
        /// Upper limit applied to count by the paging methods.
        /// </summary>
        public int all_max_item = 1000;

        public MChat(Room room)
            :base(room, Type.chat)
        {
            apiCB.onPrivateMessage = OnPrivateMessage;
            apiCB.onPublicMessage = OnPublicMessage;
            CApi.avd_chat_init(room.getHandle(), ref apiCB, ref handle);

            // The buffer is allocated after native init; the finalizer frees it before
            // clearNative.
            initPtBuff();
            Trace.WriteLine(string.Format("MChat handle：{0}", handle));

        }


        ~MChat()
        {
            uninitPtBuff();                                       
            clearNative();
            Trace.WriteLine(string.Format("~MChat handle：{0}", handle));

        }

        public override void clearNative()
        {
            Trace.WriteLine(string.Format("MChat clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_chat_uninit(handle);
            }
            base.clearNative();
        }

        public static MChat getChat(Room room)
        {
            return (MChat)room.getModule(Type.chat);
        }

        /// <summary>
        /// 发大群聊消息
        /// </summary>
        public int sendPublicMessage(String message)
        {
            checkStatus();

            // Encodes through Utils.StrToUtf8ByteArray with Utils.Max_Message as its limit
            // argument; the byte count, not the character count, is what gets sent.
            byte[] utf8String = Utils.StrToUtf8ByteArray(message, Utils.Max_Message,false);
            return CApi.avd_chat_sendPublicMessage(handle, utf8String, (uint)utf8String.Length);
        }

        /// <summary>
        /// 发送私聊消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="toId">目标participant id</param>
        public int sendPrivateMessage(String message, String toId)
        {
            checkStatus();

            byte[] utf8String = Utils.StrToUtf8ByteArray(message, Utils.Max_Message,false);
            return CApi.avd_chat_sendPrivateMessage(handle, utf8String, (uint)utf8String.Length, toId);
        }

        public void converMsgStruc(Message msg, ref cMessage cmsg)
        {
            cmsg.timestamp = msg.timestamp;
            cmsg.fromId = msg.fromId;
            // Name and text come in as byte arrays; after UTF-8 decoding every NUL character is
            // removed, so padding never reaches handlers.
            cmsg.fromName = GetDefaultString(msg.fromName).Replace("\0", "");
            cmsg.message = GetDefaultString(msg.message).Replace("\0", "");
        }

        private void initPtBuff()
        {
            ptArray = new IntPtr[1];
            msgSize = Marshal.SizeOf(typeof(Message));
            // One block of msgSize * once_max_item bytes holds a whole page; with the default of
            // 20 it fits 20 Message structures.
            ptArray[0] = Marshal.AllocHGlobal(msgSize * once_max_item);
            pt = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            // Writes the block's address into the pt cell.
            Marshal.Copy(ptArray, 0, pt, 1);
        }

        private void reinitPtBuff(int max_size)
        {
            // The buffer only grows: a request at or below capacity reuses it, while a larger one
            // frees both blocks and reallocates at the new size, which also raises the page size
            // of later paging calls.
            if (max_size > once_max_item)
            {
                uninitPtBuff();
                once_max_item = max_size;
                initPtBuff();
            }
        }
        private void uninitPtBuff()
        {
            Marshal.FreeHGlobal(ptArray[0]);
            Marshal.FreeHGlobal(pt); 
            // Zeroing both pointers after freeing marks the buffer as released.
            pt = IntPtr.Zero;
            ptArray[0] = IntPtr.Zero;
        }

        public List<cMessage> getPublicHistoryMessageInner(Boolean latest, uint beginIndex, uint count)
        {
            checkStatus();
            List<cMessage> messageList = new List<cMessage>();
            if (count == 0)
                return messageList;
            // Makes room for count messages before native code writes into the block.
            reinitPtBuff((int)count);
            uint getcount = count;
            // getcount goes in as the number requested and comes back as the number written, which
            // bounds the read loop below.
            CApi.avd_chat_getPublicHistoryMessage(handle, latest, beginIndex, ref getcount, pt);

            if (getcount == 0)
                return messageList;
            for (int i = 0; i < getcount; i++)
            {
                // Entry i starts i * msgSize bytes into the block and is copied into a managed
                // Message before conversion.
                Message cmessage = (Message)Marshal.PtrToStructure(IntPtr.Add(ptArray[0], i * msgSize), typeof(Message));
                cMessage amessage = new cMessage();
                converMsgStruc(cmessage, ref amessage);
                messageList.Add(amessage);
            }

            return messageList;
        }

        public List<cMessage> getPrivateHistoryMessageInner(String userId, Boolean latest, uint beginIndex, uint count)
        {
            checkStatus();
            List<cMessage> messageList = new List<cMessage>();

            if (count == 0)
                return messageList;
            reinitPtBuff((int)count);
            uint getcount = count;
            // Same buffer use as the public reader but scoped to userId; a returned getcount of
            // zero simply skips the loop.
            CApi.avd_chat_getPrivateHistoryMessage(handle, userId, latest, beginIndex, ref getcount, pt);

            for (int i = 0; i < getcount; i++)
            {
                Message cmessage = (Message)Marshal.PtrToStructure(IntPtr.Add(ptArray[0], i * msgSize), typeof(Message));
                cMessage amessage = new cMessage();
                converMsgStruc(cmessage, ref amessage);
                messageList.Add(amessage);
            }

            return messageList;
        }

        public List<cMessage> getPublicHistoryMessage(Boolean latest, uint beginIndex, uint count)
        {
            uint getIndex = beginIndex;
            int getcount = 0;
            // A count above all_max_item is clamped to it.
            if (count > all_max_item)
            {
                count = (uint)all_max_item;
            }
            // Reads pages of once_max_item starting at beginIndex. With count 45 and a page size
            // of 20, the first page gives 20 and the next brings the total to 40. The third
            // fetches 20 more but keeps only its first 5, ending at 45. A first page larger than
            // count is trimmed and returned at once, so count 0 gives an empty list.
            List<cMessage> all = getPublicHistoryMessageInner(latest, getIndex, (uint)once_max_item);
            getcount = all.Count();
            if (getcount > count)
            {
                all.RemoveRange((int)count, getcount - (int)count);
                return all;
            }
            getIndex = getIndex + (uint)getcount;
            // The loop ends when a page comes back empty or the indexes read cover count; getIndex
            // advances by each page's actual size, so a short page is followed by a read starting
            // just after it.
            while (getcount > 0 && getIndex - beginIndex < count)
            {
                List<cMessage> one = getPublicHistoryMessageInner(latest, getIndex, (uint)once_max_item);
                getcount = one.Count();
                getIndex = getIndex + (uint)getcount;
                if (all.Count() >= count)
                    break;
                // tail is the number of messages still needed; a page holding at least that many
                // is cut to tail and ends the loop.
                int tail = (int)count - all.Count();
                if (one.Count() >= tail)
                {
                    one.RemoveRange(tail, one.Count() - tail);
                    all.AddRange(one);
                    break;
                }
                else
                {
                    all.AddRange(one);
                }
            }
            return all;

        }

        public List<cMessage> getPrivateHistoryMessage(String userId, Boolean latest, uint beginIndex, uint count)
        {
            // Same paging as getPublicHistoryMessage, but each page is read through
            // getPrivateHistoryMessageInner for userId.
            uint getIndex = beginIndex;
            int getcount = 0;
            if (count > all_max_item)
            {
                count = (uint)all_max_item;
            }
            List<cMessage> all = getPrivateHistoryMessageInner(userId, latest, getIndex, (uint)once_max_item);
            getcount = all.Count();
            if (getcount > count)
            {
                all.RemoveRange((int)count, getcount - (int)count);
                return all;
            }

            getIndex = getIndex + (uint)getcount;
            while (getcount > 0 && getIndex - beginIndex < count)
            {
                List<cMessage> one = getPrivateHistoryMessageInner(userId, latest, getIndex, (uint)once_max_item);
                getcount = one.Count();
                getIndex = getIndex + (uint)getcount;
                if (all.Count() >= count)
                    break;
                int tail = (int)count - all.Count();
                if (one.Count() >= tail)
                {
                    one.RemoveRange(tail, one.Count() - tail);
                    all.AddRange(one);
                    break;
                }
                else
                {
                    all.AddRange(one);
                }

            }
            return all;

        }

        public static String GetDefaultString(byte[] utf8String)
        {
            // Encoding.UTF8.GetString throws ArgumentNullException for a null array.
            return Encoding.UTF8.GetString(utf8String);
        }

        private void OnPublicMessage(int handle, ref Message message)
        {
            // Converts only when a handler is attached and gives handlers a new cMessage built
            // from the native structure; OnPrivateMessage does the same for private messages.
            if (onPublicMessage != null)
            {
                cMessage msg = new cMessage();
                converMsgStruc(message, ref msg);
                onPublicMessage(msg);
            }
        }

        private void OnPrivateMessage(int handle, ref Message message)
        {
            if (onPrivateMessage != null)
            {
                cMessage msg = new cMessage();
                converMsgStruc(message, ref msg);
                onPrivateMessage(msg);
            }
        }
    }
}
