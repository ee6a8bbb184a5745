// Stand-in for the signed-in user: sign-in is not rebuilt. Its rights are the
// comma-separated numbers of the Web.config setting "UserRights".
namespace Welririx.Core
{
	using System.Configuration;
	using System.Linq;

	public class User
	{
		public bool HasAccess(int p_Right)
		{
			return (ConfigurationManager.AppSettings["UserRights"] ?? "").Split(',').Contains(p_Right.ToString());
		}
	}
}
