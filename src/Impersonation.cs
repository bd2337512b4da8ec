/*
 * Runs code under other Windows credentials by logging the account on through advapi32 and
 * impersonating the resulting token. The one impersonation context lives in a static field shared
 * by the whole process, so each ImpersonateUser call first ends any impersonation already in
 * place. The overload taking an Action pairs start and stop, so the revert happens even if the
 * action throws.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelvoTec
{
    public static class Impersonation
    {
        static WindowsImpersonationContext context;

        public static void ImpersonateUser(String username
            , String password)
        {
            // The domain "." names the local machine.
            ImpersonateUser(".", username, password);
        }

        public static void ImpersonateUser(String domain, String username
            , String password, Action action)
        {
            ImpersonateUser(domain, username, password);
            try
            {
                action();
            }
            finally
            {
                StopImpersonating();
            }
            
        }

        public static void ImpersonateUser(String domain, String username
            , String password)
        {
            // Clean up any prior ones
            StopImpersonating();

            IntPtr hToken;
            // The new-credentials logon type keeps the local identity and presents the given
            // credentials only for outbound network access; a zero return means failure, reported
            // with the Win32 error code.
            if (ImpersonationImports.LogonUser(
                username
                , domain
                , password
                , ImpersonationImports.LOGON32_LOGON_NEW_CREDENTIALS
                , ImpersonationImports.LOGON32_PROVIDER_DEFAULT
                , out hToken) == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            context = WindowsIdentity.Impersonate(hToken);
            // The raw token handle is released once impersonation has begun; the stored context is
            // what StopImpersonating later undoes.
            ImpersonationImports.CloseHandle(hToken);
        }

        public static void StopImpersonating()
        {
            // Calling this when nothing is impersonated does nothing.
            if( context != null )
            {
                context.Undo( );
                context.Dispose();
                context = null;
            }
        }

        /// <summary>
        /// The constants mirror Win32 logon type and provider values; the functions return nonzero
        /// on success, and SetLastError lets Marshal.GetLastWin32Error read the failure code.
        /// </summary>
        public static class ImpersonationImports
        {
            public const int LOGON32_LOGON_INTERACTIVE = 2;
            public const int LOGON32_LOGON_NETWORK = 3;
            public const int LOGON32_LOGON_BATCH = 4;
            public const int LOGON32_LOGON_SERVICE = 5;
            public const int LOGON32_LOGON_UNLOCK = 7;
            public const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8;
            public const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
            public const int LOGON32_PROVIDER_DEFAULT = 0;

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern int LogonUser( String lpszUsername
                , String lpszDomain, String lpszPassword
                , int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern int ImpersonateLoggedOnUser(IntPtr hToken);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern int RevertToSelf();

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern int CloseHandle(IntPtr hObject);
        }
    }
}
