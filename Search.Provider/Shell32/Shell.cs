/*
 * COM interop declarations for a shell folder and its items: a folder resolves a name to an item,
 * and the item exposes that item's name and path. The dispatch ids bind each member to the COM
 * type member.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport, DefaultMember("Title"), Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface Folder
    {
        
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x60020005)]
        FolderItem ParseName([In, MarshalAs(UnmanagedType.BStr)] string bName);
    }

    [ComImport, DefaultMember("Name"), Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface FolderItem
    {
        
        string Name { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        

        /// <summary>
        /// Only a getter is declared, so the path is read-only through this interface.
        /// </summary>
        string Path { [DispId(0x60020004)] [return: MarshalAs(UnmanagedType.BStr)] get; }
      
    }
}
