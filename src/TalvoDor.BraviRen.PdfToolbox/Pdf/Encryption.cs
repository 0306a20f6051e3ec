/*
 * Wraps a native encryption handle that holds a user password, an owner password and a permission
 * set; Document.Create and CreateWithFdf pass it on as a raw handle. The static constructor calls
 * NativeBase.Init before the public constructor reaches NewHelper, which creates the native object
 * and calls ThrowLastError on a zero handle. The password getters use a two-call pattern: a sizing
 * call with no buffer, then a call that fills a StringBuilder of the returned size.
 */
namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using TalvoDor.BraviRen.PdfToolbox.Internal;

    public class Encryption : NativeObject
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern UIntPtr PtxPdf_Encryption_GetUserPasswordW(IntPtr handle, StringBuilder userPasswordBuffer, UIntPtr userPasswordSize);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Encryption_SetUserPasswordW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string userPassword);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern UIntPtr PtxPdf_Encryption_GetOwnerPasswordW(IntPtr handle, StringBuilder ownerPasswordBuffer, UIntPtr ownerPasswordSize);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Encryption_SetOwnerPasswordW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string ownerPassword);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern Permission PtxPdf_Encryption_GetPermissions(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Encryption_SetPermissions(IntPtr handle, Permission permissions);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Encryption_NewW([MarshalAs(UnmanagedType.LPWStr)] string userPassword, [MarshalAs(UnmanagedType.LPWStr)] string ownerPassword, Permission permissions);

        internal Encryption(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// A static constructor runs before the first instance constructor or static member access.
        /// So Init comes before every native call in this class, including the NewHelper call
        /// inside the constructor initializer.
        /// </summary>
        static Encryption()
        {
            NativeBase.Init();
        }

        internal static Encryption CreateDynamicObject(IntPtr handle)
        {
            return new Encryption(handle);
        }

        public string UserPassword
        {
            get
            {
                // The first call passes no buffer and a size of zero, and its return value sets
                // the buffer size. A zero result goes to ThrowLastError(true), after which null is
                // returned. For example, if the sizing call returns 12, a StringBuilder with
                // capacity 12 is passed with size 12 to the second call, whose own return value is
                // ignored.
                UIntPtr byteSize = PtxPdf_Encryption_GetUserPasswordW(this.Handle, null, UIntPtr.Zero);
                if (byteSize == UIntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }
                StringBuilder ret = new StringBuilder((int)byteSize.ToUInt32());
                PtxPdf_Encryption_GetUserPasswordW(this.Handle, ret, byteSize);
                return ret.ToString();
            }
            set
            {
                // A null value is not checked here; it is forwarded unchanged to the native
                // setter.
                if (!PtxPdf_Encryption_SetUserPasswordW(this.Handle, value))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        public string OwnerPassword
        {
            get
            {
                // This uses the same two-call sizing pattern as UserPassword.
                UIntPtr byteSize = PtxPdf_Encryption_GetOwnerPasswordW(this.Handle, null, UIntPtr.Zero);
                if (byteSize == UIntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }
                StringBuilder ret = new StringBuilder((int)byteSize.ToUInt32());
                PtxPdf_Encryption_GetOwnerPasswordW(this.Handle, ret, byteSize);
                return ret.ToString();
            }
            set
            {
                if (!PtxPdf_Encryption_SetOwnerPasswordW(this.Handle, value))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        public Permission Permissions
        {
            get
            {
                // Zero is treated as the failure marker, as in Document.Conformance. If
                // ThrowLastError(true) returns, the zero value is returned as it is.
                Permission ret = PtxPdf_Encryption_GetPermissions(this.Handle);
                if (ret == 0)
                {
                    NativeBase.ThrowLastError(true);
                }
                return ret;
            }
            set
            {
                if (!PtxPdf_Encryption_SetPermissions(this.Handle, value))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        /// <summary>
        /// NewHelper runs inside the constructor initializer, so a failed native creation throws
        /// before the base constructor receives any handle.
        /// </summary>
        public Encryption(string userPassword, string ownerPassword, Permission permissions)
            : this(NewHelper(userPassword, ownerPassword, permissions))
        {
        }

        private static IntPtr NewHelper(string userPassword, string ownerPassword, Permission permissions)
        {
            IntPtr ret = PtxPdf_Encryption_NewW(userPassword, ownerPassword, permissions);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError(false);
            }
            return ret;
        }
    }
}
