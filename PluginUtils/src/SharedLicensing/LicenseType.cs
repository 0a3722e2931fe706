/*
 * Licence kinds; Missing is zero, the value an unset field holds.
 */
namespace SharedLicensing
{
    public enum LicenseType
    {
        Missing = 0,
        Pro = 1,
        Trial = 2
    }
}
