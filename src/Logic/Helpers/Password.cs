/*
 * Checks a typed password against the stored admin password hash, and makes new hashes to store,
 * both as MD5 lowercase hex.
 */
using System.Security.Cryptography;
using System.Text;

namespace WeltaVan.Logic.Helpers
{
	public static class Password
	{
		public static bool Match(string password)
		{
			using (MD5 md5Hash = MD5.Create())
			{
				string hash = GetMd5Hash(md5Hash, password);
				// This is plain string equality, so the stored value must be in the same lowercase
				// hex form.
				return hash == Program.AdminSettings.Password;
			}
		}

		public static string Hash(string original)
		{
			using (MD5 md5Hash = MD5.Create())
			{
				return GetMd5Hash(md5Hash, original);
			}
		}

		private static string GetMd5Hash(MD5 md5Hash, string input)
		{
			byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
			var sBuilder = new StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				sBuilder.Append(data[i].ToString("x2"));
			}
			return sBuilder.ToString();
		}
	}
}
