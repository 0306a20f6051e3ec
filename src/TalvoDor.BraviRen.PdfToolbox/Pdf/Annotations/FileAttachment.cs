using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The FileAttachment class represents file attachments in a document.
    /// </summary>
    public class FileAttachment : MarkupAnnotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern FileAttachmentIcon PtxPdfAnnots_FileAttachment_GetIcon(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_FileAttachment_GetPaint(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_FileAttachment_GetAttachedFile(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_FileAttachment_GetPopup(IntPtr handle);

        /// <summary>
        /// The attachment is placed by a single point passed by reference via in, so Point's layout
        /// must match the native struct.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_FileAttachment_Create(IntPtr targetDocument, in Point topLeft, IntPtr attachedFile, IntPtr paint);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAttachment"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal FileAttachment(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new FileAttachment CreateDynamicObject(IntPtr handle)
        {
            // FileAttachment has no subtypes, so the wrapper is built without asking the native
            // side for a type code.
            return new FileAttachment(handle);
        }

        /// <summary>
        /// Gets the icon to display on the page.
        /// </summary>
        public FileAttachmentIcon Icon
        {
            get
            {
                FileAttachmentIcon res = PtxPdfAnnots_FileAttachment_GetIcon(Handle);
                // None doubles as the failure signal. With the true argument, a None with no error
                // raised is returned to the caller as the icon value.
                if (res == FileAttachmentIcon.None)
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError(true);
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the Paint object to be used.
        /// </summary>
        public Paint Paint
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_FileAttachment_GetPaint(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                // Paint's factory chooses the concrete paint wrapper.
                return Paint.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Gets the file referenced by this annotation.
        /// </summary>
        public FileReference AttachedFile
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_FileAttachment_GetAttachedFile(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                return FileReference.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Gets the popup of this annotation, or null if it has none.
        /// </summary>
        public Popup Popup
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_FileAttachment_GetPopup(Handle);
                // As with the drawing annotation popup, the true argument lets a missing popup
                // reach the null result instead of throwing.
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError(true);
                }
                return nativeObject != IntPtr.Zero ? Popup.CreateDynamicObject(nativeObject) : null;
            }
        }

        /// <summary>
        /// Creates a new <see cref="FileAttachment"/> instance.
        /// </summary>
        public static FileAttachment Create(Document targetDocument, Point topLeft, FileReference attachedFile, Content.Paint paint)
        {
            // All three arguments are required here, unlike the ellipse and free text creators,
            // which allow a null paint. The checks run before Init, so a bad argument never
            // reaches native code.
            if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
            if (attachedFile == null) throw new ArgumentNullException(nameof(attachedFile));
            if (paint == null) throw new ArgumentNullException(nameof(paint));

            // Initialisation must precede the first native call, and Create may be that first
            // call.
            NativeBase.Init();

            // Handles are read only after the null checks above, so none of them is taken from a
            // null reference.
            IntPtr objectReadyForWrapping = PtxPdfAnnots_FileAttachment_Create(targetDocument.Handle, topLeft, attachedFile.Handle, paint.Handle);
            if (objectReadyForWrapping == IntPtr.Zero)
            {
                // Native constructor returned null. Check for error.
                NativeBase.ThrowLastError();
            }
            return CreateDynamicObject(objectReadyForWrapping);
        }
    }
}
