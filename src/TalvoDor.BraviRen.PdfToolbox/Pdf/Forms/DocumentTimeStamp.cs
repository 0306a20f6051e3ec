namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;

    /// <summary>
    ///     Represents a document timestamp in a PDF form.
    /// </summary>
    public class DocumentTimeStamp : SignedSignatureField
    {
        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal DocumentTimeStamp(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Hides the base factory and always yields a DocumentTimeStamp, with no native type query.
        /// </summary>
        internal static new DocumentTimeStamp CreateDynamicObject(IntPtr handle)
        {
            return new DocumentTimeStamp(handle);
        }
        #endregion
    }
}
