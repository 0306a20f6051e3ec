using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a group element.
	/// </summary>
	public class GroupElement : ContentElement
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_GroupElement_GetGroup(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_GroupElement_CopyWithoutContent(
			IntPtr targetDocument,
			IntPtr groupElement);

		/// <summary>
		/// Instances only come from native handles; callers use Group, CopyWithoutContent or the
		/// content enumeration.
		/// </summary>
		internal GroupElement(IntPtr handle) : base(handle) { }

		internal new static GroupElement CreateDynamicObject(IntPtr handle)
		{
			return new GroupElement(handle);
		}

		/// <summary>
		/// Gets the group of this group element.
		/// </summary>
		public Group Group
		{
			get
			{
				// Each read asks the native side again and wraps the handle in a new Group object,
				// so two reads do not give the same reference.
				var result = PtxPdfContent_GroupElement_GetGroup(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return Group.CreateDynamicObject(result);
			}
		}

		/// <summary>
		/// Copies a group element without content into another document.
		/// </summary>
		/// <param name="targetDocument">Target document.</param>
		/// <param name="groupElement">Group element to copy.</param>
		/// <returns>A copy of the specified group element in the target document with an empty content.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="groupElement"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static GroupElement CopyWithoutContent(Document targetDocument, GroupElement groupElement)
		{
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (groupElement == null) throw new ArgumentNullException(nameof(groupElement));
			NativeBase.Init();
			// The copy keeps the element but has empty content; any content has to be copied or
			// added separately.
			var result = PtxPdfContent_GroupElement_CopyWithoutContent(targetDocument.Handle, groupElement.Handle);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}
	}
}
