using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
  /// <summary>
  /// Information about a PDF document.
  /// </summary>
  public class Metadata : NativeObject
  {
    internal Metadata(IntPtr handle) : base(handle)
    {
    }

    /// <summary>
    /// Every handle returned from native code is wrapped through this one factory.
    /// </summary>
    internal static Metadata CreateDynamicObject(IntPtr handle)
    {
      return new Metadata(handle);
    }

    #region Native Methods

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern UIntPtr PtxPdf_Metadata_GetTitleW(IntPtr handle, StringBuilder titleBuffer, UIntPtr titleSize);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_SetTitleW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string title);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern UIntPtr PtxPdf_Metadata_GetAuthorW(IntPtr handle, StringBuilder authorBuffer, UIntPtr authorSize);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_SetAuthorW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string author);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern UIntPtr PtxPdf_Metadata_GetSubjectW(IntPtr handle, StringBuilder subjectBuffer, UIntPtr subjectSize);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_SetSubjectW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string subject);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern UIntPtr PtxPdf_Metadata_GetKeywordsW(IntPtr handle, StringBuilder keywordsBuffer, UIntPtr keywordsSize);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_SetKeywordsW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string keywords);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern UIntPtr PtxPdf_Metadata_GetCreatorW(IntPtr handle, StringBuilder creatorBuffer, UIntPtr creatorSize);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_SetCreatorW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string creator);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern UIntPtr PtxPdf_Metadata_GetProducerW(IntPtr handle, StringBuilder producerBuffer, UIntPtr producerSize);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_GetCreationDate(IntPtr handle, DateNative creationDate);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_SetCreationDate(IntPtr handle, DateNative creationDate);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_GetModificationDate(IntPtr handle, DateNative modificationDate);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Metadata_GetXmp(IntPtr handle, ref NativeStreamDescriptor streamDescriptorOut);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Metadata_GetCustomEntries(IntPtr handle);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Metadata_Create(IntPtr targetDocument, in NativeStreamDescriptor xmp);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Metadata_Copy(IntPtr targetDocument, IntPtr metadata);

    #endregion

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public string Title
    {
      get
      {
        // The first call passes no buffer and a zero size, so it only reports the buffer length
        // needed for the title. Author, Subject, Keywords, Creator and Producer follow the same
        // two-call pattern.
        var size = PtxPdf_Metadata_GetTitleW(Handle, null, UIntPtr.Zero);
        // A zero length covers both a missing entry and a native failure. ThrowLastError(true) is
        // left to tell them apart, and when it returns, the getter yields null rather than an
        // empty string.
        if (size == UIntPtr.Zero)
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        // The reported length becomes the builder capacity and is passed back unchanged, so the
        // native side writes at most that many characters.
        var title = new StringBuilder((int)size.ToUInt32());
        PtxPdf_Metadata_GetTitleW(Handle, title, size);
        return title.ToString();
      }
      set
      {
        // The value goes across as a null-terminated UTF-16 string.
        if (!PtxPdf_Metadata_SetTitleW(Handle, value))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public string Author
    {
      get
      {
        // This uses the same size query as Title.
        var size = PtxPdf_Metadata_GetAuthorW(Handle, null, UIntPtr.Zero);
        if (size == UIntPtr.Zero)
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        var author = new StringBuilder((int)size.ToUInt32());
        PtxPdf_Metadata_GetAuthorW(Handle, author, size);
        return author.ToString();
      }
      set
      {
        if (!PtxPdf_Metadata_SetAuthorW(Handle, value))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public string Subject
    {
      get
      {
        // This uses the same size query as Title.
        var size = PtxPdf_Metadata_GetSubjectW(Handle, null, UIntPtr.Zero);
        if (size == UIntPtr.Zero)
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        var subject = new StringBuilder((int)size.ToUInt32());
        PtxPdf_Metadata_GetSubjectW(Handle, subject, size);
        return subject.ToString();
      }
      set
      {
        if (!PtxPdf_Metadata_SetSubjectW(Handle, value))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public string Keywords
    {
      get
      {
        // This uses the same size query as Title.
        var size = PtxPdf_Metadata_GetKeywordsW(Handle, null, UIntPtr.Zero);
        if (size == UIntPtr.Zero)
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        var keywords = new StringBuilder((int)size.ToUInt32());
        PtxPdf_Metadata_GetKeywordsW(Handle, keywords, size);
        return keywords.ToString();
      }
      set
      {
        if (!PtxPdf_Metadata_SetKeywordsW(Handle, value))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public string Creator
    {
      get
      {
        // This uses the same size query as Title.
        var size = PtxPdf_Metadata_GetCreatorW(Handle, null, UIntPtr.Zero);
        if (size == UIntPtr.Zero)
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        var creator = new StringBuilder((int)size.ToUInt32());
        PtxPdf_Metadata_GetCreatorW(Handle, creator, size);
        return creator.ToString();
      }
      set
      {
        if (!PtxPdf_Metadata_SetCreatorW(Handle, value))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public string Producer
    {
      // Producer is read-only here because no native setter is declared for it.
      get
      {
        var size = PtxPdf_Metadata_GetProducerW(Handle, null, UIntPtr.Zero);
        if (size == UIntPtr.Zero)
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        var producer = new StringBuilder((int)size.ToUInt32());
        PtxPdf_Metadata_GetProducerW(Handle, producer, size);
        return producer.ToString();
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public DateTimeOffset? CreationDate
    {
      get
      {
        // DateNative is a reference type, as the null-conditional below requires. The native call
        // fills this instance in place rather than returning a date.
        DateNative date = new DateNative();
        var exists = PtxPdf_Metadata_GetCreationDate(Handle, date);
        // As with the string getters, false covers both an absent date and an error. Only when
        // ThrowLastError(true) returns does the getter yield null.
        if (!exists) NativeBase.ThrowLastError(true);
        return exists ? date?.ToManaged() : null;
      }
      set
      {
        // FromManaged takes the nullable value as is, so a null date is also handed to the native
        // setter.
        if (!PtxPdf_Metadata_SetCreationDate(Handle, DateNative.FromManaged(value)))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// See Table 322 in the PDF 1.7 specification for details.
    /// </summary>
    public DateTimeOffset? ModificationDate
    {
      // ModificationDate is read-only here because no native setter is declared for it.
      get
      {
        DateNative date = new DateNative();
        var exists = PtxPdf_Metadata_GetModificationDate(Handle, date);
        if (!exists) NativeBase.ThrowLastError(true);
        return exists ? date?.ToManaged() : null;
      }
    }

    /// <summary>
    /// Stream containing the metadata as defined by XMP (Extensible Metadata Platform).
    /// See chapter 10.10.2 in the PDF 2.0 Draft specification for details.
    /// </summary>
    public Stream Xmp
    {
      get
      {
        // This starts zeroed and is filled through ref. Only a true result makes it a descriptor
        // worth wrapping.
        NativeStreamDescriptor xmp = default(NativeStreamDescriptor);
        var exists = PtxPdf_Metadata_GetXmp(Handle, ref xmp);
        if (!exists) NativeBase.ThrowLastError(true);
        // Every read of Xmp wraps a new NativeStream around the returned descriptor.
        return exists ? new NativeStream(xmp) : null;
      }
    }

    /// <summary>
    /// Provides access to a shared live instance, changes will directly be applied to the PDF object.
    /// Custom entries that clash with any of the entries listed in this class
    /// as defined by the PDF 1.7 specification can have undesired side effects.
    /// </summary>
    public StringMap CustomEntries
    {
      get
      {
        var customEntries = PtxPdf_Metadata_GetCustomEntries(Handle);
        // Unlike the scalar getters, a zero handle here is always treated as a failure, hence
        // false instead of true.
        if (customEntries == IntPtr.Zero)
        {
          NativeBase.ThrowLastError(false);
        }
        // Each read wraps the same native map in a new StringMap, so edits through any of them
        // reach the document.
        return StringMap.CreateDynamicObject(customEntries);
      }
    }

    /// <summary>
    /// Creates metadata with a valid XMP stream. The stream itself is copied.
    /// Depending on the current version of the target document, metadata may fail.
    /// </summary>
    /// <param name="targetDocument">Target document the metadata is to be added to</param>
    /// <param name="xmp">Stream containing the metadata as defined by XMP (Extensible Metadata Platform)</param>
    /// <returns>Instance of metadata. Gets automatically disposed if the target document is disposed</returns>
    /// <exception cref="ArgumentNullException">Thrown if the input document or the input data is null.</exception>
    /// <exception cref="ArgumentException">Thrown if the input stream is not readable.</exception>
    /// <exception cref="PdfVersionException">
    /// Thrown when the PDF version of the target document does not match
    /// the minimum PDF version for the support of XMP metadata.
    /// </exception>
    /// <exception cref="ApplicationException">
    /// Thrown when the operation fails due to the input data being invalid.
    /// If this function fails, <paramref name="xmp"/> may be left in an unknown state. Recovery may be impossible.
    /// </exception>
    /// <exception cref="SystemException">
    /// Thrown when the operation fails due to internal reasons.
    /// If this function fails, <paramref name="xmp"/> may be left in an unknown state. Recovery may be impossible.
    /// </exception>
    public static Metadata Create(Document targetDocument, Stream xmp)
    {
      if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
      if (xmp == null) throw new ArgumentNullException(nameof(xmp));
      // Init runs before the first native call, because this static method can be reached before
      // any other object of the library exists.
      NativeBase.Init();

      // The descriptor wraps the caller's stream so the native side can read it. The `in` modifier
      // passes it by reference without letting the callee change it.
      var xmpDescriptor = new NativeStreamDescriptor(xmp);
      var handle = PtxPdf_Metadata_Create(targetDocument.Handle, xmpDescriptor);

      // A zero handle means creation failed. ThrowLastError(false) is relied on to throw here,
      // since otherwise CreateDynamicObject would wrap a zero handle.
      if (handle == IntPtr.Zero)
      {
        NativeBase.ThrowLastError(false);
      }

      return CreateDynamicObject(handle);
    }

    /// <summary>
    /// Copies an existing metadata instance from one document to another.
    /// The version of the target document must equal or be larger than
    /// the version of the source document.
    /// </summary>
    /// <param name="targetDocument">Target document the metadata is to be copied to</param>
    /// <param name="metadata">Metadata instance to be copied</param>
    /// <returns>Copy of the metadata instance. Gets automatically disposed if the target document is disposed</returns>
    /// <exception cref="ArgumentNullException">Thrown if the input document or the input data is null.</exception>
    /// <exception cref="PdfVersionException">
    /// Thrown if the version of the target document is smaller than the version of the source document.
    /// </exception>
    /// <exception cref="SystemException">Thrown if the operation fails. Check exception text for details.</exception>
    public static Metadata Copy(Document targetDocument, Metadata metadata)
    {
      if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
      if (metadata == null) throw new ArgumentNullException(nameof(metadata));
      NativeBase.Init();

      var handle = PtxPdf_Metadata_Copy(targetDocument.Handle, metadata.Handle);

      // As in Create, a zero handle must end in an exception, not in a wrapper around a zero
      // handle.
      if (handle == IntPtr.Zero)
      {
        NativeBase.ThrowLastError(false);
      }

      return CreateDynamicObject(handle);
    }
  }
}
