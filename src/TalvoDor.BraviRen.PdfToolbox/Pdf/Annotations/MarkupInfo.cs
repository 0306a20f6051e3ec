/*
 * Wraps a native markup-information handle and exposes its creation and modification dates, lock
 * flag, author, subject and content as properties that forward to PdfToolbox native exports. Every
 * getter and setter calls an export with the inherited Handle and sends a failure sentinel (false,
 * or a zero length) to NativeBase.ThrowLastError. Getters pass true to that call and setters pass
 * false; when a getter's call returns instead of throwing, the getter falls back to null or false.
 * Each string getter makes two native calls, one to size a buffer and one to fill it. Instances
 * are built through CreateDynamicObject, which MarkupInfoList's indexer calls for each element.
 */
using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// Represents markup information
   /// </summary>
   public class MarkupInfo : NativeObject
   {
      #region PInvoke

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_GetCreationDate(IntPtr handle, DateNative creationDate);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_SetCreationDate(IntPtr handle, DateNative creationDate);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_GetModificationDate(IntPtr handle, DateNative modificationDate);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_SetModificationDate(IntPtr handle, DateNative modificationDate);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_GetLocked(IntPtr handle);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_SetLocked(IntPtr handle, bool locked);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern UIntPtr PtxPdfAnnots_MarkupInfo_GetAuthorW(IntPtr handle, StringBuilder authorBuffer, UIntPtr authorSize);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_SetAuthorW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string author);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern UIntPtr PtxPdfAnnots_MarkupInfo_GetSubjectW(IntPtr handle, StringBuilder subjectBuffer, UIntPtr subjectSize);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_SetSubjectW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string subject);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern UIntPtr PtxPdfAnnots_MarkupInfo_GetContentW(IntPtr handle, StringBuilder contentBuffer, UIntPtr contentSize);

      // MarkupInfo
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_MarkupInfo_SetContentW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string content);

      #endregion

      /// <summary>
      /// The handle goes straight to NativeObject, and construction is internal, so wrappers are
      /// only made from handles that native calls return.
      /// </summary>
      internal MarkupInfo(IntPtr handle) : base(handle) { }

      /// <summary>
      /// Returns a new wrapper on every call, so two reads of the same list index give two distinct
      /// MarkupInfo objects.
      /// </summary>
      internal static MarkupInfo CreateDynamicObject(IntPtr handle)
      {
         return new MarkupInfo(handle);
      }

      /// <summary>
      /// Specifies the date and time the markup was created
      /// </summary>
      public Nullable<DateTimeOffset> CreationDate
      {
         get
         {
            // A new DateNative is handed to the native getter, and ToManaged then converts its
            // contents to a DateTimeOffset.
            var buffer = new DateNative();
            var success = PtxPdfAnnots_MarkupInfo_GetCreationDate(Handle, buffer);
            // A false result goes to ThrowLastError(true). The code continues after that call, so
            // if it returns instead of throwing, the getter yields null rather than a converted
            // date.
            if (!success)
               NativeBase.ThrowLastError(true);
            return success ? buffer.ToManaged() : null;
         }
         set
         {
            // The nullable value is converted by DateNative.FromManaged before the export call,
            // and a false return is reported through ThrowLastError(false).
            if (!PtxPdfAnnots_MarkupInfo_SetCreationDate(Handle, DateNative.FromManaged(value)))
               NativeBase.ThrowLastError(false);
         }
      }

      /// <summary>
      /// Specifies the date and time the markup was last modified
      /// </summary>
      public Nullable<DateTimeOffset> ModificationDate
      {
         get
         {
            var buffer = new DateNative();
            // Same pattern as CreationDate: the buffer is read by the modification-date export and
            // converted, and null is returned if the call fails and ThrowLastError(true) does not
            // throw.
            var success = PtxPdfAnnots_MarkupInfo_GetModificationDate(Handle, buffer);
            if (!success)
               NativeBase.ThrowLastError(true);
            return success ? buffer.ToManaged() : null;
         }
         set
         {
            if (!PtxPdfAnnots_MarkupInfo_SetModificationDate(Handle, DateNative.FromManaged(value)))
               NativeBase.ThrowLastError(false);
         }
      }

      /// <summary>
      /// Specifies whether the markup is locked against editing by the user
      /// </summary>
      public bool Locked
      {
         get
         {
            // The native bool is both the value and the failure signal. False always triggers
            // ThrowLastError(true), and if that returns, false is reported as the lock state.
            var result = PtxPdfAnnots_MarkupInfo_GetLocked(Handle);
            if (!result)
               NativeBase.ThrowLastError(true);
            return result;
         }
         set
         {
            // Any false return from the setter export is reported through ThrowLastError(false).
            if (!PtxPdfAnnots_MarkupInfo_SetLocked(Handle, value))
               NativeBase.ThrowLastError(false);
         }
      }

      /// <summary>
      /// Specifies the author of the markup
      /// </summary>
      public string Author
      {
         get
         {
            // The first call passes a null buffer and zero size, only to learn the required
            // length.
            var length = PtxPdfAnnots_MarkupInfo_GetAuthorW(Handle, null, UIntPtr.Zero);
            // A zero length goes to ThrowLastError(true). If that call returns, the property
            // yields null rather than an empty string.
            if (length == UIntPtr.Zero)
            {
               NativeBase.ThrowLastError(true);
               return null;
            }
            // The builder's capacity equals the reported length. For example, a reported length of
            // 6 gives a buffer of capacity 6, passed with size 6 to the second call, which writes
            // the text into it. Lengths above int.MaxValue do not fit the int cast, and the
            // conversion or the StringBuilder constructor throws.
            var buffer = new StringBuilder((int)length.ToUInt32());
            PtxPdfAnnots_MarkupInfo_GetAuthorW(Handle, buffer, length);
            return buffer.ToString();
         }
         set
         {
            // The string is marshaled as a null-terminated UTF-16 pointer, and a null value is
            // passed as a null pointer. A false return goes to ThrowLastError(false).
            if (!PtxPdfAnnots_MarkupInfo_SetAuthorW(Handle, value))
               NativeBase.ThrowLastError(false);
         }
      }

      /// <summary>
      /// Specifies the subject of the markup
      /// </summary>
      public string Subject
      {
         get
         {
            // Same two-call read as Author, against the subject export, with null on a zero
            // length.
            var length = PtxPdfAnnots_MarkupInfo_GetSubjectW(Handle, null, UIntPtr.Zero);
            if (length == UIntPtr.Zero)
            {
               NativeBase.ThrowLastError(true);
               return null;
            }
            var buffer = new StringBuilder((int)length.ToUInt32());
            PtxPdfAnnots_MarkupInfo_GetSubjectW(Handle, buffer, length);
            return buffer.ToString();
         }
         set
         {
            if (!PtxPdfAnnots_MarkupInfo_SetSubjectW(Handle, value))
               NativeBase.ThrowLastError(false);
         }
      }

      /// <summary>
      /// Specifies the content of the markup
      /// </summary>
      public string Content
      {
         get
         {
            // Same two-call read as Author and Subject, against the content export.
            var length = PtxPdfAnnots_MarkupInfo_GetContentW(Handle, null, UIntPtr.Zero);
            if (length == UIntPtr.Zero)
            {
               NativeBase.ThrowLastError(true);
               return null;
            }
            var buffer = new StringBuilder((int)length.ToUInt32());
            PtxPdfAnnots_MarkupInfo_GetContentW(Handle, buffer, length);
            return buffer.ToString();
         }
         set
         {
            // Setter failure is reported the same way as for Author and Subject.
            if (!PtxPdfAnnots_MarkupInfo_SetContentW(Handle, value))
               NativeBase.ThrowLastError(false);
         }
      }
   }
}
