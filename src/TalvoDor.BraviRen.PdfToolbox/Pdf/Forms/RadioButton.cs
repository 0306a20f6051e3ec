using System;
using System.Text;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// Represents a single button of a radio button group.
    /// </summary>
	public class RadioButton : NativeObject
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.UIntPtr PtxPdfForms_RadioButton_GetExportNameW(System.IntPtr handle, System.Text.StringBuilder exportNameBuffer, System.UIntPtr exportNameSize);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButton_GetWidgets(System.IntPtr handle);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButton_AddNewWidget(System.IntPtr handle, in Rectangle boundingBox);
	
		/// <summary>
		/// Wraps a handle that the native library returned; callers reach it through
		/// CreateDynamicObject.
		/// </summary>
		internal RadioButton(System.IntPtr handle) : base(handle)
		{
		}
	
		internal static RadioButton CreateDynamicObject(System.IntPtr handle)
		{
			return new RadioButton(handle);
		}

		/// <summary>
		/// Gets the name used for export.
		/// This is a priori the same name used for all widgets of this radio button.
		/// </summary>
		public string ExportName
		{
			get
			{
				// The first call passes no buffer and size zero to get the needed length. Zero
				// means either failure or no name; with true, only a recorded error is raised,
				// otherwise null is returned.
				var __ret = PtxPdfForms_RadioButton_GetExportNameW(Handle, null, System.UIntPtr.Zero);
				if (__ret == System.UIntPtr.Zero)
				{
					NativeBase.ThrowLastError(true);
					return null;
				}
				// The reported length is used as the capacity and passed back unchanged as the
				// size, so both native calls agree on the buffer length.
				var exportNameBuffer = new System.Text.StringBuilder((int)__ret.ToUInt32());
				PtxPdfForms_RadioButton_GetExportNameW(Handle, exportNameBuffer, __ret);
				return exportNameBuffer.ToString();
			}
		}

		/// <summary>
		/// Gets the list of widget annotations which represent the appearance of the radio button in the document.
		/// </summary>
		public WidgetList Widgets
		{
			get
			{
				var __ret = PtxPdfForms_RadioButton_GetWidgets(Handle);
				// The call cannot return null if it succeeded.
				if (__ret == System.IntPtr.Zero)
				{
					NativeBase.ThrowLastError(false);
				}
				return WidgetList.CreateDynamicObject(__ret);
			}
		}

		/// <summary>
		/// Creates a new default widget for the button and adds it to this object.
		/// </summary>
		/// <param name="boundingBox">The bounding box of the new widget.</param>
		/// <returns>The newly created widget.</returns>
		public Widget AddNewWidget(Rectangle boundingBox)
		{
			// The rectangle is passed by read-only reference, matching the in parameter of the
			// native declaration.
			var __ret = PtxPdfForms_RadioButton_AddNewWidget(Handle, in boundingBox);
			// The call cannot return null if it succeeded.
			if (__ret == System.IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return Widget.CreateDynamicObject(__ret);
		}
    }
}
