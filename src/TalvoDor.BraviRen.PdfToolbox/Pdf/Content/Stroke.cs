using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>Provides settings for painting mode stroke: the paint and the line width.</summary>
	public class Stroke : NativeObject
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Stroke_New(IntPtr paint, double lineWidth);

		internal Stroke(IntPtr handle) : base(handle) { }

		internal static Stroke CreateDynamicObject(IntPtr handle)
		{
			return new Stroke(handle);
		}

		/// <summary>Initializes a new instance of the <see cref="Stroke"/> class.</summary>
		/// <param name="paint">Paint to use.</param>
		/// <param name="lineWidth">Width of the line.</param>
		public Stroke(Paint paint, double lineWidth) : this(NewHelper(paint, lineWidth))
		{
		}

		private static IntPtr NewHelper(Paint paint, double lineWidth)
		{
			if (paint == null)
				throw new ArgumentNullException(nameof(paint));
			NativeBase.Init();
			IntPtr handle = PtxPdfContent_Stroke_New(paint.Handle, lineWidth);
			if (handle == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return handle;
		}
	}
}
