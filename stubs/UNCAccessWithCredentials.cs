// Stand-in for UNCAccessWithCredentials, the helper that logs on to a Windows share (NetUseAdd)
// for the life of the object. Shares and Windows logons are not available here: a path counts as
// reachable when it is a folder this process can see, and the credentials are not checked.
using System;
using System.IO;

namespace UNCAccessWithCredentials
{
    public class UNCAccessWithCredentials : IDisposable
    {
        /// <summary>
        /// The Windows error code of the last failed NetUseWithCredentials, 0 after a success.
        /// </summary>
        public int LastError { get; private set; }

        /// <summary>
        /// Opens the share at path with the given account. Succeeds when path is a reachable
        /// folder; otherwise LastError is 53 (ERROR_BAD_NETPATH, the network path was not found).
        /// </summary>
        public bool NetUseWithCredentials(string path, string user, string domain, string password)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                LastError = 0;
                return true;
            }

            LastError = 53;
            return false;
        }

        /// <summary>
        /// Nothing was opened, so nothing is closed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
