using System;
using System.Runtime.InteropServices;

namespace Peltetra.Desktop;

/// <summary>
/// Objective-C runtime calls for macOS only; the library exists nowhere else.
/// </summary>
internal static class MacObjC
{
    /// <summary>
    /// Present only on macOS; calling any of these elsewhere throws DllNotFoundException.
    /// </summary>
    private const string ObjC = "/usr/lib/libobjc.A.dylib";

    [DllImport(ObjC, EntryPoint = "objc_getClass")]
    public static extern IntPtr ObjcGetClass(string name);

    [DllImport(ObjC, EntryPoint = "sel_registerName")]
    public static extern IntPtr ObjcSel(string name);

    /// <summary>
    /// One native objc_msgSend under several signatures; each one must match the argument types of
    /// the selector it sends.
    /// </summary>
    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    public static extern IntPtr ObjcMsgSend(IntPtr receiver, IntPtr selector);

    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    public static extern IntPtr ObjcMsgSendPtr(IntPtr receiver, IntPtr selector);

    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    public static extern IntPtr ObjcMsgSendPtr(IntPtr receiver, IntPtr selector, IntPtr arg);

    /// <summary>
    /// The string is marshalled as UTF-8 and freed after the call.
    /// </summary>
    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    public static extern IntPtr ObjcMsgSendStr(IntPtr receiver, IntPtr selector, [MarshalAs(UnmanagedType.LPUTF8Str)] string arg);
}
