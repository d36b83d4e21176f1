/*
 * Shows the shell's common file dialog through COM interop, either to pick a folder or to pick one
 * file type, and returns the chosen path or null. Both pickers follow the same steps: set options
 * and title, start in the folder from NearestExisting, show the dialog modally and read the
 * result's path. The finally block then releases every COM object and frees every native buffer.
 */
using System.Runtime.InteropServices;

namespace Privilix.App.Helpers;

internal static partial class FolderPicker
{
	/// <summary>
	/// Returns null both when the user cancels and on any other failing HRESULT from Show.
	/// </summary>
	public static string? Pick(nint owner, string title, string initialFolder)
	{
		var dialog = (IFileOpenDialog)new FileOpenDialogCoClass();
		try
		{
			dialog.SetOptions(FosPickFolders | FosForceFileSystem | FosPathMustExist);
			dialog.SetTitle(title);
			// A missing start folder is not an error: the closest existing ancestor is used. If
			// there is none, or SHCreateItemFromParsingName returns nonzero, the dialog keeps its
			// own default folder.
			var initial = NearestExisting(initialFolder);
			if (initial is not null && SHCreateItemFromParsingName(
					initial, nint.Zero, typeof(IShellItem).GUID, out var item) == 0)
			{
				dialog.SetFolder(item);
				Marshal.ReleaseComObject(item);
			}

			var hr = dialog.Show(owner);
			if (hr == ErrorCancelled)
				return null;
			if (hr != 0)
				return null;
			dialog.GetResult(out var result);
			// GetDisplayName hands back a CoTaskMem wide string that the caller owns, so it is
			// copied to a managed string and then freed.
			result.GetDisplayName(SigdnFileSysPath, out var raw);
			Marshal.ReleaseComObject(result);
			var path = Marshal.PtrToStringUni(raw);
			Marshal.FreeCoTaskMem(raw);
			return path;
		}
		finally
		{
			Marshal.ReleaseComObject(dialog);
		}
	}

	public static string? PickFile(nint owner, string title, string initialFolder,
		string filterName, string pattern)
	{
		var dialog = (IFileOpenDialog)new FileOpenDialogCoClass();
		var nameNative = Marshal.StringToCoTaskMemUni(filterName);
		var patternNative = Marshal.StringToCoTaskMemUni(pattern);
		// Native filter entry of two pointer-sized slots, name first and pattern second;
		// SetFileTypes is told it holds one entry.
		var spec = Marshal.AllocCoTaskMem(nint.Size * 2);
		try
		{
			Marshal.WriteIntPtr(spec, nameNative);
			Marshal.WriteIntPtr(spec, nint.Size, patternNative);
			dialog.SetFileTypes(1, spec);
			dialog.SetOptions(FosForceFileSystem | FosPathMustExist | FosFileMustExist);
			dialog.SetTitle(title);
			var initial = NearestExisting(initialFolder);
			if (initial is not null && SHCreateItemFromParsingName(
					initial, nint.Zero, typeof(IShellItem).GUID, out var item) == 0)
			{
				dialog.SetFolder(item);
				Marshal.ReleaseComObject(item);
			}
			// Unlike Pick, this does not tell cancel apart from other failures; both return null.
			if (dialog.Show(owner) != 0)
				return null;
			dialog.GetResult(out var result);
			result.GetDisplayName(SigdnFileSysPath, out var raw);
			Marshal.ReleaseComObject(result);
			var path = Marshal.PtrToStringUni(raw);
			Marshal.FreeCoTaskMem(raw);
			return path;
		}
		finally
		{
			// The native filter buffers are freed only here, after the dialog has been shown and
			// released.
			Marshal.ReleaseComObject(dialog);
			Marshal.FreeCoTaskMem(nameNative);
			Marshal.FreeCoTaskMem(patternNative);
			Marshal.FreeCoTaskMem(spec);
		}
	}

	/// <summary>Nearest existing ancestor of a path, or null when none can be
	/// made out; relative paths the caller accepts are not anchorable.</summary>
	private static string? NearestExisting(string path)
	{
		// Example: for C:\a\b\c where only C:\a exists, the loop strips c, then b, and returns
		// C:\a. If the walk passes the root, GetDirectoryName returns null and the result is null.
		// Blank input also gives null.
		try
		{
			var full = string.IsNullOrWhiteSpace(path) ? null : System.IO.Path.GetFullPath(path);
			while (!string.IsNullOrEmpty(full) && !Directory.Exists(full))
				full = System.IO.Path.GetDirectoryName(full);
			return string.IsNullOrEmpty(full) ? null : full;
		}
		catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
		{
			return null;
		}
	}

	/// <summary>
	/// Loads shell32 only from the system directory. The call returns an HRESULT, where 0 means the
	/// item was created.
	/// </summary>
	[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
	private static extern int SHCreateItemFromParsingName(
		string path, nint bindContext, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem item);

	/// <summary>
	/// Option bits are OR-ed together for SetOptions. ErrorCancelled is the HRESULT that Show
	/// returns when the user dismisses the dialog.
	/// </summary>
	private const uint FosPickFolders = 0x00000020;
	private const uint FosForceFileSystem = 0x00000040;
	private const uint FosPathMustExist = 0x00000800;
	private const uint SigdnFileSysPath = 0x80058000;
	private const int ErrorCancelled = unchecked((int)0x800704C7);
	private const uint FosFileMustExist = 0x00001000;

	/// <summary>The shell's common file dialog (CLSID_FileOpenDialog).</summary>
	[ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
	private class FileOpenDialogCoClass
	{
	}

	/// <summary>
	/// COM calls go by vtable slot, so these members must keep this exact order, including ones
	/// never called here.
	/// </summary>
	[ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IFileOpenDialog
	{
		/// <summary>
		/// PreserveSig keeps Show's HRESULT as a return value, so a cancel is not raised as an
		/// exception.
		/// </summary>
		[PreserveSig] int Show(nint parent);
		void SetFileTypes(uint cFileTypes, nint rgFilterSpec);
		void SetFileTypeIndex(uint iFileType);
		void GetFileTypeIndex(out uint piFileType);
		void Advise(nint pfde, out uint pdwCookie);
		void Unadvise(uint dwCookie);
		void SetOptions(uint fos);
		void GetOptions(out uint pfos);
		void SetDefaultFolder(IShellItem psi);
		void SetFolder(IShellItem psi);
		void GetFolder(out IShellItem ppsi);
		void GetCurrentSelection(out IShellItem ppsi);
		void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
		void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
		void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
		void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
		void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
		void GetResult(out IShellItem ppsi);
		void AddPlace(IShellItem psi, int fdap);
		void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
		void Close(int hr);
		void SetClientGuid([MarshalAs(UnmanagedType.LPStruct)] Guid guid);
		void ClearClientData();
		void SetFilter(nint pFilter);
		void GetResults(out nint ppenum);
		void GetSelectedItems(out nint ppsai);
	}

	[ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IShellItem
	{
		void BindToHandler(nint pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
			[MarshalAs(UnmanagedType.LPStruct)] Guid riid, out nint ppv);
		void GetParent(out IShellItem ppsi);
		void GetDisplayName(uint sigdnName, out nint ppszName);
		void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
		void Compare(IShellItem psi, uint hint, out int piOrder);
	}
}
