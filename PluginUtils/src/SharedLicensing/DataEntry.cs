using System.Net.Mail;

namespace SharedLicensing
{
    /// <summary>
    /// What the trial sign-up form asks for.
    /// </summary>
    public class DataEntry
    {
        public string FullName { get; set; } = "";

        public string Company { get; set; } = "";

        public string Email { get; set; } = "";

        public bool Successful()
        {
            return MailAddress.TryCreate(Email, out var address) && address.Address == Email;
        }
    }
}
