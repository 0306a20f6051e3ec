using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a path.
	/// </summary>
	public class Path : NativeObject, IEnumerable<Subpath>
	{
		/// <summary>
		/// The public constructor calls the native New function while chaining to this(...), before
		/// any constructor body runs. A static constructor runs before the first instance is built,
		/// so initialization happens here.
		/// </summary>
		static Path()
		{
			NativeBase.Init();
		}

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Path_New();

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Path_GetIterator(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_PathIterator_GetValue(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_PathIterator_MoveNext(IntPtr handle);

		internal Path(IntPtr handle) : base(handle) { }

		internal new static Path CreateDynamicObject(IntPtr handle)
		{
			return new Path(handle);
		}

		/// <summary>
		/// Creates an empty path with no subpath.
		/// </summary>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public Path() : this(NewHelper()) { }

		private static IntPtr NewHelper()
		{
			var result = PtxPdfContent_Path_New();
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return result;
		}

		/// <summary>
		/// Returns an object that allows subpaths of a path to be enumerated.
		/// </summary>
		/// <returns>An object that allows subpaths to be enumerated.</returns>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public IEnumerator<Subpath> GetEnumerator()
		{
			// Each enumeration gets its own native iterator handle, which the returned enumerator
			// releases on Dispose.
			return new Iterator(NativeGetIterator(), this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private IntPtr NativeGetIterator()
		{
			var result = PtxPdfContent_Path_GetIterator(Handle);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return result;
		}

		private Subpath NativeGetValue(IntPtr iteratorHandle)
		{
			var result = PtxPdfContent_PathIterator_GetValue(iteratorHandle);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return Subpath.CreateDynamicObject(result);
		}

		private Boolean NativeMoveNext(IntPtr iteratorHandle)
		{
			// False means either the end of the subpaths or a failure, so the error check runs
			// with true and the end is then reported as false.
			if (!PtxPdfContent_PathIterator_MoveNext(iteratorHandle))
			{
				NativeBase.ThrowLastError(true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Holds a native iterator handle separate from the path's own handle, and keeps the path
		/// so that every native call goes through it.
		/// </summary>
		private class Iterator : NativeObject, IEnumerator<Subpath>
		{
			private readonly Path iterable;

			public Iterator(IntPtr handle, Path iterable) : base(handle)
			{
				this.iterable = iterable;
			}

			public Boolean MoveNext()
			{
				return iterable.NativeMoveNext(Handle);
			}

			public void Reset()
			{
				// Reset replaces the iterator rather than rewinding it: the old handle is
				// released, then a fresh one is taken from the path.
				CloseHandle(Handle);
				Handle = iterable.NativeGetIterator();
			}

			/// <summary>
			/// Every read of Current makes a native call and returns a new Subpath wrapper.
			/// </summary>
			public Subpath Current => iterable.NativeGetValue(Handle);

			[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			private static extern void Ptx_Release(IntPtr handle);

			private void CloseHandle(IntPtr handle)
			{
				Ptx_Release(handle);
			}

			object IEnumerator.Current => iterable.NativeGetValue(Handle);

			public void Dispose()
			{
				try
				{
					Ptx_Release(Handle);
				}
				finally
				{
					// These steps run even if the release throws: the finalizer is suppressed and
					// Handle is cleared, so the released handle is not used again.
					GC.SuppressFinalize(this);
					Handle = IntPtr.Zero;
				}
			}
		}
	}
}
