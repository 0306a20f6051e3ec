using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;


namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
    /// <summary>  An embedded PDF link to open a PDF within the current PDF. </summary>
    public class EmbeddedPdfLink : Link
    {
        /// <summary>
        /// The read reports success as its return value; the setting itself comes back through
        /// retNullable.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfNav_EmbeddedPdfLink_GetNewWindow(IntPtr handle, ref bool retNullable);

        /// <summary>
        /// The setting travels as an array so that a nullable value can cross to native code.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfNav_EmbeddedPdfLink_SetNewWindow(IntPtr handle, bool[] newWindow);

        /// <summary>Creates a new embedded PDF link ("launch" PDF annotation) in the target document with the bounding box defined by the rectangle which opens the specified file within the current PDF.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_EmbeddedPdfLink_Create(IntPtr targetDocument, in Rectangle boundingBox, IntPtr fileReference);

        /// <summary>Creates a new embedded PDF link ("launch" PDF annotation) in the target document with the table of quadrilaterals defining the link's active area which opens the specified file within the current PDF.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_EmbeddedPdfLink_CreateFromQuadrilaterals(IntPtr targetDocument, IntPtr activeArea, IntPtr fileReference);

        /// <summary>
        /// Wraps an existing native handle. The hiding factory below gives a handle known to be an
        /// embedded PDF link this concrete type.
        /// </summary>
        internal EmbeddedPdfLink(IntPtr handle) : base(handle) { }
        internal new static EmbeddedPdfLink CreateDynamicObject(IntPtr handle)
        {
            return new EmbeddedPdfLink(handle);
        }

        /// <summary> Gets the value defining whether to open the referenced file in a new window.</summary>
        public bool? NewWindow
        {
            get
            {
                // This is only a starting value; the native call fills in the setting.
                bool nullableValue = false;
                if (!PtxPdfNav_EmbeddedPdfLink_GetNewWindow(Handle, ref nullableValue))
                {
                    // A failed read goes to ThrowLastError(true). If that returns without
                    // throwing, the property reports null.
                    Internal.NativeBase.ThrowLastError(true);
                    return null;
                }

                return nullableValue;
            }
            set
            {
                // NullableToArray turns the bool? into the array form that the native setter
                // takes.
                if (!PtxPdfNav_EmbeddedPdfLink_SetNewWindow(Handle, Internal.NativeObject.NullableToArray(value)))
                {
                    Internal.NativeBase.ThrowLastError(false);
                }
            }
        }

        /// <summary> Creates a new embedded PDF link ("launch" PDF annotation) in the target document with the bounding box defined by the rectangle which opens the specified file within the current PDF.</summary>
        public static EmbeddedPdfLink Create(Document targetDocument, TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle boundingBox, FileReference fileReference)
        {
            if (targetDocument == null)
            {
                throw new ArgumentNullException("targetDocument");
            }
            if (fileReference == null)
            {
                throw new ArgumentNullException("fileReference");
            }

            // Both arguments are checked before Init and the native call, so a null never reaches
            // native code as a handle.
            Internal.NativeBase.Init();
            var returnValue = PtxPdfNav_EmbeddedPdfLink_Create(targetDocument.Handle, boundingBox, fileReference.Handle);
            // A zero handle is the native failure signal.
            if (returnValue == IntPtr.Zero)
            {
                Internal.NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(returnValue);
        }

        /// <summary> Creates a new embedded PDF link ("launch" PDF annotation) in the target document with the table of quadrilaterals defining the link's active area which opens the specified file within the current PDF.</summary>
        public static EmbeddedPdfLink CreateFromQuadrilaterals(Document targetDocument, TalvoDor.BraviRen.PdfToolbox.Geometry.Real.QuadrilateralList activeArea, FileReference fileReference)
        {
            if (targetDocument == null)
            {
                throw new ArgumentNullException("targetDocument");
            }
            if (activeArea == null)
            {
                throw new ArgumentNullException("activeArea");
            }
            if (fileReference == null)
            {
                throw new ArgumentNullException("fileReference");
            }

            Internal.NativeBase.Init();
            var returnValue = PtxPdfNav_EmbeddedPdfLink_CreateFromQuadrilaterals(targetDocument.Handle, activeArea.Handle, fileReference.Handle);
            if (returnValue == IntPtr.Zero)
            {
                Internal.NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(returnValue);
        }
    }
}
