/*
 * Defines structs for colours, whiteboards, user status and capture devices. TColor, TWhiteboard
 * and CCamera use sequential layout to mirror native structures, with text held in fixed-size byte
 * arrays. Whiteboard, VideoDevice, ScreenWindow and Camera are managed counterparts that use
 * strings and bools. Each Init method sets a struct to a known starting state, and UserStatus
 * keeps device and screen flags as bits of one integer.
 */
using System;
using System.Runtime.InteropServices;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// Four bytes in r, g, b, a order. Init sets them to 254, 254, 254 with alpha 100.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TColor
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public void setColor(byte _r, byte _g, byte _b, byte _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public void Init()
        {
            r = 254;
            g = 254;
            b = 254;
            a = 100;
        }
    };
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TWhiteboard
    {
        public TColor clr;

        /// <summary>
        /// These are fixed-length arrays: 128 bytes each, except ownId at Max_UserId = 40. Init
        /// does not allocate them, so create them at these lengths before marshaling, for example
        /// with Utils.StrToUtf8ByteArray.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] boardId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_UserId)]
        public byte[] ownId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] title;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] description;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] filenamebkg;

        public UInt32 width;
        public UInt32 height;
        public UInt32 displayheight;
        public UInt32 displaywidth;
        public UInt32 wndid;
        public UInt32 parentid;

        /// <summary>
        /// These flags are bytes, not bools, to match the native layout. Init sets toolbar to 1 and
        /// usetoolbarimg to 0, matching the true/false defaults in Whiteboard.
        /// </summary>
        public byte toolbar;
        public byte usetoolbarimg;

        /// <summary>
        /// Leaves parentid and the byte arrays as they were.
        /// </summary>
        public void Init()
        {
            width = 0;
            height = 0;
            displayheight = 0;
            displaywidth = 0;
            wndid = 0;
            toolbar = 1;
            usetoolbarimg = 0;
            clr.Init();
        }
    }; 
    /// <summary>
    /// Managed twin of TWhiteboard, with text as strings and the toolbar flags as bools. Its Init
    /// likewise leaves parentid and the strings unset.
    /// </summary>
    public struct Whiteboard
    {
        public TColor clr;

        public string boardId;
        public string ownId;
        public string title;
        public string description;
        public string filenamebkg;

        public UInt32 width;
        public UInt32 height;
        public UInt32 displayheight;
        public UInt32 displaywidth;
        public UInt32 wndid;
        public UInt32 parentid;

        public Boolean toolbar;
        public Boolean usetoolbarimg;

        public void Init()
        {
            width = 0;
            height = 0;
            displayheight = 0;
            displaywidth = 0;
            wndid = 0;
            toolbar = true;
            usetoolbarimg = false;
            clr.Init();
        } 
    };
    
    /// <summary>
    /// Max_UserId repeats Utils.Max_UserId (40); changing one without the other would make the user
    /// id sizes disagree.
    /// </summary>
    public class MAX_DEF
    {
        public const int MAX_AUDIO_SPEAKER= 16;
        public const int Max_UserId = 40;
    }
    /// <summary>
    /// Each query tests one bit of status against a Status flag. setStatus ORs a flag in and
    /// clearStatus masks it out, leaving other bits alone. For example, starting from 0,
    /// setStatus(Status.camera_on) then clearStatus(Status.microphone_on) still leaves isCameraOn()
    /// true. Because this is a struct, the methods change only the copy they are called on.
    /// </summary>
    public struct UserStatus
    {
        public UInt32 status;

        public bool hasMicrophone()
        {
            return (status & (UInt32)Status.microphone_has) != 0;
        }

        public bool hasCamera()
        {
            return (status & (UInt32)Status.camera_has) != 0;
        }
        
        public bool isMicrophoneOn()
        {
            return (status & (UInt32)Status.microphone_on) != 0;
        }

        public bool isCameraOn()
        {
            return (status & (UInt32)Status.camera_on) != 0;
        }

        public bool isScreenOn()
        {
            return (status & (UInt32)Status.screen_on) != 0;
        }

        public void setStatus(Status flag)
        {
            status |= (UInt32)flag;
        }

        public void clearStatus(Status flag)
        {
            status &= ~(UInt32)flag;
        }
    }    
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CCamera
    {
        public CVideoDevice videodevice;
        public CameraType type;

        /// <summary>
        /// Writes vl into the first nsize bytes; the buffer must be at least nsize long or indexing
        /// throws.
        /// </summary>
        public static void ReSet(byte[] buff,UInt32 nsize,byte vl)
        {
            for (UInt32 i = 0; i < nsize; i++)
            {
                buff[i] = vl;
            }
        }
        /// <summary>
        /// Allocates name and description only when they are null, so existing arrays are reused.
        /// It then zeroes them over Max_DeviceName (64) and Max_DeviceDescription (128) bytes, so
        /// an existing array shorter than that makes ReSet throw.
        /// </summary>
        public void Init()
        {
            type = CameraType.unknown_c;
            videodevice.level = 0;
            videodevice.deviceQualities = 0;
            videodevice.publishedQualities = 0;
            videodevice.device.status = DeviceStatus.ds_none;
            videodevice.device.id = "";
            videodevice.device.realid = "";

            videodevice.device.name ??= new byte[Utils.Max_DeviceName];
            videodevice.description ??= new byte[Utils.Max_DeviceDescription];
            ReSet(videodevice.device.name, Utils.Max_DeviceName, 0);
            ReSet(videodevice.description, Utils.Max_DeviceDescription, 0);
        }
    };
    
    /// <summary>
    /// Managed form of a video device with a string description; Init sets each of its own fields
    /// to empty, zero or ds_none.
    /// </summary>
    public struct VideoDevice
    {
        public Device device;
        public UInt32 level;
        public string description;
        public UInt32 deviceQualities;
        public UInt32 publishedQualities;

        public void Init()
        {
            device.id = "";
            device.realid = "";
            device.name = "";
            device.status = DeviceStatus.ds_none;
            level = 0;
            description = "";
            deviceQualities = 0;
            publishedQualities = 0;
        }
    };
    
    /// <summary>
    /// ScreenWindow and Camera differ only in their type field, and both reset the device through
    /// VideoDevice.Init.
    /// </summary>
    public struct ScreenWindow
    {
        public VideoDevice videodevice;
        public ScreenType type;

        public void Init()
        {
            videodevice.Init();
            type = ScreenType.st_unknown;
        }
    };
    
    public struct Camera 
    {
        public VideoDevice videodevice;
        public CameraType type;

        public void Init()
        {
            videodevice.Init();
            type = CameraType.unknown_c;
        }
    };
}
