/*
 * Public-field record of URLs, user, tenant and collaboration space returned after login.
 */
namespace Daldarix.Exchange._3DExperience {
	public class LoginResponseInfo {
		public string SpaceURL;
		public string URLWithTransientTicket;
		public string SelectedCollabSpace;
		public string UserName;
		public string Tenant;
		public string DashboardURL;
		public string SwymURL;
		public string PassportURL;
	}
}
