/*
 * Wraps a native form field that has widgets and three flags: read-only, required and
 * do-not-export. CreateDynamicObject asks the native side for a type code and builds the matching
 * managed subclass, so a caller gets a TextField, CheckBox or other wrapper instead of a plain
 * Field. The flag getters treat false as a possible failure and pass true to ThrowLastError, while
 * the setters, Widgets and AddNewWidget pass false. Widgets and AddNewWidget return wrappers built
 * from the handles the native side gives back.
 */
namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Represents a PDF form field.
    /// </summary>
    public class Field : FieldNode
    {
        #region Definitions

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdfForms_Field_GetWidgets(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_Field_GetReadOnly(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_Field_SetReadOnly(IntPtr handle, bool readOnly);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_Field_GetRequired(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_Field_SetRequired(IntPtr handle, bool required);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_Field_GetDoNotExport(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_Field_SetDoNotExport(IntPtr handle, bool doNotExport);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdfForms_Field_AddNewWidget(IntPtr handle, in Geometry.Real.Rectangle boundingBox);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern int PtxPdfForms_Field_GetType(IntPtr handle);

        /// <summary>
        /// These are the codes returned by PtxPdfForms_Field_GetType. They are numbered differently
        /// from FieldNode's FieldNodeType, which puts SubForm and Field before these kinds, so
        /// values of the two enums cannot be used in place of each other.
        /// </summary>
        private enum FieldType
        {
            Field = 0,
            TextField = 1,
            GeneralTextField = 2,
            CombTextField = 3,
            PushButton = 4,
            CheckBox = 5,
            RadioButtonGroup = 6,
            ChoiceField = 7,
            ListBox = 8,
            ComboBox = 9,
        }

        #endregion

        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal Field(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Hides FieldNode.CreateDynamicObject and uses the field-specific type query. For example,
        /// a native code of 3 yields a CombTextField here, while the same 3 from FieldNode's query
        /// yields a TextField.
        /// </summary>
        internal static new Field CreateDynamicObject(IntPtr handle)
        {
            switch ((FieldType)PtxPdfForms_Field_GetType(handle))
            {
                case FieldType.Field:
                    return new Field(handle);
                case FieldType.TextField:
                    return new TextField(handle);
                case FieldType.GeneralTextField:
                    return new GeneralTextField(handle);
                case FieldType.CombTextField:
                    return new CombTextField(handle);
                case FieldType.PushButton:
                    return new PushButton(handle);
                case FieldType.CheckBox:
                    return new CheckBox(handle);
                case FieldType.RadioButtonGroup:
                    return new RadioButtonGroup(handle);
                case FieldType.ChoiceField:
                    return new ChoiceField(handle);
                case FieldType.ListBox:
                    return new ListBox(handle);
                case FieldType.ComboBox:
                    return new ComboBox(handle);
                // A code outside 0 to 9 yields null rather than an exception, so callers get null
                // for any kind this switch does not list.
                default:
                    return null;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Returns the widgets of this <see cref="Field"/>.
        /// </summary>
        public WidgetList Widgets
        {
            get
            {
                // A zero handle is sent to ThrowLastError; otherwise the handle is wrapped by
                // WidgetList.CreateDynamicObject.
                var handle = PtxPdfForms_Field_GetWidgets(Handle);
                if (handle == IntPtr.Zero)
                    Internal.NativeBase.ThrowLastError(false);

                return WidgetList.CreateDynamicObject(handle);
            }
        }

        /// <summary>
        ///     Returns or sets whether this <see cref="Field"/> is read-only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                var res = PtxPdfForms_Field_GetReadOnly(Handle);

                // False is both a legal flag value and the failure signal, so ThrowLastError is
                // consulted; if it returns, false is reported as the value.
                if (!res)
                    Internal.NativeBase.ThrowLastError(true);

                return res;
            }
            set
            {
                if (!PtxPdfForms_Field_SetReadOnly(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }

        /// <summary>
        ///     Returns or sets whether this <see cref="Field"/> is required.
        /// </summary>
        public bool Required
        {
            get
            {
                var res = PtxPdfForms_Field_GetRequired(Handle);

                // Uses the same false-or-failure check as ReadOnly.
                if (!res)
                    Internal.NativeBase.ThrowLastError(true);

                return res;
            }
            set
            {
                if (!PtxPdfForms_Field_SetRequired(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }

        /// <summary>
        ///     Returns or sets whether this <see cref="Field"/> is not exported.
        /// </summary>
        public bool DoNotExport
        {
            get
            {
                var res = PtxPdfForms_Field_GetDoNotExport(Handle);

                // Uses the same false-or-failure check as ReadOnly and Required.
                if(!res)
                    Internal.NativeBase.ThrowLastError(true);

                return res;
            }
            set
            {
                if(!PtxPdfForms_Field_SetDoNotExport(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }

        /// <summary>
        ///     Adds a new widget with the specified bounding box to this <see cref="Field"/>.
        /// </summary>
        /// <returns>The newly created widget.</returns>
        public Widget AddNewWidget(Geometry.Real.Rectangle boundingBox)
        {
            // The rectangle goes to the native side as an in parameter, which is marshalled as a
            // reference to the struct. A zero pointer means no widget was created; a non-zero one
            // is wrapped by Widget.CreateDynamicObject and returned.
            var ptr = PtxPdfForms_Field_AddNewWidget(Handle, boundingBox);
            if (ptr == IntPtr.Zero)
                Internal.NativeBase.ThrowLastError(false);

            return Widget.CreateDynamicObject(ptr);
        }
        #endregion Properties
    }
}
