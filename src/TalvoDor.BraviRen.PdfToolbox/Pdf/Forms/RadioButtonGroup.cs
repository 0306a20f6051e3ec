using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// An exclusive group of radio buttons.
    /// If you add buttons to the group together with corresponding widgets,
    /// no widgets need to be created individually for the radio buttons.
    /// </summary>
	public class RadioButtonGroup : Field
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButtonGroup_GetButtons(System.IntPtr handle);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButtonGroup_GetChosenButton(System.IntPtr handle);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern bool PtxPdfForms_RadioButtonGroup_SetChosenButton(System.IntPtr handle, System.IntPtr chosenButton);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButtonGroup_Create(System.IntPtr targetDocument);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButtonGroup_AddNewButtonW(System.IntPtr handle, [MarshalAs (UnmanagedType.LPWStr)] string exportName);
	
		internal RadioButtonGroup(System.IntPtr handle) : base(handle)
		{
		}
	
		/// <summary>
		/// This hides the inherited Field factory, so calls inside this class always build a
		/// RadioButtonGroup without a type lookup.
		/// </summary>
		internal static new RadioButtonGroup CreateDynamicObject(System.IntPtr handle)
		{
			return new RadioButtonGroup(handle);
		}

		/// <summary>
		/// The list of buttons of this group.
		/// </summary>
		public RadioButtonList Buttons
		{
			get
			{
				var __ret = PtxPdfForms_RadioButtonGroup_GetButtons(Handle);
				// The call cannot return null if it succeeded.
				if (__ret == System.IntPtr.Zero)
				{
					NativeBase.ThrowLastError(false);
				}
				return RadioButtonList.CreateDynamicObject(__ret);
			}
		}

		/// <summary>
		/// Gets or sets the chosen button within this group.
		/// </summary>
		public RadioButton ChosenButton
		{
			get
			{
				IntPtr __ret = PtxPdfForms_RadioButtonGroup_GetChosenButton(Handle);
				// If the call returns null erroneously we detect it by the last error handling.
				if (__ret == IntPtr.Zero)
				{
					// Zero is a valid result here, meaning no button is chosen. With true, only a
					// recorded error is raised, and null is returned otherwise.
					NativeBase.ThrowLastError(true);
				}
				return __ret != IntPtr.Zero ? RadioButton.CreateDynamicObject(__ret) : null;
			}
			set
			{
				// A null value is sent as a zero handle rather than being rejected on the managed
				// side.
				if (!PtxPdfForms_RadioButtonGroup_SetChosenButton(Handle, value != null ? value.Handle : IntPtr.Zero))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Creates an new empty radio button group for use in a new PDF document.
		/// </summary>
		/// <param name="targetDocument">The PDF document in which to create the new field.</param>
		/// <returns>A new radio button group object.</returns>
		public static RadioButtonGroup Create(Document targetDocument)
		{
			if (targetDocument == null)
			{
				// This is checked before Init, so a null document never reaches native code.
				throw new ArgumentNullException("targetDocument");
			}
			// The static factory initializes the library before its first native call. Instance
			// members never do this.
			NativeBase.Init();
			IntPtr __ret = PtxPdfForms_RadioButtonGroup_Create(targetDocument.Handle);
			// The call cannot return null if it succeeded.
			if (__ret == IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return CreateDynamicObject(__ret);
		}

		/// <summary>
		/// Adds a new radio button to the group.
		/// </summary>
		/// <param name="exportName">Name for exporting the selected value.</param>
		/// <returns>The new radio button.</returns>
		public RadioButton AddNewButton(string exportName)
		{
			// The name is marshalled as a wide null-terminated string. A null name is not checked
			// here and goes through as a null pointer.
			IntPtr __ret = PtxPdfForms_RadioButtonGroup_AddNewButtonW(Handle, exportName);
			// The call cannot return null if it succeeded.
			if (__ret == IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return RadioButton.CreateDynamicObject(__ret);
		}
    }
}
