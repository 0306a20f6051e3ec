using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Forms;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
  /// <summary>
  /// Page wrapper. The collection properties return live native views, and the static factories
  /// attach new pages to a target document.
  /// </summary>
  public class Page : NativeObject
  {
    internal Page(IntPtr handle) : base(handle)
    {
    }

    internal static Page CreateDynamicObject(IntPtr handle)
    {
      return new Page(handle);
    }
    #region Native Methods

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_GetSize(IntPtr handle, ref Size size);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_GetMediaBox(IntPtr handle, ref Rectangle mediaBox);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_GetBleedBox(IntPtr handle, ref Rectangle bleedBox);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_GetTrimBox(IntPtr handle, ref Rectangle trimBox);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_GetArtBox(IntPtr handle, ref Rectangle artBox);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_GetContent(IntPtr handle);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_GetAnnotations(IntPtr handle);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_GetLinks(IntPtr handle);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_GetWidgets(IntPtr handle);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_GetMetadata(IntPtr handle);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_SetMetadata(IntPtr handle, IntPtr metadata);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_Create(IntPtr targetDocument, in Size size);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr PtxPdf_Page_Copy(IntPtr targetDocument, IntPtr page, IntPtr options);

    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_UpdateSize(IntPtr handle, in Rectangle rectangle);
    [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    static extern bool PtxPdf_Page_Rotate(IntPtr handle, Geometry.Rotation rotate);
    #endregion

    /// <summary>
    /// Size of the page as either defined by the boxes or,
    /// if no boxes are defined, from the default user space size.
    /// </summary>
    public Size Size
    {
      get
      {
        // Starts as default and is overwritten by the native call. A false result always raises.
        Size size = default(Size);
        if (!PtxPdf_Page_GetSize(Handle, ref size))
          NativeBase.ThrowLastError(false);
        return size;
      }
    }

    /// <summary>
    /// Location of the media box, overriding a potentially defined size.
    /// </summary>
    public Rectangle MediaBox
    {
      get
      {
        Rectangle mediaBox = default(Rectangle);
        if (!PtxPdf_Page_GetMediaBox(Handle, ref mediaBox))
          NativeBase.ThrowLastError(false);
        return mediaBox;
      }
    }

    /// <summary>
    /// Location of the bleed box, overriding a potentially defined size.
    /// May be null, if not defined.
    /// </summary>
    public Rectangle? BleedBox
    {
      get
      {
        // A false result with no exception thrown means the page defines no bleed box, so null is
        // returned.
        Rectangle bleedBox = default(Rectangle);
        if (!PtxPdf_Page_GetBleedBox(Handle, ref bleedBox))
        {
          // Passing true lets an undefined box come back as null instead of raising.
          NativeBase.ThrowLastError(true);
          return null;
        }
        return bleedBox;
      }
    }

    /// <summary>
    /// Location of the trim box, overriding a potentially defined size.
    /// May be null, if not defined.
    /// </summary>
    public Rectangle? TrimBox
    {
      get
      {
        Rectangle trimBox = default(Rectangle);
        if (!PtxPdf_Page_GetTrimBox(Handle, ref trimBox))
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        return trimBox;
      }
    }

    /// <summary>
    /// Location of the art box, overriding a potentially defined size.
    /// May be null, if not defined.
    /// </summary>
    public Rectangle? ArtBox
    {
      get
      {
        Rectangle artBox = default(Rectangle);
        if (!PtxPdf_Page_GetArtBox(Handle, ref artBox))
        {
          NativeBase.ThrowLastError(true);
          return null;
        }
        return artBox;
      }
    }

    /// <summary>
    /// Provides access to a shared live instance, changes will directly be applied to the PDF object.
    /// </summary>
    public Content.Content Content
    {
      get
      {
        // Content, annotations, links and widgets are never null: a zero handle always raises.
        var content = PtxPdf_Page_GetContent(Handle);
        if (content == IntPtr.Zero)
        {
          NativeBase.ThrowLastError(false);
        }
        return Pdf.Content.Content.CreateDynamicObject(content);
      }
    }

    /// <summary>
    /// Provides access to a shared live instance, changes will directly be applied to the PDF object.
    /// This collection includes all annotation types, also widgets.
    /// </summary>
    public AnnotationList Annotations
    {
      get
      {
        var annotations = PtxPdf_Page_GetAnnotations(Handle);
        if (annotations == IntPtr.Zero)
        {
          NativeBase.ThrowLastError(false);
        }
        return AnnotationList.CreateDynamicObject(annotations);
      }
    }

    /// <summary>
    /// Provides access to a shared live instance, changes will directly be applied to the PDF object.
    /// This collection only includes link annotations.
    /// </summary>
    public LinkList Links
    {
      get
      {
        var links = PtxPdf_Page_GetLinks(Handle);
        if (links == IntPtr.Zero)
        {
          NativeBase.ThrowLastError(false);
        }
        return LinkList.CreateDynamicObject(links);
      }
    }

    /// <summary>
    /// Provides access to a shared live instance, changes will directly be applied to the PDF object.
    /// This collection only includes interactive form widgets, contained in both the page and acro form.
    /// </summary>
    public WidgetList Widgets
    {
      get
      {
        var widgets = PtxPdf_Page_GetWidgets(Handle);
        if (widgets == IntPtr.Zero)
        {
          NativeBase.ThrowLastError(false);
        }
        return WidgetList.CreateDynamicObject(widgets);
      }
    }

    /// <summary>
	/// Page metadata. See PDF/A specification for details.
    /// Provides access to a shared live instance, changes will directly be applied to the PDF object.
    /// </summary>
    public Metadata Metadata
    {
      get
      {
        var metadata = PtxPdf_Page_GetMetadata(Handle);
        if (metadata == IntPtr.Zero)
        {
          // Metadata exists, but minimum PDF version is not fulfilled
          NativeBase.ThrowLastError(true);
        }
        // Null is returned only when ThrowLastError(true) returned without throwing for a zero
        // handle.
        return metadata != IntPtr.Zero ? Metadata.CreateDynamicObject(metadata) : null;
      }
      set
      {
        // Assigning null sends a zero handle to the native setter.
        if (!PtxPdf_Page_SetMetadata(Handle, value != null ? value.Handle : IntPtr.Zero))
        {
          // Smaller than minimum PDF version
          NativeBase.ThrowLastError(false);
        }
      }
    }

    /// <summary>
    /// Creates a page with the given size.
    /// </summary>
    /// <param name="targetDocument">Target document the page is to be added to</param>
    /// <param name="size">Size of the page</param>
    /// <returns>Instance of the created page. Gets automatically disposed if the target document is disposed</returns>
    /// <exception cref="ArgumentException">Thrown when the input document is not writable.</exception>
    /// <exception cref="ArgumentNullException">Thrown when the input document is null.</exception>
    /// <exception cref="SystemException">Thrown if the operation fails. Check exception text for details.</exception>
    public static Page Create(Document targetDocument, Size size)
    {
      // The null check runs before Init, so a null document is rejected without loading the native
      // library.
      if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
      NativeBase.Init();

      // The size is passed by readonly reference, matching the in parameter.
      var handle = PtxPdf_Page_Create(targetDocument.Handle, size);
      if (handle == IntPtr.Zero)
      {
        // Invalid/unwritable document
        NativeBase.ThrowLastError(false);
      }

      return CreateDynamicObject(handle);
    }

    /// <summary>
    /// Copies an existing page from one document to another.
    /// The version of the target document must equal or be larger than
    /// the version of the source document.
    /// </summary>
    /// <param name="targetDocument">Target document the page is to be copied to</param>
    /// <param name="page">Page instance to be copied</param>
    /// <param name="options">Options to configure the copy process in detail. May be null.</param>
    /// <returns>Copy of the page instance. Gets automatically disposed if the target document is disposed</returns>
    /// <exception cref="ArgumentNullException">Thrown if any of the input pointers is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the input document is not writable.</exception>
    /// <exception cref="PdfVersionException">
    /// Thrown if the version of the target document is smaller than the version of the source document.
    /// </exception>
    /// <exception cref="SystemException">Thrown if the operation fails. Check exception text for details.</exception>
    public static Page Copy(Document targetDocument, Page page, PageCopyOptions options)
    {
      if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
      if (page == null) throw new ArgumentNullException(nameof(page));
      NativeBase.Init();

      // A null options object is sent as a zero handle. A zero result always raises.
      var handle = PtxPdf_Page_Copy(targetDocument.Handle, page.Handle, options != null ? options.Handle : IntPtr.Zero);
      if (handle == IntPtr.Zero)
      {
        NativeBase.ThrowLastError(false);
      }

      return CreateDynamicObject(handle);
    }

    /// <summary>
    /// Updates the page size based on one of the defined page boxes.
    /// </summary>
    /// <param name="rectangle">Rectangle to update the page size from</param>
    /// <exception cref="ArgumentException">Thrown if the rectangle is too small or invalid.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if the rectangle values are out of range.</exception>
    /// <exception cref="SystemException">Thrown if the operation fails. Check exception text for details.</exception>
    public void UpdateSize(Rectangle rectangle)
    {
      // Passed by readonly reference. Any false result raises, as the exceptions documented above.
      if (!PtxPdf_Page_UpdateSize(Handle, rectangle))
      {
        NativeBase.ThrowLastError(false);
      }
    }

    /// <summary>
    /// Rotates the page.
    /// </summary>
    /// <param name="rotate">Rotation to apply to the page</param>
    /// <exception cref="SystemException">Thrown if the operation fails. Check exception text for details.</exception>
    public void Rotate(Geometry.Rotation rotate)
    {
      // The rotation enum value is passed directly, and a false result always raises.
      if (!PtxPdf_Page_Rotate(Handle, rotate))
      {
        NativeBase.ThrowLastError(false);
      }
    }
  }
}
