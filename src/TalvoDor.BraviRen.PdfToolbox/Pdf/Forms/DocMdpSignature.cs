namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Represents a signature field that is used for DocMDP.
    /// 
    ///     DocumentMDP provides a mechanism for signing a PDF document in such a way 
    ///     that changes to the document can be detected. The signature is specified to 
    ///     capture the entire PDF file, including all revisions. Any change after signing 
    ///     shall invalidate the signature. The only exception is that additional signatures 
    ///     (not certifications) may be applied subsequently.
    /// 
    ///     There is only one arbiter (i.e. signature field) for a document but multiple signing 
    ///     events can occur. However, it is possible for the arbiter to forbid certain modifications. 
    ///     This is done by placing a signed DocMDP object in the catalog dictionary.
    /// </summary>
    public class DocMdpSignature : Signature
    {
        #region Definitions

        /// <summary>
        /// The native function returns the enum directly, so its member values must match the
        /// native codes.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern Pdf.Forms.MdpPermissions PtxPdfForms_DocMdpSignature_GetPermissions(IntPtr handle);

        #endregion

        #region Constructors
        /// <summary>
        ///     For internal use.
        /// </summary>
        internal DocMdpSignature(IntPtr handle)
            : base(handle)
        {
        }

        internal static new DocMdpSignature CreateDynamicObject(IntPtr handle)
        {
            return new DocMdpSignature(handle);
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Read-only. Provides the required permissions defined by the document object model (DOM).
        /// </summary>
        public Pdf.Forms.MdpPermissions Permissions
        {
            get
            {
                var res = PtxPdfForms_DocMdpSignature_GetPermissions(Handle);

                // Zero goes through the error check because the enum has no separate failure
                // value; non-zero results are returned unchanged.
                if((int)res == 0)
                    Internal.NativeBase.ThrowLastError(true);

                return res;
            }
        }
        #endregion Properties
    }
}
