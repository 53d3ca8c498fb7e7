using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace XDevkit
{
    /// <summary>
    /// COM interface matched by this GUID. TypeIdentifier lets it stand in for the interop type by
    /// type equivalence.
    /// </summary>
    [global::System.Runtime.InteropServices.Guid("75DD80A9-5A33-42D4-8A39-AB07C9B17CC3")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    [global::System.Reflection.DefaultMember("Name")]
    [global::System.Runtime.InteropServices.ComImport]
    public interface IXboxConsole
    {
        /// <summary>
        /// DispId 0 makes Name the default member. It is marshaled as a BSTR in both directions.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0)]
        string Name
        {
            [global::System.Runtime.InteropServices.DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)]
            get;
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }
}
