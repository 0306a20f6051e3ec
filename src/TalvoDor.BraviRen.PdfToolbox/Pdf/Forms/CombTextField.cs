namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Represents a comb text field form field.
    /// </summary>
    public class CombTextField : TextField
    {
        #region Definitions

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern int PtxPdfForms_CombTextField_GetMaxLength(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool PtxPdfForms_CombTextField_SetMaxLength(IntPtr handle, int maxLength);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IntPtr PtxPdfForms_CombTextField_Create(IntPtr targetDocument, int maxLength);

        #endregion

        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal CombTextField(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Hides the base factory with `new` and always builds a CombTextField, without asking the
        /// native side for a type code.
        /// </summary>
        internal static new CombTextField CreateDynamicObject(IntPtr handle)
        {
            return new CombTextField(handle);
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Returns or sets the maximum length of this <see cref="CombTextField"/>.
        /// </summary>
        public int MaxLength
        {
            get
            {
                // Zero is treated as the failure signal. A valid comb length is positive, so it
                // cannot clash with a real value.
                var res = PtxPdfForms_CombTextField_GetMaxLength(Handle);

                if (res == 0)
                    Internal.NativeBase.ThrowLastError(true);

                return res;
            }
            set
            {
                if (!PtxPdfForms_CombTextField_SetMaxLength(Handle, value))
                    Internal.NativeBase.ThrowLastError(false);
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        ///     Creates a new <see cref="CombTextField"/> object in the specified document.
        /// </summary>
        /// <param name="targetDocument">Must be a valid document object.</param>
        /// <param name="maxLength">Must be a positive non-zero number.</param>
        public static CombTextField Create(Document targetDocument, int maxLength)
        {
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));

            // Static factories call Init because they can run before any handle exists; the
            // instance members here never call it.
            Internal.NativeBase.Init();
            // The requested length goes to native code unchecked, so the positive-length rule is
            // enforced only there.
            var handle = PtxPdfForms_CombTextField_Create(targetDocument.Handle, maxLength);
            if(handle == IntPtr.Zero)
                Internal.NativeBase.ThrowLastError(false);

            return CreateDynamicObject(handle);
        }
        #endregion Methods
    }
}
