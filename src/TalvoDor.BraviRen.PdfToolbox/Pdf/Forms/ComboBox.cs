/*
 * Wraps a native combo box form field. Each property passes the object's Handle to a PdfToolbox
 * export and treats false, a zero handle or a zero size as a possible failure, which it hands to
 * Internal.NativeBase.ThrowLastError. Getters pass true to that call, while setters and Create
 * pass false. Create is the only member here that runs NativeBase.Init, and it wraps the handle it
 * gets back through CreateDynamicObject. Text is read in two calls: the first asks for the buffer
 * size, the second fills a StringBuilder of that capacity.
 */
namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Represents a combo box form field.
    /// </summary>
    public class ComboBox : ChoiceField
    {
        #region Definitions

        /// <summary>
        /// These are the native entry points. Each takes the handle of an existing combo box,
        /// except Create, which takes the handle of the target document.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_ComboBox_GetCanEdit(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_ComboBox_SetCanEdit(IntPtr handle, bool canEdit);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdfForms_ComboBox_GetChosenItem(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_ComboBox_SetChosenItem(IntPtr handle, IntPtr chosenItem);

        /// <summary>
        /// Called first with a null buffer and size zero to learn the required length, then again
        /// with a buffer of that length.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern UIntPtr PtxPdfForms_ComboBox_GetEditableItemNameW(IntPtr handle, System.Text.StringBuilder editableItemNameBuffer, UIntPtr editableItemNameSize);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_ComboBox_SetEditableItemNameW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string editableItemName);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdfForms_ComboBox_Create(IntPtr targetDocument);

        #endregion

        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal ComboBox(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Wraps the handle directly, with no native type query; new hides the inherited static
        /// factory of the same name.
        /// </summary>
        internal static new ComboBox CreateDynamicObject(IntPtr handle)
        {
            return new ComboBox(handle);
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Returns or sets whether the user can enter a custom value into this <see cref="ComboBox"/>.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                var res = PtxPdfForms_ComboBox_GetCanEdit(Handle);

                // False is both a legal value and the failure signal, so ThrowLastError decides
                // which it is; if that call returns, false is passed back as the value.
                if (!res)
                    Internal.NativeBase.ThrowLastError(true);

                return res;
            }
            set
            {
                if (!PtxPdfForms_ComboBox_SetCanEdit(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }

        /// <summary>
        ///     Returns or sets the chosen item of this <see cref="ComboBox"/>.
        /// </summary>
        public ChoiceItem ChosenItem
        {
            get
            {
                var handle = PtxPdfForms_ComboBox_GetChosenItem(Handle);
                // A zero handle is treated as a possible failure; if ThrowLastError does not
                // throw, the property reports no chosen item as null.
                if (handle == IntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(true);
                    return null;
                }

                return ChoiceItem.CreateDynamicObject(handle);
            }
            set
            {
                // A null item is sent to the native side as IntPtr.Zero.
                if (!PtxPdfForms_ComboBox_SetChosenItem(Handle, value != null ? value.Handle : IntPtr.Zero))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }

        /// <summary>
        ///     Returns or sets the name of the editable item of this <see cref="ComboBox"/>.
        /// </summary>
        public string EditableItemName
        {
            get
            {
                // This probe call passes a null buffer and size zero and gets back the capacity
                // needed. Zero means failure or nothing to read, and the getter returns null when
                // ThrowLastError does not throw.
                var expectedSize = PtxPdfForms_ComboBox_GetEditableItemNameW(Handle, null, UIntPtr.Zero);
                if (expectedSize == UIntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(true);
                    return null;
                }

                // For example, a reported size of 12 yields a builder with capacity 12, which the
                // second call fills; that call's return value is not checked.
                var editableItemName = new System.Text.StringBuilder((int)expectedSize.ToUInt32());
                PtxPdfForms_ComboBox_GetEditableItemNameW(Handle, editableItemName, expectedSize);
                return editableItemName.ToString();
            }
            set
            {
                if (!PtxPdfForms_ComboBox_SetEditableItemNameW(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        ///     Creates a new <see cref="ComboBox"/> object in the specified document.
        /// </summary>
        /// <param name="targetDocument">Must be a valid document object.</param>
        public static ComboBox Create(Document targetDocument)
        {
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));

            Internal.NativeBase.Init();
            // Init runs before the native call because Create is a static entry point and does not
            // start from an already wrapped object.
            var handle = PtxPdfForms_ComboBox_Create(targetDocument.Handle);
            if (handle == IntPtr.Zero)
                Internal.NativeBase.ThrowLastError(false);

            return CreateDynamicObject(handle);
        }
        #endregion Methods
    }
}
