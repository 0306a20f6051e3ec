/*
 * Wraps a native generator that appends subpaths to a Path. The constructor binds it to the path's
 * handle. MoveTo starts a subpath, LineTo extends it from the current point, and CloseSubpath ends
 * it with a line back to its start. Each of these calls turns a false native return into an
 * exception built from the library's last error. Dispose closes the generator, which finishes the
 * path, and zeroes the handle, so a using block is what completes the path.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>Adds subpaths to a <see cref="Path"/>.</summary>
	public class PathGenerator : NativeObject, IDisposable
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_PathGenerator_New(IntPtr path);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfContent_PathGenerator_MoveTo(IntPtr handle, in Point target);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfContent_PathGenerator_LineTo(IntPtr handle, in Point target);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfContent_PathGenerator_CloseSubpath(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfContent_PathGenerator_Close(IntPtr handle);

		/// <summary>Starts adding to <paramref name="path"/>.</summary>
		public PathGenerator(Path path) : base(NewHelper(path))
		{
		}

		/// <summary>
		/// Checks path before any native call, so a null path gives ArgumentNullException and not a
		/// native error.
		/// </summary>
		private static IntPtr NewHelper(Path path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			IntPtr handle = PtxPdfContent_PathGenerator_New(path.Handle);
			if (handle == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return handle;
		}

		/// <summary>Begins a new subpath at <paramref name="target"/>.</summary>
		public void MoveTo(Point target)
		{
			if (!PtxPdfContent_PathGenerator_MoveTo(Handle, in target))
				NativeBase.ThrowLastError();
		}

		/// <summary>Adds a straight line from the current point to <paramref name="target"/>.</summary>
		public void LineTo(Point target)
		{
			if (!PtxPdfContent_PathGenerator_LineTo(Handle, in target))
				NativeBase.ThrowLastError();
		}

		/// <summary>Closes the current subpath with a line back to its start.</summary>
		public void CloseSubpath()
		{
			if (!PtxPdfContent_PathGenerator_CloseSubpath(Handle))
				NativeBase.ThrowLastError();
		}

		/// <summary>Finishes the path.</summary>
		public void Dispose()
		{
			try
			{
				// A false close is tolerated when no last error is set: ThrowLastError(true)
				// returns on Success and throws otherwise.
				if (!PtxPdfContent_PathGenerator_Close(Handle))
					NativeBase.ThrowLastError(true);
			}
			finally
			{
				// Runs even if closing throws; the finalizer is skipped and the handle zeroed, so
				// NativeObject's finalizer never releases this generator.
				GC.SuppressFinalize(this);
				Handle = IntPtr.Zero;
			}
		}
	}
}
