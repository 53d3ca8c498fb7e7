/*
 * Declares a COM interface for a console object whose only member is a read-and-write Name string,
 * passed as a BSTR. The same dispatch id of zero makes Name the default member.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace XDevkit
{
    [Guid("75DD80A9-5A33-42D4-8A39-AB07C9B17CC3")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    [ComImport]
    public interface IXboxConsole
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }
}
