namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using Internal;

	/// <summary>
	/// List of file reference objects.
	/// </summary>
	public class FileReferenceList: NativeObject, IList<FileReference>
	{
		/// <summary>
		/// This reads the native list live through the indexer and Count. Nothing is copied, so
		/// changes made during enumeration are seen.
		/// </summary>
		private class NativeListEnumerator: IEnumerator<FileReference>
		{
			private readonly IList<FileReference> list;
			private int index = -1;

			public NativeListEnumerator(IList<FileReference> list)
			{
				this.list = list;
			}

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				// Count is queried anew on every step, so items added meanwhile extend the
				// enumeration.
				return ++this.index < this.list.Count;
			}

			public void Reset()
			{
				this.index = -1;
			}

			public FileReference Current
			{
				get
				{
					// Each access builds a new FileReference wrapper for the same native entry.
					return this.list[this.index];
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}
		}


		internal FileReferenceList(IntPtr handle) : base(handle)
		{
		}

		internal static FileReferenceList CreateDynamicObject(IntPtr handle)
		{
			return new FileReferenceList(handle);
		}


		/// <summary>
		/// Gets an enumerator for all file reference objects in the list.
		/// </summary>
		/// <returns>An enumerator for all file reference objects in the list.</returns>
		public IEnumerator<FileReference> GetEnumerator()
		{
			return new NativeListEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}


        /// <summary>
        /// Adds a file reference object to the list.
        /// </summary>
        /// <param name="item">File reference object to add to the list.</param>
        public void Add(FileReference item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (!PtxPdf_FileReferenceList_Add(Handle, item.Handle))
                Internal.NativeBase.ThrowLastError();
        }


		/// <summary>
		/// Clears the list.
		/// </summary>
		void ICollection<FileReference>.Clear()
		{
			// Only appending is supported. Clear, Remove, RemoveAt, Insert and the indexer setter
			// all throw, and Clear, Remove and RemoveAt are reachable only through the interface.
			throw new NotSupportedException("Clear is not implemented for this list.");
		}


		/// <summary>
		/// Searches the list for a file reference object.
		/// </summary>
		/// <param name="item">File reference object to look for in the list.</param>
		/// <returns><see langword="true"/> if the list contains the file reference object.</returns>
		public bool Contains(FileReference item)
		{
			return IndexOf(item) != -1;
		}


		/// <summary>
		/// Copies all file reference objects to an array starting at the specified array index.
		/// </summary>
		/// <param name="array">Array to copy the file reference objects to.</param>
		/// <param name="arrayIndex">Index in the array at which to start the copy.</param>
		public void CopyTo(FileReference[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));

			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(arrayIndex), "arrayIndex can not be less than zero.");

			// Count is read once for this check. The copy below enumerates again, with fresh Count
			// calls on each step.
			if (arrayIndex + this.Count > array.Length)
				throw new ArgumentException("The number of elements in the list exceeds the size of the array.");

			foreach (var item in this)
			{
				array[arrayIndex++] = item;
			}
		}


		/// <summary>
		/// Removes a file reference object from the list.
		/// </summary>
		/// <param name="item">File reference object to remove from the list.</param>
		/// <returns><see langword="true"/> if the object was removed successfully. Returns <see langword="false"/> if the object is 
		/// not found in the list.</returns>
		bool ICollection<FileReference>.Remove(FileReference item)
		{
			throw new NotSupportedException("Remove is not implemented for this list.");
		}


		/// <summary>
		/// Gets the number of file reference objects in the list.
		/// </summary>
		public int Count
		{
			get
			{
				int count = PtxPdf_FileReferenceList_GetCount(Handle);
				// -1 is the native error result, and any other value is the element count.
				if (count == -1)
					Internal.NativeBase.ThrowLastError();

				return count;
			}
		}


		/// <summary>
		/// Gets if the list is read-only. 
		/// </summary>
		public bool IsReadOnly
		{
            get;
            set;
		}


		/// <summary>
		/// Gets the index of a file reference object in the list.
		/// </summary>
		/// <param name="item">File reference object to get the index for.</param>
		/// <returns>Zero-based index of the file reference object or -1 if the object is not found in the list.</returns>
		public int IndexOf(FileReference item)
		{
			// Unlike Count, a -1 error result is not thrown here. The loop does not run and -1 is
			// returned.
			int count = PtxPdf_FileReferenceList_GetCount(Handle);
			for (int i = 0; i < count; ++i)
			{
				// this[i] returns a new wrapper on each call, so a match depends on how Equals
				// compares wrappers, not on instance identity.
				if (this[i].Equals(item))
					return i;
			}

			return -1;
		}


		/// <summary>
		/// Inserts a file reference object into the list at the specified index.
		/// </summary>
		/// <param name="index">Zero-based index at which to insert the file reference object.</param>
		/// <param name="item">File referebce object to insert into the list.</param>
		public void Insert(int index, FileReference item)
		{
			throw new NotSupportedException("Insert is not implemented for this list.");
		}


		/// <summary>
		/// Removes a file reference object at the specified index from the list.
		/// </summary>
		/// <param name="index">Zero-based index of the file reference object to remove from the list.</param>
		void IList<FileReference>.RemoveAt(int index)
		{
			throw new NotSupportedException("Remove is not implemented for this list.");
		}


		/// <summary>
		/// Gets the file reference object at a specific index.
		/// </summary>
		/// <param name="index">Zero-based index of the file reference object to get.</param>
		/// <returns>File reference object at the specified index.</returns>
		public FileReference this[int index]
		{
			get
			{
                // The index is passed on unchecked, and a zero handle is treated as an error.
                IntPtr handle = PtxPdf_FileReferenceList_Get(Handle, index);
                if (handle == IntPtr.Zero)
                    Internal.NativeBase.ThrowLastError();

                return FileReference.CreateDynamicObject(handle);
			}
			set
			{
				throw new NotSupportedException("Set is not implemented for this list.");
			}
		}


        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdf_FileReferenceList_Get(IntPtr handle, int index);
		
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern int PtxPdf_FileReferenceList_GetCount(IntPtr handle);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool PtxPdf_FileReferenceList_Add(IntPtr handle, IntPtr obj);
	}
}
