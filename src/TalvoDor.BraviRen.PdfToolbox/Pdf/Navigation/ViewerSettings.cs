using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	public class ViewerSettings : NativeObject
	{
		/// <summary>
		/// Getters pass a by-ref out value and return a success flag; setters pass the value as an
		/// array.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_GetPageDisplay(IntPtr handle, ref PageDisplay pageDisplay);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_SetPageDisplay(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] PageDisplay[] pageDisplay);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_GetActivePane(IntPtr handle, ref ViewerNavigationPane retNullable);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_SetActivePane(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] ViewerNavigationPane[] activePane);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_GetFullScreen(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_SetFullScreen(IntPtr handle, bool fullScreen);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_GetHideToolbar(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_SetHideToolbar(IntPtr handle, bool hideToolbar);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_GetHideMenubar(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_SetHideMenubar(IntPtr handle, bool hideMenubar);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_GetDisplayDocumentTitle(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfNav_ViewerSettings_SetDisplayDocumentTitle(IntPtr handle, bool displayDocumentTitle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfNav_ViewerSettings_Copy(IntPtr targetDocument, IntPtr viewerSettings);

		internal ViewerSettings(IntPtr handle) : base(handle) { }

		internal static new ViewerSettings CreateDynamicObject(IntPtr handle)
		{
			return new ViewerSettings(handle);
		}

		/// <summary>
		/// Gets or sets the <see cref="PageDisplay"/> mode that controls how pages are displayed initialy when a document is opened.
		/// </summary>
		public PageDisplay? PageDisplay
		{
			get
			{
				// False means either no value is set or a failure. ThrowLastError(true) decides,
				// and if it returns, the property is null.
				PageDisplay retVal = default(PageDisplay);
				if (!PtxPdfNav_ViewerSettings_GetPageDisplay(Handle, ref retVal))
				{
					NativeBase.ThrowLastError(true);
					return default(PageDisplay?);
				}
				return retVal;
			}
			set
			{
				// The nullable is converted by NullableToArray and marshalled as an array pointer,
				// matching the LPArray parameter.
				if (!PtxPdfNav_ViewerSettings_SetPageDisplay(Handle, NullableToArray(value)))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="ViewerNavigationPane"/> mode that controls which navigation pane is displayed initially when a document is viewed.
		/// </summary>
		public ViewerNavigationPane? ActivePane
		{
			get
			{
				// None is only a placeholder. On failure null is returned, so None never comes
				// from a failed call.
				ViewerNavigationPane retVal = ViewerNavigationPane.None;
				if (!PtxPdfNav_ViewerSettings_GetActivePane(Handle, ref retVal))
				{
					NativeBase.ThrowLastError(true);
					return default(ViewerNavigationPane?);
				}
				return retVal;
			}
			set
			{
				if (!PtxPdfNav_ViewerSettings_SetActivePane(Handle, NullableToArray(value)))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the value that specifies whether the viewer should start in the "Full Screen mode" that hides the menubar and the window controls.
		/// </summary>
		public bool FullScreen
		{
			get
			{
				// False can mean off or failure, so ThrowLastError(true) is consulted. If it
				// returns, false is reported as off.
				var retVal = PtxPdfNav_ViewerSettings_GetFullScreen(Handle);
				if (!retVal)
				{
					NativeBase.ThrowLastError(true);
				}
				return retVal;
			}
			set
			{
				// A false result from any native setter is always treated as an error.
				if (!PtxPdfNav_ViewerSettings_SetFullScreen(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the value that specifies whether the viewer should hide its toolbar.
		/// </summary>
		public bool HideToolbar
		{
			get
			{
				// The same false-means-off-or-failure rule as FullScreen applies.
				var retVal = PtxPdfNav_ViewerSettings_GetHideToolbar(Handle);
				if (!retVal)
				{
					NativeBase.ThrowLastError(true);
				}
				return retVal;
			}
			set
			{
				if (!PtxPdfNav_ViewerSettings_SetHideToolbar(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the value that specifies whether the viewer should hide its menubar.
		/// </summary>
		public bool HideMenubar
		{
			get
			{
				// The same false-means-off-or-failure rule as FullScreen applies.
				var retVal = PtxPdfNav_ViewerSettings_GetHideMenubar(Handle);
				if (!retVal)
				{
					NativeBase.ThrowLastError(true);
				}
				return retVal;
			}
			set
			{
				if (!PtxPdfNav_ViewerSettings_SetHideMenubar(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the value that specifies whether the viewer should display the title of the document instead of the name of the file.
		/// </summary>
		public bool DisplayDocumentTitle
		{
			get
			{
				// The same false-means-off-or-failure rule as FullScreen applies.
				var retVal = PtxPdfNav_ViewerSettings_GetDisplayDocumentTitle(Handle);
				if (!retVal)
				{
					NativeBase.ThrowLastError(true);
				}
				return retVal;
			}
			set
			{
				if (!PtxPdfNav_ViewerSettings_SetDisplayDocumentTitle(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <param name="targetDocument">Target PDF document.</param>
		public static ViewerSettings Copy(Document targetDocument, ViewerSettings viewerSettings)
		{
			// Both arguments are checked before initialisation, so null never reaches a Handle
			// dereference.
			if (targetDocument == null)
			{
				throw new ArgumentNullException(nameof(targetDocument));
			}
			if (viewerSettings == null)
			{
				throw new ArgumentNullException(nameof(viewerSettings));
			}
			// The library is initialised before the first native call on this static path.
			NativeBase.Init();
			// A zero handle is the failure signal; otherwise the returned handle is wrapped as a
			// new ViewerSettings.
			var retVal = PtxPdfNav_ViewerSettings_Copy(targetDocument.Handle, viewerSettings.Handle);
			if (retVal == IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return ViewerSettings.CreateDynamicObject(retVal);
		}

	}
}
