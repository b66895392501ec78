// Stand-in for time.track.framework.Licence, the product's licence library (key file and licence
// server), which is not available here. This stand-in refuses: no key exists and none is made, so
// every read answers "unlicensed" and every call to the licence server fails.
using System;
using System.Security.Cryptography;
using System.Text;

namespace time.track.framework
{
    public class Licence
    {
        /// <summary>
        /// No Eticadata/Gop integration is licensed.
        /// </summary>
        public bool EticadataProcess
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// SMS messages the local licence allows: none.
        /// </summary>
        public int NumberSms
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// SMS messages the cloud licence allows: none.
        /// </summary>
        public int NumberSMSCloud
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Without a licence a cloud account runs as a demo.
        /// </summary>
        public bool CloudDemo
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Movements a cloud demo may hold before imports stop.
        /// </summary>
        public int CloudDemoMovsLimit
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the local licence of the given application. There is no key, so the permissions
        /// are those of an unlicensed installation.
        /// </summary>
        public time.track.logic.Version GetLicenceInfo(string app)
        {
            return new time.track.logic.Version();
        }

        /// <summary>
        /// Asks the licence server for the permissions of a cloud account. The server refuses, so
        /// the permissions are those of an unlicensed installation.
        /// </summary>
        public time.track.logic.Version GetLicenceInfoCloud(string clientId, time.track.logic.Logic logic, string app)
        {
            return new time.track.logic.Version();
        }

        /// <summary>
        /// Asks the licence server for a new key to be written in the given folder. The server
        /// refuses and nothing is written.
        /// </summary>
        public bool UpdateLicence(string path)
        {
            return false;
        }

        /// <summary>
        /// Reports a sent SMS to the licence server, which counts it against the quota. The server
        /// refuses.
        /// </summary>
        public bool AddMessage(string app, string number, string message, string client)
        {
            return false;
        }

        /// <summary>
        /// An id of this machine: the SHA-256 of its name and OS version, first 16 bytes as upper
        /// case hex (32 characters). The same machine always gives the same id.
        /// </summary>
        public static string GetHardwareID()
        {
            string source = Environment.MachineName + "|" + Environment.OSVersion.VersionString;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 16; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
