/*
 * Declares COM interop interfaces for the Windows Script Host shell object, its special folder
 * collection and its shortcut object, so shortcut files can be created and saved. Members are
 * bound by DispId. The SpecialName gap methods hold the remaining members at their interface
 * slots, so their order and counts must match the COM layout.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    // Declaration of IWshCollection for .Net Application
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [Guid("F935DC27-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshCollection : System.Collections.IEnumerable
    {
        // Declaration for Methods
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Item([In][MarshalAs(UnmanagedType.Struct)]ref object Index);
    }

    // Declaration of WshShell for .Net Application
    [ComImport]
    [TypeIdentifier]
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    public interface IWshShell3 : IWshShell, IWshShell2
    {
        // Declaration for Properties
        IWshCollection SpecialFolders { [DispId(100)][return: MarshalAs(UnmanagedType.Interface)]get; }
        // Declaration for Methods
        [SpecialName]
        void _VtblGap1_1();
        /// <summary>
        /// Run takes the command string plus an optional window style and wait flag, passed by
        /// reference as variants.
        /// </summary>
        [DispId(1000)]
        int Run([In][MarshalAs(UnmanagedType.BStr)]string Command, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object WindowStyle, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object WaitOnReturn);
        /// <summary>
        /// Reserves one slot between Run and CreateShortcut so CreateShortcut lands in its COM
        /// position; removing it shifts every later member.
        /// </summary>
        [SpecialName]
        void _VtblGap2_1();
        /// <summary>
        /// The shortcut comes back as an untyped IDispatch object, not as IWshShortcut.
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In][MarshalAs(UnmanagedType.BStr)]string PathLink);
    }

    // Declaration of IWshShortcut for .Net Application
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        /// <summary>
        /// Reserves three slots ahead of Description; the number after the underscore in each gap
        /// name is the slot count.
        /// </summary>
        [SpecialName]
        void _VtblGap1_3();
        string Description { [DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)]get; [DispId(1001)][param: In] [param: MarshalAs(UnmanagedType.BStr)]set; }
        /// <summary>
        /// Five slots lie between Description and TargetPath, and five more follow TargetPath
        /// before Save; changing either count misaligns the members after it.
        /// </summary>
        [SpecialName]
        void _VtblGap2_5();
        string TargetPath { [DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)]get; [DispId(1005)] [param: In] [param: MarshalAs(UnmanagedType.BStr)]set; }
        [SpecialName]
        void _VtblGap3_5();
        // Declaration for Methods
        [DispId(2001)]
        void Save();
    }
}
