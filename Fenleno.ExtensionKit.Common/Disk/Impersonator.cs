using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Fenleno.ExtensionKit.Common.Disk
{
	/// <summary>
	/// Runs the code inside its using block as the given Windows account (LogonUser + impersonation);
	/// disposing ends the impersonation. Used by DiskOperations and Fenleno.ExtensionKit.Common.LocalFileTransfer LocalFileTransfer.
	/// With no user name the current account is kept.
	/// </summary>
	public sealed class Impersonator : IDisposable
	{
		private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
		private const int LOGON32_PROVIDER_WINNT50 = 3;

		private IntPtr _token = IntPtr.Zero;
		private WindowsImpersonationContext _context;

		public Impersonator(string domain, string username, string password)
		{
			if (string.IsNullOrEmpty(username))
				return;

			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new PlatformNotSupportedException("Impersonating a Windows account needs Windows.");

			if (!LogonUser(username, string.IsNullOrEmpty(domain) ? "." : domain, password,
				LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out _token))
				throw new Win32Exception(Marshal.GetLastWin32Error());

			_context = WindowsIdentity.Impersonate(_token);
		}

		public void Dispose()
		{
			_context?.Undo();
			_context?.Dispose();
			_context = null;
			if (_token != IntPtr.Zero)
			{
				CloseHandle(_token);
				_token = IntPtr.Zero;
			}
		}

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
			int dwLogonType, int dwLogonProvider, out IntPtr phToken);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);
	}
}
