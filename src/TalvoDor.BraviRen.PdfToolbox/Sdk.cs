/*
 * Wraps the native library's global calls: reading the library's version and producer name, and
 * initializing it with a license. Each member calls NativeBase.Init before its first native call.
 * A zero size or false result from the native side is turned into an exception by
 * NativeBase.ThrowLastError.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox
{
#pragma warning disable 1591

	public class Sdk : NativeObject
	{

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr Ptx_Sdk_GetVersionW(StringBuilder versionBuffer, UIntPtr versionSize);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr Ptx_Sdk_GetProducerFullNameW(StringBuilder producerFullNameBuffer, UIntPtr producerFullNameSize);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool Ptx_Sdk_InitializeW([MarshalAs(UnmanagedType.LPWStr)] string license, [MarshalAs(UnmanagedType.LPWStr)] string producerSuffix);

		/**
		 * Only used internally, do not use
		 */
		internal Sdk(IntPtr handle) : base(handle)
		{
		}

		/**
		 * Only used internally, do not use
		 */
		internal static Sdk CreateDynamicObject(IntPtr handle)
		{
			return new Sdk(handle);
		}

		public static string Version
		{
			get
			{
				NativeBase.Init();
				// A null buffer with size zero asks the native side only for the buffer length it
				// needs, and zero here means the call failed.
				UIntPtr size = Ptx_Sdk_GetVersionW(null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
					NativeBase.ThrowLastError(false);
				// The builder's capacity is set to the reported size so that the second call can
				// fill the buffer in one pass.
				StringBuilder strBuilder = new StringBuilder((int)size.ToUInt32());
				Ptx_Sdk_GetVersionW(strBuilder, size);
				return strBuilder.ToString();
			}
		}

		public static string ProducerFullName
		{
			get
			{
				NativeBase.Init();
				// Uses the same two-call pattern as Version: first query the size, then fill a
				// builder of that capacity.
				UIntPtr size = Ptx_Sdk_GetProducerFullNameW(null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
					NativeBase.ThrowLastError(false);
				StringBuilder strBuilder = new StringBuilder((int)size.ToUInt32());
				Ptx_Sdk_GetProducerFullNameW(strBuilder, size);
				return strBuilder.ToString();
			}
		}

		public static void Initialize(string license, string producerSuffix)
		{
			// Only the license is checked for null, and producerSuffix is passed through as given.
			if (license == null)
				throw new ArgumentNullException("license");
			NativeBase.Init();
			if (!Ptx_Sdk_InitializeW(license, producerSuffix))
				NativeBase.ThrowLastError(false);
		}
	}

#pragma warning restore 1591
}
