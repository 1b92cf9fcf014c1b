/*
 * Base class for per-room feature modules. createModule turns a Type value into its concrete
 * subclass, builds it for a room and registers it with that room. The shared helpers pass user and
 * device lookups to the room's user manager. Each lookup checks the native handle first and throws
 * while it is 0, and clearNative sets it back to 0.
 */
using System;

namespace dorritix.avd
{ 
    public class MModule
    {
        public enum Type
        {
            chat = 0,
            audio,
            video,
            screen,
            localrecord,
            whiteboard,
            audioexport,
        };

        protected int handle = 0;
        protected Room room;
        protected MUserManager usermanager;
        protected Type type;

        /// <summary>
        /// Throws while handle is 0, which is the field's starting value and the value clearNative
        /// restores.
        /// </summary>
        protected void checkStatus()
        {
            if (handle == 0)
                throw new System.Exception("MModule 尚未初始化");
        }

        /// <summary>
        /// Room.getUserManager creates the room's manager on the first request and returns that
        /// same object afterwards, so all modules of one room share one manager.
        /// </summary>
        protected MModule(Room aroom, Type atype)
        {
            room = aroom;
            type = atype;
            usermanager = aroom.getUserManager();
        }

        public Type getType()
        {
            return type;
        }

        /// <summary>
        /// Builds a new module without checking for an existing one; Room.getModule does that
        /// lookup first. A Type outside the listed cases returns null and registers nothing with
        /// the room.
        /// </summary>
        public static MModule createModule(Room room, Type type)
        {
            MModule mod = null;
            switch(type)
            {
                case Type.chat:
                    mod = new MChat(room);
                    break;
                case Type.audio:
                    mod = new MAudio(room);
                    break;
                case Type.video:
                    mod = new MVideo(room);
                    break;
                case Type.screen:
                    mod = new MScreen(room);
                    break;
                case Type.localrecord:
                    mod = new MLocalrecord(room);
                    break;
                case Type.whiteboard:
                    mod = new MWhiteBoard(room);
                    break;
                case Type.audioexport:
                    mod = new MAudioexport(room);
                    break;
            }
            if (mod != null)
            {
                room.addModule(mod);
            }
            return mod;
        }

        public bool isSelfUser(string userId)
        {
            checkStatus();
            return usermanager.isSelfUser(userId);
        }

        public bool isSelfDevice(string deviceId)
        {
            checkStatus();
            return usermanager.isSelfDevice(deviceId);
        }

        public string getOwnerId(string deviceId)
        {
            checkStatus();
            return usermanager.getOwnerId(deviceId);
        }

        public string getOwnerName(string deviceId)
        {
            checkStatus();
            return usermanager.getOwnerName(deviceId);
        }

        /// <summary>
        /// Room.clearNative calls this on every registered module; after it, the lookup helpers
        /// throw.
        /// </summary>
        public virtual void clearNative()
        {
            handle = 0;
        }
    }
}
