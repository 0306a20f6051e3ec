/*
 * Wraps a native link annotation that opens a URI. The Uri getter calls the native function twice:
 * once with no buffer to get the size, then again to fill a buffer of that size. The setter passes
 * the string to native code after a null check. Two factories build a link in a target document,
 * one from a bounding rectangle and one from a list of quadrilaterals. Both check for null
 * arguments, initialize the native layer, call the native constructor and wrap the resulting
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	public class WebLink : Link
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern UIntPtr PtxPdfNav_WebLink_GetUriW(IntPtr handle, StringBuilder uriBuffer, UIntPtr uriSize);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_WebLink_SetUriW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string uri);

		/// <summary>
		/// The rectangle is passed by read-only reference through the in modifier; the URI goes as
		/// a null-terminated UTF-16 string.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfNav_WebLink_CreateW(IntPtr targetDocument, in Rectangle boundingBox, [MarshalAs(UnmanagedType.LPWStr)] string uri);

		/// <summary>
		/// The active area is passed as the native handle of a QuadrilateralList.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfNav_WebLink_CreateFromQuadrilateralsW(IntPtr targetDocument, IntPtr activeArea, [MarshalAs(UnmanagedType.LPWStr)] string uri);

		internal WebLink(IntPtr handle) : base(handle) { }

		internal static new WebLink CreateDynamicObject(IntPtr handle)
		{
			return new WebLink(handle);
		}

		/// <summary>
		/// Gets or sets the URI that is opened when the link is clicked.
		/// </summary>
		public string Uri
		{
			get
			{
				// First call with a null buffer only asks for the required size.
				var size = PtxPdfNav_WebLink_GetUriW(Handle, null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
				{
					// Here the error is raised with false, and if ThrowLastError returns,
					// execution continues to the buffer allocation.
					NativeBase.ThrowLastError(false);
				}
				// A reported size of 10 yields a capacity-10 buffer, and the same size is passed
				// to the filling call.
				var buffer = new StringBuilder((int)size.ToUInt32());
				PtxPdfNav_WebLink_GetUriW(Handle, buffer, size);
				return buffer.ToString();
			}
			set
			{
				// Null is rejected in managed code before any native call.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (!PtxPdfNav_WebLink_SetUriW(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		new public static WebLink Create(Document targetDocument, Rectangle boundingBox, String uri)
		{
			if (targetDocument == null)
			{
				throw new ArgumentNullException("targetDocument");
			}
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}
			NativeBase.Init();
			// Native initialization happens before the create call, and a zero handle means
			// creation failed.
			var retVal = PtxPdfNav_WebLink_CreateW(targetDocument.Handle, boundingBox, uri);
			if (retVal == IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return WebLink.CreateDynamicObject(retVal);
		}


		/// <summary>
		/// Builds the link's clickable area from quadrilaterals rather than a single rectangle.
		/// </summary>
		new public static WebLink CreateFromQuadrilaterals(Document targetDocument, QuadrilateralList activeArea, String uri)
		{
			if (targetDocument == null)
			{
				throw new ArgumentNullException("targetDocument");
			}
			if (activeArea == null)
			{
				throw new ArgumentNullException("activeArea");
			}
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}
			NativeBase.Init();
			var retVal = PtxPdfNav_WebLink_CreateFromQuadrilateralsW(targetDocument.Handle, activeArea.Handle, uri);
			if (retVal == IntPtr.Zero)
			{
				// Unlike Create, the error is raised here with true.
				NativeBase.ThrowLastError(true);
			}
			// If ThrowLastError(true) returns without throwing, the method returns null rather
			// than wrapping a zero handle.
			if (retVal == IntPtr.Zero)
			{
				return null;
			}
			return WebLink.CreateDynamicObject(retVal);
		}

	}
}
