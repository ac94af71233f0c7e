/*
 * Reads organization settings from the app configuration, builds an avatar URL from a hash of an
 * email address and sends mail over SMTP using configured credentials.
 */
using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Daldarix.Cloud.Common.Server
{
	public class SiteUtils
	{
		private static byte? orgId;
		public static byte OrganizationId
		{
			get
			{
				// The value is cached after the first read, so config changes are not seen until
				// the process restarts.
				if (orgId == null)
				{
					// A missing value, or one outside 0 to 255, falls back to 1.
					if (!byte.TryParse(ConfigurationManager.AppSettings.Get("OrganizationId"), out byte intOrgId))
						intOrgId = 1; // assume generic account

					orgId = intOrgId;
				}
				return orgId.Value;
			}
		}

		public static string OrganizationName
		{
			get
			{
				var orgName = ConfigurationManager.AppSettings.Get("OrganizationName");
				if (string.IsNullOrEmpty(orgName))
					orgName = "Daldarix";
				return orgName;
			}
		}

		private static string HashPasswordForStoringInConfigFile(string value)
		{
			var md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value));

			string gravatarId = "";
			for (int i = 0; i < hash.Length; i++)
			{
				// Sixteen MD5 bytes give a 32-character lowercase hex string.
				gravatarId += hash[i].ToString("x2").ToLowerInvariant();
			}
			return gravatarId;
		}

		public static string GetGravatarUrlForUser(string email, HttpContextBase currentContext)
		{
			// The address is trimmed and lower-cased first, so differently cased inputs give the
			// same hash.
			string gravatarId = HashPasswordForStoringInConfigFile(email.Trim().ToLower());
			return string.Format("https://secure.gravatar.com/avatar.php?gravatar_id={0}&size=60&default={1}", gravatarId,
				 "http://www.daldarix.com/Content/images/DefaultUser.jpg");

		}
		public static void SendEmail(MailMessage emailMessage)
		{
			string pw = ConfigurationManager.AppSettings.Get("SmtpPassword");
			// Port 587 with EnableSsl upgrades the connection to TLS. The timeout is 10 seconds,
			// and the From address doubles as the login name, so From must be set.
			var client = new SmtpClient
				 {
					  Host = "smtp.gmail.com",
					  Port = 587,
					  EnableSsl = true,
					  Timeout = 10000,
					  Credentials = new NetworkCredential(emailMessage.From.Address, pw)
				 };

			client.Send(emailMessage);

		}
	}
}
