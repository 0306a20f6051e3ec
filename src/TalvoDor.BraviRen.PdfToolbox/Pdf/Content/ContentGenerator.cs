using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Provides the ability to edit existing content or add new content to a group or certain
    /// content stream.</summary>
    /// <remarks>Use a content generator to edit the content of a group or a content stream, add some
    /// images or simple paths, maybe a big text.</remarks>
    public class ContentGenerator : NativeObject, IDisposable
    {
        #region "External calls"

        /// <summary>
        /// Each native entry point returns false, a zero handle or a sentinel value on failure. The
        /// wrapper then calls NativeBase.ThrowLastError to turn the native error into an exception.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_Save(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_Restore(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_Transform(IntPtr handle, [In] in AffineTransform transform);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_PaintImage(IntPtr handle, IntPtr image, [In] in Rectangle targetRect);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_PaintImageMask(IntPtr handle, IntPtr imageMask, [In] in Rectangle targetRect, IntPtr paint);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_PaintPath(IntPtr handle, IntPtr path, IntPtr fill, IntPtr stroke);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_PaintText(IntPtr handle, IntPtr text);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_ClipWithPath(IntPtr handle, IntPtr path, InsideRule insideRule);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_ClipWithText(IntPtr handle, IntPtr text);

        /// <summary>
        /// targetRect is declared as an optional array so that a missing rectangle can be
        /// marshalled as a null pointer instead of a by-reference struct.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_PaintGroup(IntPtr handle, IntPtr group, [In] [Out] [Optional] Rectangle[] targetRect, IntPtr transparency);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_AppendContentElement(IntPtr handle, IntPtr contentElement);

        /// <summary>
        /// prepend is marshalled as a 4-byte Win32 BOOL to match the native signature.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_ContentGenerator_New(IntPtr content, [MarshalAs(UnmanagedType.Bool)] bool prepend);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_ContentGenerator_Close(IntPtr handle);

        #endregion

        /// <summary>Initializes the <see cref="Pdf.Content.ContentGenerator"/> class.</summary>
        static ContentGenerator()
        {
            // Runs before any member of this class is first used, so the native library is
            // initialised before the first P/Invoke call made from here.
            NativeBase.Init();
        }

        #region "Constructors"

        /// <summary>
        /// Wraps the given handle as is; no check for IntPtr.Zero is made here.
        /// </summary>
        internal ContentGenerator(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        /// <summary>
        /// Always builds a new wrapper, so two calls with the same handle give two distinct managed
        /// objects.
        /// </summary>
        internal static ContentGenerator CreateDynamicObject(IntPtr handle)
        {
            return new ContentGenerator(handle);
        }

        #endregion

        #region "Public methods"

        /// <summary>Save the graphics state.</summary>
        /// <remarks>Save the graphics state which includes all indirect settings for drawing e.g. a paint
        ///  transforming or clipping the coordinate system or even the clipping path itself. Necessary
        /// when you do not want to reset the previous set settings for successive drawings made by
        /// the content generator.</remarks>
        public void Save()
		{
            // Pair every Save with a later Restore. Transforms and clipping set between the two
            // are dropped again on Restore, so later drawing is unaffected.
            if (!PtxPdfContent_ContentGenerator_Save(Handle))
                NativeBase.ThrowLastError();
        }

        /// <summary>Restore the graphics state.</summary>
        /// <remarks>Restore the graphics state which restores all indirect settings for drawing e.g. a paint
        ///  transforming or clipping the coordinate system or even the clipping path itself.</remarks>
        public void Restore()
        {
            // Returns to the graphics state saved by the most recent Save that has not yet been
            // restored.
            if (!PtxPdfContent_ContentGenerator_Restore(Handle))
                NativeBase.ThrowLastError();
        }

        /// <summary>Concatenate a transformation with the transformation in the graphics state.</summary>
        /// <param name="transform">Transformation matrix to concatenate.</param>
        public void Transform(AffineTransform transform)
        {
            // The matrix is concatenated rather than replaced, so calls compound: scaling by 2
            // twice gives a factor of 4. Wrap the call in Save and Restore to limit its reach.
            if (!PtxPdfContent_ContentGenerator_Transform(Handle, transform))
                NativeBase.ThrowLastError();
        }

        /// <summary>Draw an image into a given target rectangle.</summary>
        /// <param name="image">Image to draw.</param>
        /// <param name="targetRect"> Rectangle to place the image into.</param>
        public void PaintImage(Image image, Rectangle targetRect)
        {
            // Reject null here, since reading image.Handle would otherwise fail with a
            // NullReferenceException before the native call.
            if (image is null)
                throw new ArgumentNullException(nameof(image));
            if (!PtxPdfContent_ContentGenerator_PaintImage(Handle, image.Handle, targetRect))
                NativeBase.ThrowLastError();
        }

        /// <summary>Draw an image mask into a given target rectangle with color filling the paint.</summary>
        /// <param name="imageMask">Image mask to draw.</param>
        /// <param name="targetRect"> Rectangle to place the image mask into.</param>
        /// <param name="paint">Paint to color the image with.</param>
        public void PaintImageMask(ImageMask imageMask, Rectangle targetRect, TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Paint paint)
        {
            if (imageMask is null)
                throw new ArgumentNullException(nameof(imageMask));
            if (paint is null)
                throw new ArgumentNullException(nameof(paint));
            // Both the mask and the paint are required. targetRect is a value type and is passed
            // by readonly reference, so it needs no check.
            if (!PtxPdfContent_ContentGenerator_PaintImageMask(Handle, imageMask.Handle, targetRect, paint.Handle))
                NativeBase.ThrowLastError();
        }

        /// <summary>Paint a path fill and/or stroke painting the inner and/or outer part of the path.</summary>
        /// <param name="path">Path to paint.</param>
        /// <param name="fill">Settings for painting the inner part.</param>
        /// <param name="stroke">Settings for painting the outer part.</param>
        public void PaintPath(TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Path path, Fill fill, Stroke stroke)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));
            // Only path is required. A null fill or stroke is sent as IntPtr.Zero, so either
            // painting step can be left out.
            if (!PtxPdfContent_ContentGenerator_PaintPath(Handle, path.Handle, fill != null ? fill.Handle : IntPtr.Zero, stroke != null ? stroke.Handle : IntPtr.Zero))
                NativeBase.ThrowLastError();
        }

        /// <summary>Paint text.</summary>
        /// <param name="text">Text to paint.</param>
        public void PaintText(Text text)
        {
            if (text is null)
                throw new ArgumentNullException(nameof(text));
            if (!PtxPdfContent_ContentGenerator_PaintText(Handle, text.Handle))
                NativeBase.ThrowLastError();
        }

        /// <summary>Clip a path restricting the drawing area, e.g. by drawing an image within the
        /// given path (the path wouldn't be filled or stroked, it only restricts the
        /// drawing area).</summary>
        /// <param name="path">Path to use for clipping.</param>
        /// <param name="insideRule">Winding order rule which determines the inner and
        /// outer region in the vector path.</param>
        public void ClipWithPath(TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Path path, InsideRule insideRule)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));
            // The clip narrows the current drawing area and stays in force until the next Restore.
            // Clip inside a Save/Restore pair when later drawing must not be limited.
            if (!PtxPdfContent_ContentGenerator_ClipWithPath(Handle, path.Handle, insideRule))
                NativeBase.ThrowLastError();
        }

        /// <summary>Clip text using the text rendering mode 'clip' additionally to the current setting.</summary>
        /// <param name="text">Text to use for clipping.</param>
        public void ClipWithText(Text text)
        {
            if (text is null)
                throw new ArgumentNullException(nameof(text));
            // Like ClipWithPath, the effect lasts until the graphics state is restored.
            if (!PtxPdfContent_ContentGenerator_ClipWithText(Handle, text.Handle))
                NativeBase.ThrowLastError();
        }

        /// <summary>Paint an XFormObject.</summary>
        /// <param name="group">Group which wraps the XFormObject.</param>
        /// <param name="targetRect">Target rectangle in the initialized used coordinate system. If
        /// NULL all content elements inside the group are appended.</param>
        /// <param name="transparency">Transparency to use for drawing the group.</param>
        public void PaintGroup(Group group, Rectangle? targetRect, Transparency transparency)
        {
            if (group is null)
                throw new ArgumentNullException(nameof(group));
            // The array from NullableToArray is a temporary, so anything the native side writes
            // back through [In, Out] is discarded. A null transparency is sent as IntPtr.Zero.
            if (!PtxPdfContent_ContentGenerator_PaintGroup(Handle, group.Handle, NativeObject.NullableToArray(targetRect), transparency != null ? transparency.Handle : IntPtr.Zero))
                NativeBase.ThrowLastError();
        }

        /// <summary>Append a ContentElement.</summary>
        /// <remarks>Append a ContentElement to the content with which the ContentGenerator was initialised.
        /// Depending on the prepend setting given when the content generator was created, the element is
        /// inserted after the last content element or at the start of the content.</remarks>
        /// <param name="contentElement">ContentElement which should be appended.</param>
        public void AppendContentElement(ContentElement contentElement)
        {
            if (contentElement is null)
                throw new ArgumentNullException(nameof(contentElement));
            // Whether the element goes to the start or the end is fixed by the prepend flag given
            // at construction, not by this call.
            if (!PtxPdfContent_ContentGenerator_AppendContentElement(Handle, contentElement.Handle))
                NativeBase.ThrowLastError();
        }

		#endregion

        #region "Constructors"

        /// <summary>Initializes a new instance of the <see cref="Pdf.Content.ContentGenerator"/> class.</summary>
        /// <param name="content">Content to modify.</param>
        /// <param name="prepend">Specify whether to insert content elements at the start or at the end
        /// of the existing content</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "TalvoDor.BraviRen.PdfToolbox.Pdf.Content.ContentGenerator.#.ctor(System.IntPtr)", Justification = "Called for initialing the handle")]
        public ContentGenerator(Content content, bool prepend)
            : this(NewHelper(content, prepend))
        {
        }

        #region "NewHelper"

        [SuppressMessage("SonarQube", "S2637:\"NonNullable\" annotation is violated by passing null argument", Justification = "Returned value of internal constructor is checked")]
        [SuppressMessage("SonarQube", "S2223:Change the visibility of 'NewHelper' or make it 'const' or 'readonly'", Justification = "Cannot resolve conflict between \"S3011\" and \"S2386\"")]
        static IntPtr NewHelper(Content content, bool prepend)
        {
            // A chained constructor call cannot be preceded by statements. This helper therefore
            // validates the argument and creates the native handle before this(IntPtr) runs.
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            IntPtr handle = PtxPdfContent_ContentGenerator_New(content.Handle, prepend);
            // A zero handle means creation failed and is turned into an exception.
            if (handle == IntPtr.Zero)
                NativeBase.ThrowLastError();

            return handle;
        }

        #endregion

        #endregion
		
        #region "Public destructor"

		/// <summary>Closes the content generator and finishes the content.</summary>
        public void Dispose()
        {
            try
            {
                // Close finishes the content, so output written through this generator is complete
                // only after Dispose has run. Here the error lookup is called with true.
                if (!PtxPdfContent_ContentGenerator_Close(Handle))
                    NativeBase.ThrowLastError(true);
            }
            finally
            {
                // The finally block runs even when Close fails, so finalization is always
                // suppressed and the handle cleared. A second Dispose call then passes IntPtr.Zero
                // to Close.
                GC.SuppressFinalize(this);
                Handle = IntPtr.Zero;
            }
        }

		#endregion
    }
}
