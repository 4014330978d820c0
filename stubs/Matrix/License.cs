// Stand-in for the licence manager of the Matrix XMPP library (MatriX). The library's licence check
// stays in force: no key is accepted, so XmppClient.Open() refuses to connect (see XmppClient.cs).
using System;

namespace Matrix.License
{
    public static class LicenseManager
    {
        /// <summary>
        /// Takes a key and accepts none: the stand-in holds no licence a key could match.
        /// </summary>
        public static void SetLicense(string license)
        {
        }

        internal static LicenseException Refusal()
        {
            return new LicenseException("The licence key is not valid.");
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}
