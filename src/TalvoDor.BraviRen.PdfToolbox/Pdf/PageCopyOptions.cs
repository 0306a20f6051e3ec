/*
 * Holds the settings for copying pages into another document, stored in a native options object
 * reached through Handle. The public constructor creates that object through NewHelper, and the
 * static constructor runs NativeBase.Init before the type is first used. Each property pairs a
 * native getter with a native setter and keeps no managed copy, so every read goes back to the
 * native object. PageList.Copy accepts an instance of this class, or null in its place.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Forms;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation;
using TalvoDor.BraviRen.PdfToolbox.Internal;
namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
  public class PageCopyOptions : NativeObject
  {
    internal PageCopyOptions(IntPtr handle) : base(handle)
    {
    }

    /// <summary>
    /// Runs once before the first use of the type, so the native library is initialized even when
    /// an instance comes only from CreateDynamicObject.
    /// </summary>
    static PageCopyOptions()
    {
      NativeBase.Init();
    }

    /// <summary>
    /// Wraps a handle already obtained from native code; no check is made on the handle here.
    /// </summary>
    internal static PageCopyOptions CreateDynamicObject(IntPtr handle)
    {
      return new PageCopyOptions(handle);
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern CopyStrategy PtxPdf_PageCopyOptions_GetLinks(IntPtr handle);

    /// <summary>
    /// Native setters return a success flag rather than the stored value, and each property setter
    /// checks that flag.
    /// </summary>
    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetLinks(IntPtr handle, CopyStrategy links);

    /// <summary>
    /// Enum getters treat a zero return as the signal to call NativeBase.ThrowLastError(true),
    /// unlike the false flag the setters pass. The same zero check appears in FormFields,
    /// SignedSignatures, UnsignedSignatures, Annotations and the conflict and named destination
    /// properties below.
    /// </summary>
    public CopyStrategy Links
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetLinks(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      // A false flag from the native setter leads to NativeBase.ThrowLastError(false).
      set
      {
        if (!PtxPdf_PageCopyOptions_SetLinks(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern FormFieldCopyStrategy PtxPdf_PageCopyOptions_GetFormFields(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetFormFields(IntPtr handle, FormFieldCopyStrategy formFields);

    /// <summary>
    /// Uses FormFieldCopyStrategy rather than CopyStrategy, so form fields take their own set of
    /// choices.
    /// </summary>
    public FormFieldCopyStrategy FormFields
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetFormFields(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetFormFields(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern RemovalStrategy PtxPdf_PageCopyOptions_GetSignedSignatures(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetSignedSignatures(IntPtr handle, RemovalStrategy signedSignatures);

    /// <summary>
    /// Signed signatures use RemovalStrategy, while the unsigned ones below use CopyStrategy; the
    /// two are configured independently.
    /// </summary>
    public RemovalStrategy SignedSignatures
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetSignedSignatures(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetSignedSignatures(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern CopyStrategy PtxPdf_PageCopyOptions_GetUnsignedSignatures(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetUnsignedSignatures(IntPtr handle, CopyStrategy unsignedSignatures);

    public CopyStrategy UnsignedSignatures
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetUnsignedSignatures(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetUnsignedSignatures(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern CopyStrategy PtxPdf_PageCopyOptions_GetAnnotations(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetAnnotations(IntPtr handle, CopyStrategy annotations);

    /// <summary>
    /// Annotations share the CopyStrategy type with Links and UnsignedSignatures, but each is read
    /// and written through its own native call.
    /// </summary>
    public CopyStrategy Annotations
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetAnnotations(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetAnnotations(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    /// <summary>
    /// With no MarshalAs attribute, these bool returns and parameters follow the default P/Invoke
    /// marshalling as a four-byte Win32 BOOL.
    /// </summary>
    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_GetCopyOutlineItems(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetCopyOutlineItems(IntPtr handle, bool copyOutlineItems);

    /// <summary>
    /// Boolean getters call NativeBase.ThrowLastError(true) whenever the native result is false,
    /// then return that result; CopyAssociatedFiles, CopyLogicalStructure and OptimizeResources
    /// follow the same pattern.
    /// </summary>
    public bool CopyOutlineItems
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetCopyOutlineItems(Handle);
        if (!result)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetCopyOutlineItems(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_GetCopyAssociatedFiles(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetCopyAssociatedFiles(IntPtr handle, bool copyAssociatedFiles);

    public bool CopyAssociatedFiles
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetCopyAssociatedFiles(Handle);
        if (!result)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetCopyAssociatedFiles(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_GetCopyLogicalStructure(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetCopyLogicalStructure(IntPtr handle, bool copyLogicalStructure);

    public bool CopyLogicalStructure
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetCopyLogicalStructure(Handle);
        if (!result)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetCopyLogicalStructure(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern NameConflictResolution PtxPdf_PageCopyOptions_GetFormFieldConflictResolution(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetFormFieldConflictResolution(IntPtr handle,
      NameConflictResolution formFieldConflictResolution);

    /// <summary>
    /// Set through the NameConflictResolution enum, the same type that OcgConflictResolution uses
    /// below.
    /// </summary>
    public NameConflictResolution FormFieldConflictResolution
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetFormFieldConflictResolution(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetFormFieldConflictResolution(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern NameConflictResolution PtxPdf_PageCopyOptions_GetOcgConflictResolution(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetOcgConflictResolution(IntPtr handle,
      NameConflictResolution ocgConflictResolution);

    /// <summary>
    /// Both accessors still call the native getter and setter; the attribute makes the compiler
    /// warn at every use of the property.
    /// </summary>
    [Obsolete("Deprecated in Version 3.3. Setting this property has no effect. " +
              "When copying pages from multiple documents, layers (optional content groups, OCG) are always merged. ")]
    public NameConflictResolution OcgConflictResolution
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetOcgConflictResolution(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetOcgConflictResolution(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern NamedDestinationCopyStrategy PtxPdf_PageCopyOptions_GetNamedDestinations(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetNamedDestinations(IntPtr handle,
      NamedDestinationCopyStrategy namedDestinations);

    /// <summary>
    /// Uses its own NamedDestinationCopyStrategy enum, separate from the CopyStrategy used for
    /// links.
    /// </summary>
    public NamedDestinationCopyStrategy NamedDestinations
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetNamedDestinations(Handle);
        if (result == 0)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetNamedDestinations(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_GetOptimizeResources(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageCopyOptions_SetOptimizeResources(IntPtr handle, bool optimizeResources);

    public bool OptimizeResources
    {
      get
      {
        var result = PtxPdf_PageCopyOptions_GetOptimizeResources(Handle);
        if (!result)
          NativeBase.ThrowLastError(true);
        return result;
      }
      set
      {
        if (!PtxPdf_PageCopyOptions_SetOptimizeResources(Handle, value))
          NativeBase.ThrowLastError(false);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern IntPtr PtxPdf_PageCopyOptions_New();

    /// <summary>
    /// Chains to the handle constructor with a native object created by NewHelper, so each new
    /// instance is backed by its own native options.
    /// </summary>
    public PageCopyOptions() : this(NewHelper())
    {
    }

    /// <summary>
    /// A zero handle from PtxPdf_PageCopyOptions_New calls ThrowLastError(false) before the handle
    /// is returned.
    /// </summary>
    private static IntPtr NewHelper()
    {
      var result = PtxPdf_PageCopyOptions_New();
      if (result == IntPtr.Zero)
        NativeBase.ThrowLastError(false);
      return result;
    }
  }
}
