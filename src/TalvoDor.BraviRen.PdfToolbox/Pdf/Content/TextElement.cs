/*
 * Exposes a text element's glyphs as an IEnumerable<Glyph> over a native iterator. GetEnumerator
 * asks the library for a fresh iterator handle and wraps it in the nested Iterator. The Iterator
 * calls back into its TextElement's private helpers to advance, to read the current glyph and, on
 * Reset, to get a new handle. Each read of Current queries the native iterator again and returns a
 * new Glyph wrapper. Disposing the iterator releases its native handle and suppresses the
 * finalizer, so the handle is not released twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a text element; enumerating it yields its glyphs.
	/// </summary>
	public class TextElement : ContentElement, IEnumerable<Glyph>
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_TextElement_GetIterator(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_TextElementIterator_GetValue(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfContent_TextElementIterator_MoveNext(IntPtr handle);

		internal TextElement(IntPtr handle) : base(handle) { }

		/// <summary>
		/// Returns an object that enumerates the glyphs of this text element.
		/// </summary>
		public IEnumerator<Glyph> GetEnumerator()
		{
			return new Iterator(NativeGetIterator(), this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private IntPtr NativeGetIterator()
		{
			// A zero handle means the library could not create an iterator, so the last error is
			// thrown.
			var result = PtxPdfContent_TextElement_GetIterator(Handle);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return result;
		}

		private Glyph NativeGetValue(IntPtr iteratorHandle)
		{
			var result = PtxPdfContent_TextElementIterator_GetValue(iteratorHandle);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return Glyph.CreateDynamicObject(result);
		}

		private bool NativeMoveNext(IntPtr iteratorHandle)
		{
			// False means either the end of the glyphs or a failure: ThrowLastError(true) throws
			// only when a last error is set, and otherwise false ends the enumeration.
			if (!PtxPdfContent_TextElementIterator_MoveNext(iteratorHandle))
			{
				NativeBase.ThrowLastError(true);
				return false;
			}
			return true;
		}

		private class Iterator : NativeObject, IEnumerator<Glyph>
		{
			/// <summary>
			/// NativeObject's Ptx_Release import is private, so the iterator declares its own in
			/// order to release its handle on Reset and Dispose.
			/// </summary>
			[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			private static extern void Ptx_Release(IntPtr handle);

			private readonly TextElement iterable;

			public Iterator(IntPtr handle, TextElement iterable) : base(handle)
			{
				this.iterable = iterable;
			}

			public bool MoveNext()
			{
				return iterable.NativeMoveNext(Handle);
			}

			public void Reset()
			{
				// Drops the current native iterator and takes a new one, the same way
				// GetEnumerator starts an enumeration.
				Ptx_Release(Handle);
				Handle = iterable.NativeGetIterator();
			}

			/// <summary>
			/// Not cached; every read makes a native call and creates a new wrapper.
			/// </summary>
			public Glyph Current => iterable.NativeGetValue(Handle);

			object IEnumerator.Current => Current;

			public void Dispose()
			{
				try
				{
					// The finally block runs even if the release throws, so the handle is always
					// zeroed and the finalizer never sees it.
					Ptx_Release(Handle);
				}
				finally
				{
					GC.SuppressFinalize(this);
					Handle = IntPtr.Zero;
				}
			}
		}
	}
}
