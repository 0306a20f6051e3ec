/*
 * Wraps a native PDF document handle. The static Open, OpenWithFdf, Create and CreateWithFdf
 * methods call NativeBase.Init, wrap the caller's streams in NativeStreamDescriptor values and
 * pass them to the native library; a non-zero handle that comes back becomes a Document. Each
 * property forwards this.Handle to one native getter or setter and wraps any returned handle in
 * the matching type through its CreateDynamicObject. A zero handle, a zero enum value or a false
 * result is the failure signal and is passed to NativeBase.ThrowLastError. Dispose closes the
 * native document and clears the handle, so it belongs after all other use of the instance.
 */
namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using TalvoDor.BraviRen.PdfToolbox.Internal;
    using TalvoDor.BraviRen.PdfToolbox.Pdf.Forms;
    using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
    using TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation;

    /// <summary>
    /// There is no public constructor, so callers outside the assembly get instances only from the
    /// static factories. The class adds Dispose on top of NativeObject to release the native
    /// document.
    /// </summary>
    public class Document : NativeObject, IDisposable
    {
        /// <summary>
        /// Each native entry point below takes the document handle first. The wrappers treat a zero
        /// IntPtr, a zero enum value or a false return from these functions as failure.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern Conformance PtxPdf_Document_GetConformance(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetMetadata(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Document_SetMetadata(IntPtr handle, IntPtr metadata);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetPages(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetOutputIntent(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Document_SetOutputIntent(IntPtr handle, IntPtr outputIntent);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetFormFields(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetSignatureFields(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetPlainEmbeddedFiles(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetAssociatedFiles(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetAllEmbeddedFiles(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetOutline(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetOpenDestination(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Document_SetOpenDestination(IntPtr handle, IntPtr openDestination);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Document_GetPermissions(IntPtr handle, ref Permission retNullable);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_GetViewerSettings(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Document_SetViewerSettings(IntPtr handle, IntPtr viewerSettings);

        /// <summary>
        /// The password is marshalled as a UTF-16 string pointer. The open methods do not check it
        /// for null before the call.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_OpenW(in NativeStreamDescriptor stream, [MarshalAs(UnmanagedType.LPWStr)] string password);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_OpenWithFdfW(in NativeStreamDescriptor pdfStream, in NativeStreamDescriptor fdfStream, [MarshalAs(UnmanagedType.LPWStr)] string password);

        /// <summary>
        /// The nullable conformance is handed over as the array built by NullableToArray. The
        /// encryption is handed over as a raw handle, which is IntPtr.Zero when no Encryption
        /// object is given.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_Create(in NativeStreamDescriptor stream, Conformance[] conformance, IntPtr encryption);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdf_Document_CreateWithFdf(in NativeStreamDescriptor pdfStream, in NativeStreamDescriptor fdfStream, Conformance[] conformance, IntPtr encryption);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdf_Document_Close(IntPtr handle);

        /// <summary>
        /// Wraps an existing native handle without making any native call. The handle comes either
        /// from CreateDynamicObject or from the static factories.
        /// </summary>
        internal Document(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// The static open and create methods use this to turn a non-zero native handle into a
        /// Document.
        /// </summary>
        internal static Document CreateDynamicObject(IntPtr handle)
        {
            return new Document(handle);
        }

        public Conformance Conformance
        {
            get
            {
                // A zero result from the native getter is treated as failure. ThrowLastError is
                // passed true here, and if it returns, the zero value is still handed back to the
                // caller.
                Conformance ret = PtxPdf_Document_GetConformance(this.Handle);
                if (ret == 0)
                {
                    NativeBase.ThrowLastError(true);
                }
                return ret;
            }
        }

        public Metadata Metadata
        {
            get
            {
                // A zero handle goes to ThrowLastError(false). The wrap on the return line is only
                // reached for the handle the native getter produced.
                IntPtr ret = PtxPdf_Document_GetMetadata(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return Metadata.CreateDynamicObject(ret);
            }
            set
            {
                // A null value is rejected before any native call. OutputIntent and
                // OpenDestination behave differently: they send null through as IntPtr.Zero.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (!PtxPdf_Document_SetMetadata(this.Handle, value.Handle))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        public PageList Pages
        {
            get
            {
                // Pages, FormFields, SignatureFields, the three file lists and Outline all follow
                // the same shape. They call the native getter, pass a zero handle to
                // ThrowLastError(false), then wrap the handle.
                IntPtr ret = PtxPdf_Document_GetPages(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return PageList.CreateDynamicObject(ret);
            }
        }

        public IccBasedColorSpace OutputIntent
        {
            get
            {
                // Here a zero handle is handled as an absent value. ThrowLastError is passed true,
                // and if it returns, the getter yields null instead of a wrapper.
                IntPtr ret = PtxPdf_Document_GetOutputIntent(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                }
                return ret != IntPtr.Zero ? IccBasedColorSpace.CreateDynamicObject(ret) : null;
            }
            set
            {
                // A null value is sent to the native setter as IntPtr.Zero instead of being
                // rejected, as the Metadata setter does.
                if (!PtxPdf_Document_SetOutputIntent(this.Handle,
                    value != null ? value.Handle : IntPtr.Zero))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        public FieldNodeMap FormFields
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetFormFields(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return FieldNodeMap.CreateDynamicObject(ret);
            }
        }

        public SignatureFieldList SignatureFields
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetSignatureFields(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return SignatureFieldList.CreateDynamicObject(ret);
            }
        }

        public FileReferenceList PlainEmbeddedFiles
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetPlainEmbeddedFiles(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return FileReferenceList.CreateDynamicObject(ret);
            }
        }

        public FileReferenceList AssociatedFiles
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetAssociatedFiles(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return FileReferenceList.CreateDynamicObject(ret);
            }
        }
        
        /// <summary>
        /// This reads a third native list, separate from PlainEmbeddedFiles and AssociatedFiles. It
        /// is wrapped in the same FileReferenceList type.
        /// </summary>
        public FileReferenceList AllEmbeddedFiles
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetAllEmbeddedFiles(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return FileReferenceList.CreateDynamicObject(ret);
            }
        }

        public OutlineItemList Outline
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetOutline(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return OutlineItemList.CreateDynamicObject(ret);
            }
        }

        public TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Destination OpenDestination
        {
            get
            {
                // This uses the same absent-value handling as OutputIntent. A zero handle reaches
                // ThrowLastError(true) and then yields null.
                IntPtr ret = PtxPdf_Document_GetOpenDestination(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                }
                return ret != IntPtr.Zero ? TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Destination.CreateDynamicObject(ret) : null;
            }
            set
            {
                // Null is forwarded as IntPtr.Zero rather than rejected.
                if (!PtxPdf_Document_SetOpenDestination(this.Handle,
                    value != null ? value.Handle : IntPtr.Zero))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        public Permission? Permissions
        {
            get
            {
                // ret starts as Permission.None and is filled through the ref argument. A false
                // return goes to ThrowLastError(true), and if that returns, the property yields
                // null rather than None, which is why its type is Permission?.
                Permission ret = Permission.None;
                if (!PtxPdf_Document_GetPermissions(this.Handle, ref ret))
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }
                return ret;
            }
        }

        public ViewerSettings ViewerSettings
        {
            get
            {
                IntPtr ret = PtxPdf_Document_GetViewerSettings(this.Handle);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError(false);
                }
                return ViewerSettings.CreateDynamicObject(ret);
            }
            set
            {
                // Null is rejected before the native call, as in the Metadata setter.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (!PtxPdf_Document_SetViewerSettings(this.Handle, value.Handle))
                {
                    NativeBase.ThrowLastError(false);
                }
            }
        }

        /// <summary>
        /// Opens an existing PDF read from stream, decrypted with password if one is given. A zero
        /// handle from the native open is passed to ThrowLastError(false).
        /// </summary>
        public static Document Open(Stream stream, string password)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Init is called before the native open because no Document instance exists yet that
            // could have made an earlier native call.
            NativeBase.Init();
            NativeStreamDescriptor nativeStream = new NativeStreamDescriptor(stream);
            IntPtr ret = PtxPdf_Document_OpenW(in nativeStream, password);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(ret);
        }

        /// <summary>
        /// Both streams are checked for null before Init, so a missing argument fails without any
        /// native call. The PDF and FDF streams are each wrapped in their own descriptor and passed
        /// together.
        /// </summary>
        public static Document OpenWithFdf(Stream pdfStream, Stream fdfStream, string password)
        {
            if (pdfStream == null)
            {
                throw new ArgumentNullException("pdfStream");
            }

            if (fdfStream == null)
            {
                throw new ArgumentNullException("fdfStream");
            }

            NativeBase.Init();
            NativeStreamDescriptor nativePdfStream = new NativeStreamDescriptor(pdfStream);
            NativeStreamDescriptor nativeFdfStream = new NativeStreamDescriptor(fdfStream);
            IntPtr ret = PtxPdf_Document_OpenWithFdfW(in nativePdfStream, in nativeFdfStream, password);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(ret);
        }

        /// <summary>
        /// Creates a new document that writes to stream. conformance may be null and goes through
        /// NullableToArray. encryption may be null, in which case IntPtr.Zero is sent.
        /// </summary>
        public static Document Create(Stream stream, Conformance? conformance, Encryption encryption)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            NativeBase.Init();
            NativeStreamDescriptor nativeStream = new NativeStreamDescriptor(stream);
            IntPtr ret = PtxPdf_Document_Create(in nativeStream,
                NullableToArray(conformance),
                encryption != null ? encryption.Handle : IntPtr.Zero);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(ret);
        }

        /// <summary>
        /// This combines the null checks of OpenWithFdf with the conformance and encryption
        /// handling of Create.
        /// </summary>
        public static Document CreateWithFdf(Stream pdfStream, Stream fdfStream, Conformance? conformance, Encryption encryption)
        {
            if (pdfStream == null)
            {
                throw new ArgumentNullException("pdfStream");
            }

            if (fdfStream == null)
            {
                throw new ArgumentNullException("fdfStream");
            }

            NativeBase.Init();
            NativeStreamDescriptor nativePdfStream = new NativeStreamDescriptor(pdfStream);
            NativeStreamDescriptor nativeFdfStream = new NativeStreamDescriptor(fdfStream);
            IntPtr ret = PtxPdf_Document_CreateWithFdf(in nativePdfStream, in nativeFdfStream,
                NullableToArray(conformance),
                encryption != null ? encryption.Handle : IntPtr.Zero);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(ret);
        }

        /// <summary>
        /// The finally block suppresses finalization and zeroes Handle even when Close fails or
        /// ThrowLastError throws. The instance therefore never keeps the closed native handle, and
        /// any later call passes IntPtr.Zero instead.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!PtxPdf_Document_Close(this.Handle))
                {
                    NativeBase.ThrowLastError(true);
                }
            }
            finally
            {
                GC.SuppressFinalize(this);
                this.Handle = IntPtr.Zero;
            }
        }
    }
}
