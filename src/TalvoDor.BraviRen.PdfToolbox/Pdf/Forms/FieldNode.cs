/*
 * Base wrapper for the nodes of a form hierarchy, which holds its native handle through
 * Internal.NativeObject. It reads and writes the display and export names in two calls, first
 * getting the size and then filling a buffer. It copies a node into another document and turns any
 * handle into the most specific managed subclass through CreateDynamicObject. Copy is the static
 * entry point: it checks both arguments, runs NativeBase.Init, calls the native copy and passes
 * the new handle to CreateDynamicObject. Subclasses such as Field hide that factory with their own
 * type query.
 */
namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Represents a node in a form hierarchy.
    /// </summary>
    public class FieldNode : Internal.NativeObject
    {
        #region Definitions

        /// <summary>
        /// The name getters call these twice: once with a null buffer and size zero to get the
        /// length, and once with a buffer of that length.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern UIntPtr PtxPdfForms_FieldNode_GetDisplayNameW(IntPtr handle, System.Text.StringBuilder displayNameBuffer, UIntPtr displayNameSize);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_FieldNode_SetDisplayNameW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string displayName);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern UIntPtr PtxPdfForms_FieldNode_GetExportNameW(IntPtr handle, System.Text.StringBuilder exportNameBuffer, UIntPtr exportNameSize);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_FieldNode_SetExportNameW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string exportName);

        /// <summary>
        /// Takes the target document handle first and the source node handle second; the handle it
        /// returns is wrapped as the copy.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdfForms_FieldNode_Copy(IntPtr targetDocument, IntPtr fieldNode);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern int PtxPdfForms_FieldNode_GetType(IntPtr handle);

        /// <summary>
        /// These are the codes from PtxPdfForms_FieldNode_GetType. With SubForm at 1 and Field at
        /// 2, each field kind sits two above its number in Field's FieldType; for example, ComboBox
        /// is 11 here and 9 there.
        /// </summary>
        private enum FieldNodeType
        {
            FieldNode = 0,
            SubForm = 1,
            Field = 2,
            TextField = 3,
            GeneralTextField = 4,
            CombTextField = 5,
            PushButton = 6,
            CheckBox = 7,
            RadioButtonGroup = 8,
            ChoiceField = 9,
            ListBox = 10,
            ComboBox = 11,
        }

        #endregion

        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal FieldNode(IntPtr handle)
            : base (handle)
        {
        }

        /// <summary>
        /// Queries the native node type and builds the matching wrapper, so a handle with code 11
        /// comes back as a ComboBox typed as FieldNode; callers must downcast to reach subclass
        /// members.
        /// </summary>
        internal static FieldNode CreateDynamicObject(IntPtr handle)
        {
            switch ((FieldNodeType)PtxPdfForms_FieldNode_GetType(handle))
            {
                case FieldNodeType.FieldNode:
                    return new FieldNode(handle);
                case FieldNodeType.SubForm:
                    return new SubForm(handle);
                case FieldNodeType.Field:
                    return new Field(handle);
                case FieldNodeType.TextField:
                    return new TextField(handle);
                case FieldNodeType.GeneralTextField:
                    return new GeneralTextField(handle);
                case FieldNodeType.CombTextField:
                    return new CombTextField(handle);
                case FieldNodeType.PushButton:
                    return new PushButton(handle);
                case FieldNodeType.CheckBox:
                    return new CheckBox(handle);
                case FieldNodeType.RadioButtonGroup:
                    return new RadioButtonGroup(handle);
                case FieldNodeType.ChoiceField:
                    return new ChoiceField(handle);
                case FieldNodeType.ListBox:
                    return new ListBox(handle);
                case FieldNodeType.ComboBox:
                    return new ComboBox(handle);
                // Unlisted codes yield null, which Copy passes on to its caller unchanged.
                default:
                    return null;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Returns or sets the name of this node displayed in the graphical user interface
        ///     (GUI) of PDF viewers.
        /// </summary>
        public string DisplayName
        {
            get
            {
                var expectedSize = PtxPdfForms_FieldNode_GetDisplayNameW(Handle, null, UIntPtr.Zero);
                // Zero from the size probe signals failure or no name; when ThrowLastError
                // returns, the property yields null.
                if (expectedSize == UIntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(true);
                    return null;
                }

                // For example, a probe result of 8 gives a builder with capacity 8, which the
                // second call fills before ToString produces the name; that call's return value is
                // not checked.
                var displayName = new System.Text.StringBuilder((int)expectedSize.ToUInt32());
                PtxPdfForms_FieldNode_GetDisplayNameW(Handle, displayName, expectedSize);
                return displayName.ToString();
            }
            set
            {
                // The string is marshalled as a wide, null-terminated LPWStr, and a false result
                // is treated as failure.
                if (!PtxPdfForms_FieldNode_SetDisplayNameW(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }

        /// <summary>
        ///     Returns or sets the name that is to be used when exporting data from this node.
        /// </summary>
        public string ExportName
        {
            get
            {
                var expectedSize = PtxPdfForms_FieldNode_GetExportNameW(Handle, null, UIntPtr.Zero);
                // Follows the same probe-then-fill steps as DisplayName, using the export-name
                // entry points.
                if (expectedSize == UIntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(true);
                    return null;
                }

                var exportName = new System.Text.StringBuilder((int)expectedSize.ToUInt32());
                PtxPdfForms_FieldNode_GetExportNameW(Handle, exportName, expectedSize);
                return exportName.ToString();
            }
            set
            {
                if (!PtxPdfForms_FieldNode_SetExportNameW(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        ///     Makes a copy of the specified form field.
        /// </summary>
        /// <param name="targetDocument">Must be a valid document object.</param>
        /// <param name="fieldNode">Must be a valid form field object.</param>
        public static FieldNode Copy(Document targetDocument, FieldNode fieldNode)
        {
            // Both arguments are checked before Init, so a null argument fails at once without
            // touching the native library.
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));
            if (fieldNode == null)
                throw new ArgumentNullException(nameof(fieldNode));

            Internal.NativeBase.Init();
            // A zero handle means the copy failed. A non-zero handle is passed to
            // CreateDynamicObject, so the result's runtime class follows the type code the native
            // side reports for the copy.
            var handle = PtxPdfForms_FieldNode_Copy(targetDocument.Handle, fieldNode.Handle);
            if(handle == IntPtr.Zero)
                Internal.NativeBase.ThrowLastError(false);

            return CreateDynamicObject(handle);
        }
        #endregion Methods
    }
}
