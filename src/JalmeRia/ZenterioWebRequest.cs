using CaldaDor;

namespace JalmeRia
{
	// The backend domain the web requests go to.
	public static class ZenterioWebRequest
	{
		const string releaseDomain = "vendor.example";

		public static string getDomainGlobal() { return Constants.domainName; }

		public static string getTargetDomainUsedByReleaseBuild() { return releaseDomain; }
	}
}
