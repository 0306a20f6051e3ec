using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// Represents a sub-form node of a PDF form.
    /// </summary>
	public class SubForm : FieldNode
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_SubForm_GetChildren(System.IntPtr handle);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_SubForm_Create(System.IntPtr targetDocument);
	
		internal SubForm(System.IntPtr handle) : base(handle)
		{
		}
	
		/// <summary>
		/// There is no type lookup here: every handle becomes a SubForm.
		/// </summary>
		internal static SubForm CreateDynamicObject(System.IntPtr handle)
		{
			return new SubForm(handle);
		}

		/// <summary>
		/// Gets the child nodes of this node.
		/// </summary>
		public FieldNodeMap Children
		{
			get
			{
				var __ret = PtxPdfForms_SubForm_GetChildren(Handle);
				// The call cannot return null if it succeeded.
				if (__ret == System.IntPtr.Zero)
				{
					// Failure is signalled only by a zero handle. Passing false treats it as an
					// error in every case.
					NativeBase.ThrowLastError(false);
				}
				return FieldNodeMap.CreateDynamicObject(__ret);
			}
		}

		/// <summary>
		/// Creates a new sub form for use in a new PDF document.
		/// </summary>
		/// <param name="targetDocument">The PDF document in which to create the new field.</param>
		/// <returns>A new sub form object.</returns>
		public static SubForm Create(Document targetDocument)
		{
			// This is checked before Init, so a null document is rejected without touching the
			// native library.
			if (targetDocument == null)
			{
				throw new ArgumentNullException("targetDocument");
			}
			// The static factory initializes the library before its first native call. Instance
			// members never do this.
			NativeBase.Init();
			var __ret = PtxPdfForms_SubForm_Create(targetDocument.Handle);
			// The call cannot return null if it succeeded.
			if (__ret == System.IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			// This resolves to SubForm's own factory, so the result is always a SubForm.
			return CreateDynamicObject(__ret);
		}
	}
}
