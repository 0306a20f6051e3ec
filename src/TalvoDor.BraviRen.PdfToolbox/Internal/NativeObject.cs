using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Internal
{
	/// <summary>
	/// Base class of every object that wraps a handle of the native library.
	/// </summary>
	public class NativeObject
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall)]
		private static extern void Ptx_Release(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall)]
		private static extern bool Ptx_Equals(IntPtr handle, IntPtr other);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall)]
		private static extern int Ptx_GetHashCode(IntPtr handle);

		internal NativeObject(IntPtr handle)
		{
			Handle = handle;
		}

		~NativeObject()
		{
			if (Handle != IntPtr.Zero)
				Ptx_Release(Handle);
		}

		internal IntPtr Handle { get; set; }

		/// <summary>
		/// Two wrappers are equal when they stand for the same PDF object.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			NativeObject other = obj as NativeObject;
			if (other == null || other.Handle == IntPtr.Zero || Handle == IntPtr.Zero)
				return false;
			return Ptx_Equals(Handle, other.Handle);
		}

		/// <summary>
		/// A hash code that is the same for wrappers of the same PDF object.
		/// </summary>
		public override int GetHashCode()
		{
			return Handle == IntPtr.Zero ? 0 : Ptx_GetHashCode(Handle);
		}

		internal static T[] NullableToArray<T>(T? value) where T : struct
		{
			return value.HasValue ? new T[] { value.Value } : null;
		}
	}
}
