/*
 * Compile-time constants holding the client's version number and source-control keyword strings,
 * for use wherever the build must be identified.
 */
namespace winboingo
{
    static internal class Version
    {
        public const string VersionNumber = "5.1.0071.0";
        public const string Date = "$Date: 2012-10-08 11:40:46 -0700 (Mon, 08 Oct 2012) $";
        public const string Revision = "$Revision: 20720 $";
        public const string Branch = "$HeadURL: https://svn.vendor.example/svn/clientdev/trunk/cpp/hotspotclient/win/project/Version.cs $";
    }
}
