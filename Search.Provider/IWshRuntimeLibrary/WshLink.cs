/*
 * COM interop declarations for the shell's shortcut objects, exposing only the shortcut-creation
 * call and a shortcut's target path. The GUIDs and dispatch ids bind each member to the matching
 * COM type member, so changing them breaks the binding.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;


namespace IWshRuntimeLibrary
{
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier()]
    [DefaultMember("FullName")]
    public interface IWshShortcut
    {
        string TargetPath
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1005)]
            get;
            [DispId(1005)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport]
    [TypeIdentifier()]
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShell
    {
        /// <summary>
        /// The result is typed as a plain IDispatch object, so it must be cast to IWshShortcut
        /// before TargetPath can be read or set.
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In] [MarshalAs(UnmanagedType.BStr)] string PathLink);

    }
}
