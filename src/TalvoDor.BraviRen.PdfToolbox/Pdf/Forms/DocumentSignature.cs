namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;

    /// <summary>
    ///     Represents a Document Signature in a PDF form.
    /// </summary>
    public class DocumentSignature : Signature
    {
        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal DocumentSignature(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Hides the base factory and always yields a DocumentSignature, with no native type query.
        /// </summary>
        internal static new DocumentSignature CreateDynamicObject(IntPtr handle)
        {
            return new DocumentSignature(handle);
        }
        #endregion
    }
}
