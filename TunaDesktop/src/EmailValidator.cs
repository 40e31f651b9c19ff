using System.Text.RegularExpressions;

namespace TunaDesktop
{
    public static class EmailValidator
    {
        // local-part@domain with at least one dot in the domain and a top-level part of two or
        // more letters
        private static readonly Regex Address =
            new Regex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$");

        public static bool IsValidAddress(string address)
        {
            return address != null && Address.IsMatch(address.Trim());
        }
    }
}
