namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;

	using Internal;

	/// <summary>
	/// File reference object.
	/// </summary>
	public class FileReference : NativeObject
	{
		internal FileReference(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// This is the single place where native handles become FileReference wrappers. Create,
		/// Copy and the list indexer all go through it.
		/// </summary>
		internal static FileReference CreateDynamicObject(IntPtr handle)
		{
			return new FileReference(handle);
		}


		/// <summary>
		/// Gets or sets the relationship of this file reference to the data it is associated with
		/// as a UTF-8 encoded string.
		/// See also 'chapter 3.10.[3.10.1] in the PDF specification'.
		/// </summary>
		public string AssociationRelationship
		{
			get
			{
				// The first call passes no buffer and a zero size only to learn the size needed.
				// The second call fills a buffer of that size.
				UIntPtr outSize = PtxPdf_FileReference_GetAssociationRelationshipW(Handle, null, UIntPtr.Zero);
				// A zero size means there is no value or the call failed. ThrowLastError may let a
				// warning through, and in that case the getter returns null instead of an empty
				// string.
				if (outSize == UIntPtr.Zero)
				{
					Internal.NativeBase.ThrowLastError(allowWarnings: true);
					return null;
				}

				// The capacity is the size reported by the first call, so the second call has room
				// for the whole string. Its returned size is not used further.
				StringBuilder buffer = new StringBuilder((int)outSize.ToUInt32());
				outSize = PtxPdf_FileReference_GetAssociationRelationshipW(Handle, buffer, outSize);

				return buffer.ToString();
			}
			set
			{
				if (!PtxPdf_FileReference_SetAssociationRelationshipW(Handle, value))
					Internal.NativeBase.ThrowLastError();
			}
		}


		/// <summary>
		/// Gets the description of the file as a UTF-8 encoded string.
		/// </summary>
		public string Description
		{
			get
			{
				// This uses the same two-call size query as AssociationRelationship, and a zero
				// size ends in an error or null.
				UIntPtr outSize = PtxPdf_FileReference_GetDescriptionW(Handle, null, UIntPtr.Zero);
				if (outSize == UIntPtr.Zero)
				{
					Internal.NativeBase.ThrowLastError(allowWarnings: true);
					return null;
				}

				StringBuilder buffer = new StringBuilder((int)outSize.ToUInt32());
				outSize = PtxPdf_FileReference_GetDescriptionW(Handle, buffer, outSize);

				return buffer.ToString();
			}
		}


		/// <summary>
		/// Gets the media type of the file as a UTF-8 encoded string.
		/// </summary>
		public string MediaType
		{
			get
			{
				UIntPtr outSize = PtxPdf_FileReference_GetMediaTypeW(Handle, null, UIntPtr.Zero);
				if (outSize == UIntPtr.Zero)
				{
					Internal.NativeBase.ThrowLastError(allowWarnings: true);
					return null;
				}

				StringBuilder buffer = new StringBuilder((int)outSize.ToUInt32());
				outSize = PtxPdf_FileReference_GetMediaTypeW(Handle, buffer, outSize);

				return buffer.ToString();
			}
		}


		/// <summary>
		/// Gets the modification date of the file reference.
		/// </summary>
		public DateTimeOffset? ModificationDate
		{
			get
			{
				Internal.DateNative modificationDateNative = new Internal.DateNative();
				// The native call fills the date object. A warning may be let through here, and
				// the second check turns it into a null result.
				bool success = PtxPdf_FileReference_GetModificationDate(Handle, modificationDateNative);
				if (!success)
					Internal.NativeBase.ThrowLastError(allowWarnings: true);

				if (!success)
					return null;

				return modificationDateNative.ToManaged();
			}
		}


		/// <summary>
		/// Gets the name of the file as an UTF-8 encoded string.
		/// </summary>
		public string Name
		{
			get
			{
				// Unlike the other string getters, a zero size here goes to ThrowLastError without
				// allowing warnings, so the name is treated as required.
				UIntPtr outSize = PtxPdf_FileReference_GetNameW(Handle, null, UIntPtr.Zero);
				if (outSize == UIntPtr.Zero)
					Internal.NativeBase.ThrowLastError();

				StringBuilder buffer = new StringBuilder((int)outSize.ToUInt32());
				outSize = PtxPdf_FileReference_GetNameW(Handle, buffer, outSize);

				return buffer.ToString();
			}
		}


        /// <summary>
        /// Gets the contents of the file attachment as a readable stream.
        /// </summary>
        public Stream Data
        {
            get
            {
                Internal.NativeStreamDescriptor streamDescriptor = default(Internal.NativeStreamDescriptor);
                // The native call fills the descriptor through ref, and it is then wrapped as a
                // managed stream. A failure that is only a warning returns null.
                bool success = PtxPdf_FileReference_GetData(Handle, ref streamDescriptor);
                if (!success)
                    Internal.NativeBase.ThrowLastError(allowWarnings: true);

                if (!success)
                    return null;

                return new Internal.NativeStream(streamDescriptor);
            }
        }


		/// <summary>
		/// Creates a new file reference object.
		/// </summary>
        /// <param name="targetDocument">The document to which this file reference will be attached.</param>
		/// <param name="data">The stream containing the contents of the file reference to be created.</param>
		/// <param name="name">The name of the file attached to the file reference as a UTF-8 encoded string.</param>
		/// <param name="mediaType">The media type of the file.</param>
		/// <param name="description">The description of the file as a UTF-8 encoded string.</param>
		/// <param name="modificationDate">The modification date of the file reference.</param>
		public static FileReference Create(
            Document targetDocument,
			Stream data,
			string name,
			string mediaType,
			string description,
			DateTimeOffset? modificationDate)
		{
            // Only the document, data and name are required. mediaType, description and
            // modificationDate may be null and are passed on as they are.
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            if (name == null)
                throw new ArgumentNullException(nameof(name));

            // Create is static and may be the first call into the native library, so
            // initialization runs before the descriptor is built.
            Internal.NativeBase.Init();
			// The descriptor wraps the caller's stream so the native side can read the content. It
			// is passed with in, which means by reference and read-only.
			NativeStreamDescriptor dataDescriptor = new NativeStreamDescriptor(data);

			IntPtr handle = PtxPdf_FileReference_CreateW(targetDocument.Handle, dataDescriptor, name, mediaType, description, Internal.DateNative.FromManaged(modificationDate));
            if (handle == IntPtr.Zero)
                Internal.NativeBase.ThrowLastError();
            
			return CreateDynamicObject(handle);
		}


        /// <summary>
        /// Creates a copy of a <see cref="FileReference"/> object which is associated with another <see cref="Document"/>.
        /// </summary>
        /// <param name="targetDocument">The document to which the copy will be attached.</param>
        /// <param name="fileReference">The <see cref="FileReference"/> object from which a copy will be created.</param>
        public static FileReference Copy(Document targetDocument, FileReference fileReference)
        {
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));

            if (fileReference == null)
                throw new ArgumentNullException(nameof(fileReference));

            Internal.NativeBase.Init();
            // The new handle is created for targetDocument, whichever document the source
            // reference came from.
            IntPtr handle = PtxPdf_FileReference_Copy(targetDocument.Handle, fileReference.Handle);
            if (handle == IntPtr.Zero)
                Internal.NativeBase.ThrowLastError();

            return CreateDynamicObject(handle);
        }

    
		/// <summary>
		/// CharSet.Unicode and LPWStr pass strings as wide characters, matching the W suffix of
		/// these entry points, even though the property docs speak of UTF-8.
		/// </summary>
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr PtxPdf_FileReference_GetAssociationRelationshipW(IntPtr handle, StringBuilder associationRelationshipBuffer, UIntPtr associationRelationshipSize);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool PtxPdf_FileReference_SetAssociationRelationshipW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string associationRelationship);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr PtxPdf_FileReference_GetDescriptionW(IntPtr handle, StringBuilder descriptionBuffer, UIntPtr descriptionSize);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr PtxPdf_FileReference_GetMediaTypeW(IntPtr handle, StringBuilder mediaTypeBuffer, UIntPtr mediaTypeSize);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool PtxPdf_FileReference_GetModificationDate(IntPtr handle, Internal.DateNative modificationDate);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr PtxPdf_FileReference_GetNameW(IntPtr handle, StringBuilder nameBuffer, UIntPtr nameSize);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdf_FileReference_GetData(IntPtr handle, ref NativeStreamDescriptor streamDescriptorOut);
        
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr PtxPdf_FileReference_CreateW(IntPtr targetDocument, in NativeStreamDescriptor data, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string mediaType, [MarshalAs(UnmanagedType.LPWStr)] string description, Internal.DateNative modificationDate);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdf_FileReference_Copy(IntPtr targetDocument, IntPtr fileReference);
    }
}
