/*
 * Declares the managed signatures of callbacks that native code invokes with the cdecl convention:
 * unsubscribe results, whiteboard updates, user data, user join, leave, status and update events,
 * and recorder audio and video output. Any instance handed to native code must stay referenced on
 * the managed side as long as native code may call it.
 */
using System;
using System.Runtime.InteropServices;

namespace dorritix.avd.imp
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUnsubscribeResult(int handle, int result, string deviceId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUpdateBoardNotify(int handle, TWhiteboard board);

    /// <summary>
    /// The marshaler builds userData with its length read from parameter index 2, the size
    /// argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserDataNotify(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] userData, uint size, string fromId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserJoinNotify(int handle, ref User user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserLeaveNotify(int handle, ref User user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserLeaveNotifyReson(int handle, int reson, ref User user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserStatusNotify(int handle, UserStatus status, string fromId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserUpdateNotify(int handle, ref User user);

    /// <summary>
    /// SizeParamIndex 6 points at len, the seventh parameter, so data holds len bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_record_audioStreamOut(string recorderId, UInt64 timestamp_ns, Int32 sampleRate, Int32 channels, bool isKeyFrame, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, UInt32 len);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_record_videoStreamOut(string recorderId, UInt64 timestamp_ns, Int32 w, Int32 h, bool isKeyFrame, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, UInt32 len);



}
