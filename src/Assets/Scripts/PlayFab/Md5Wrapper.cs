/*
 * Builds a login id from a user id: it hashes a fixed salt prefix joined to the id with MD5 and
 * returns the digest as lowercase hex.
 */
namespace Assets.Scripts.PlayFab
{
    using System.Security.Cryptography;
    using System.Text;

    public class Md5Wrapper
    {
        private const string Key = "{YOUR-USER-ID-SALT}";

        public static string ConvertUserIdToMd5(string userId)
        {
            var md5 = MD5.Create();
            var inputBytes = Encoding.ASCII.GetBytes(Key + userId);
            var hash = md5.ComputeHash(inputBytes);

            var sb = new StringBuilder();
            // Each of the 16 hash bytes becomes two lowercase hex digits, so the result is always
            // 32 characters long.
            foreach (var x in hash)
                sb.Append(x.ToString("x2"));
            return sb.ToString();
        }
    }
}
