using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a paint.
	/// </summary>
	public class Paint : NativeObject
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Paint_GetColorSpace(IntPtr handle);

		/// <summary>
		/// Called twice: first with a null buffer and zero size to learn the element count, then
		/// with a buffer of that size.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern UIntPtr PtxPdfContent_Paint_GetColor(IntPtr handle, [Out] Double[] color, UIntPtr colorSize);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Paint_GetTransparency(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Paint_Create(
			IntPtr targetDocument,
			IntPtr colorSpace,
			[In] Double[] color,
			UIntPtr colorSize,
			IntPtr transparency);

		internal Paint(IntPtr handle) : base(handle) { }

		internal new static Paint CreateDynamicObject(IntPtr handle)
		{
			return new Paint(handle);
		}

		/// <summary>
		/// Gets the color space used to specify the paint's color.
		/// </summary>
		public ColorSpace ColorSpace
		{
			get
			{
				var result = PtxPdfContent_Paint_GetColorSpace(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return ColorSpace.CreateDynamicObject(result);
			}
		}

		/// <summary>
		/// Gets the color to be used for painting shapes.
		/// </summary>
		public Double[] Color
		{
			get
			{
				var nRequiredElements = PtxPdfContent_Paint_GetColor(Handle, null, UIntPtr.Zero);
				// The all-ones value marks failure; any other value is the number of color
				// components.
				if (nRequiredElements == (UIntPtr)UInt64.MaxValue)
					NativeBase.ThrowLastError();
				// The checked cast turns a count too large for an array into OverflowException
				// rather than a negative length. For example, a count of 3 gives a three-element
				// array, which the next call fills.
				var color = new Double[checked((Int32)(UInt32)nRequiredElements)];
				PtxPdfContent_Paint_GetColor(Handle, color, nRequiredElements);
				return color;
			}
		}

		/// <summary>
		/// Gets the transparency of this paint.
		/// </summary>
		public Transparency Transparency
		{
			get
			{
				// Zero means either failure or that the paint has no transparency, so the error
				// check is called with true and a zero handle then maps to null.
				var result = PtxPdfContent_Paint_GetTransparency(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError(true);
				return result == IntPtr.Zero ? null : Transparency.CreateDynamicObject(result);
			}
		}

		/// <summary>
		/// Creates a new paint.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="colorSpace"/> or <paramref name="color"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static Paint Create(Document targetDocument, ColorSpace colorSpace, Double[] color, Transparency transparency)
		{
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (colorSpace == null) throw new ArgumentNullException(nameof(colorSpace));
			if (color == null) throw new ArgumentNullException(nameof(color));
			NativeBase.Init();
			// The color count passed to native code is always the array's full length, and a null
			// transparency becomes a zero handle.
			var result = PtxPdfContent_Paint_Create(
				targetDocument.Handle,
				colorSpace.Handle,
				color,
				(UIntPtr)(UInt64)color.Length,
				transparency != null ? transparency.Handle : IntPtr.Zero);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}
	}
}
