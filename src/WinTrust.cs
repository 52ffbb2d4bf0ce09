using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Checks a file's Authenticode signature with Windows' WinVerifyTrust: the signature matches the file's
/// content, its certificate chains to a trusted root, and its publisher is the one that signed this program.
/// Both clients' software updaters use it.
/// </summary>
static class WinTrust
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	struct FileInfo
	{
		public int Size;
		public string FilePath;
		public IntPtr File;
		public IntPtr KnownSubject;
	}

	[StructLayout(LayoutKind.Sequential)]
	struct Data
	{
		public int Size;
		public IntPtr PolicyCallbackData;
		public IntPtr SipClientData;
		public int UiChoice;
		public int RevocationChecks;
		public int UnionChoice;
		public IntPtr FileInfo;
		public int StateAction;
		public IntPtr StateData;
		public IntPtr UrlReference;
		public int ProvFlags;
		public int UiContext;
	}

	const int WTD_UI_NONE = 2;
	const int WTD_CHOICE_FILE = 1;
	static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

	[DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
	static extern int WinVerifyTrust(IntPtr window, ref Guid action, ref Data data);

	/// <summary>
	/// True when the file's signature is intact and trusted and its publisher is this program's; throws where
	/// wintrust.dll is missing.
	/// </summary>
	internal static bool Verify(string path)
	{
		// WinVerifyTrust checks this size field before reading the struct. Marshal.SizeOf gives
		// the unmanaged size, not the managed one.
		var file = new FileInfo { Size = Marshal.SizeOf(typeof(FileInfo)), FilePath = path };
		IntPtr filePointer = Marshal.AllocHGlobal(file.Size);
		try {
			// This copies the struct into the unmanaged block. It also allocates a native copy of
			// FilePath, which DestroyStructure must release.
			Marshal.StructureToPtr(file, filePointer, false);
			var data = new Data { Size = Marshal.SizeOf(typeof(Data)), UiChoice = WTD_UI_NONE, UnionChoice = WTD_CHOICE_FILE, FileInfo = filePointer };
			Guid action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
			// Zero is the only success result; any other value fails. The certificate comparison
			// runs only after the signature has checked out. It matches the signer's Subject
			// against the one on this program's own assembly.
			return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0
				&& X509Certificate.CreateFromSignedFile(path).Subject == X509Certificate.CreateFromSignedFile(typeof(WinTrust).Assembly.Location).Subject;
		} finally {
			// This must run before FreeHGlobal, because it reads the string pointer out of the
			// block to free it.
			Marshal.DestroyStructure(filePointer, typeof(FileInfo));
			Marshal.FreeHGlobal(filePointer);
		}
	}
}
