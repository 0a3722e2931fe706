/*
 * Holds one licence record as plain settable properties, with no checks on any value.
 */
using System;

namespace SharedLicensing
{
    /// <summary>
    /// The licence record: written at sign-up, read and updated by the licence check, sent to the licence server.
    /// </summary>
    public class Input
    {
        public string Mail { get; set; }

        public string Finger { get; set; }

        public DateTime SignUpDate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string FullName { get; set; }

        public bool FromSupport { get; set; }

        public bool Legacy { get; set; }

        public string AppName { get; set; }

        /// <summary>
        /// Stored as given; the constructor accepts zero or negative counts unchanged.
        /// </summary>
        public int Seats { get; set; }

        public DateTime LastCheckTime { get; set; }

        public bool LastTimeOk { get; set; }

        public int LicenseType { get; set; }

        public bool Pro { get; set; }

        /// <summary>
        /// Fills nine properties, storing creationDate as SignUpDate and _toolName as AppName;
        /// LastCheckTime stays DateTime.MinValue, LastTimeOk and Pro stay false and LicenseType
        /// stays 0 until set.
        /// </summary>
        public Input(string mail, string finger, DateTime creationDate, DateTime expirationDate, string fullName, bool fromSupport, bool legacy, string _toolName, int seats)
        {
            Mail = mail;
            Finger = finger;
            SignUpDate = creationDate;
            ExpirationDate = expirationDate;
            FullName = fullName;
            FromSupport = fromSupport;
            Legacy = legacy;
            AppName = _toolName;
            Seats = seats;
        }
    }
}
