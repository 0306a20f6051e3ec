/*
 * Wraps a native list of quadrilaterals behind a handle. The public constructor asks the native
 * library for a new empty list, while the internal constructor and CreateDynamicObject wrap a
 * handle the library has already returned. Count, the indexer and Add each make one native call,
 * and when it signals failure (-1 or false) they turn the library's last error into an exception
 * through NativeBase.ThrowLastError. Items travel as Quadrilateral structs, and the indexer
 * receives its struct by reference.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Real
{
	/// <summary>
	/// An ordered list of quadrilaterals, such as the active area of a link or the area of a text markup.
	/// </summary>
	public class QuadrilateralList : NativeObject
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxGeomReal_QuadrilateralList_New();

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern int PtxGeomReal_QuadrilateralList_GetCount(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxGeomReal_QuadrilateralList_Get(IntPtr handle, int index, ref Quadrilateral value);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxGeomReal_QuadrilateralList_Add(IntPtr handle, in Quadrilateral value);

		internal QuadrilateralList(IntPtr handle) : base(handle)
		{
		}

		internal static QuadrilateralList CreateDynamicObject(IntPtr handle)
		{
			return new QuadrilateralList(handle);
		}

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public QuadrilateralList() : this(NewHelper())
		{
		}

		/// <summary>
		/// Runs as the argument of this(...), so a failed creation throws before any handle is
		/// stored, and the finalizer then sees a zero handle and releases nothing.
		/// </summary>
		private static IntPtr NewHelper()
		{
			NativeBase.Init();
			IntPtr ret = PtxGeomReal_QuadrilateralList_New();
			if (ret == IntPtr.Zero)
				NativeBase.ThrowLastError(false);
			return ret;
		}

		public int Count
		{
			get
			{
				int ret = PtxGeomReal_QuadrilateralList_GetCount(Handle);
				// -1 is the native failure value; any other number is the count.
				if (ret == -1)
					NativeBase.ThrowLastError(false);
				return ret;
			}
		}

		public Quadrilateral this[int index]
		{
			get
			{
				Quadrilateral ret = default(Quadrilateral);
				// The native getter fills ret through the reference; ThrowLastError(false) always
				// throws, so a default struct is never returned on failure.
				if (!PtxGeomReal_QuadrilateralList_Get(Handle, index, ref ret))
					NativeBase.ThrowLastError(false);
				return ret;
			}
		}

		public void Add(Quadrilateral item)
		{
			// False means the native add failed, and the last error is thrown.
			if (!PtxGeomReal_QuadrilateralList_Add(Handle, in item))
				NativeBase.ThrowLastError(false);
		}
	}
}
