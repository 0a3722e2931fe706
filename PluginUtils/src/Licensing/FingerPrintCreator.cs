/*
 * Returns the hardware fingerprint, or the given email when the fingerprint holds no more than the
 * four fixed base characters.
 */
using Utils;

namespace PluginUtils.Licensing
{
    public static class FingerPrintCreator
    {
        public static string Create(string email)
        {
            string FingerPrint = PluginUtils.FingerPrint.Value();

            if(FingerPrint.Length <= PluginUtils.FingerPrint.amountBaseCharacters)
            {
                return email;
            }

            return FingerPrint;
        }
    }
}
