/*
 * Keeps build identification text as compile-time constants in a static class that is never
 * instantiated.
 */
namespace CaldeRia
{
    static class Version
    {
        /// <summary>
        /// Const values are copied into any referencing assembly when it is compiled.
        /// </summary>
        public const string VersionNumber = "5.7.0191.0";
        public const string Date = "$Date: 2012-10-08 11:40:48 -0700 (Mon, 08 Oct 2012) $";
        public const string Revision = "$Revision: 20720 $";
        public const string Branch = "$HeadURL: https://svn.example/svn/clientdev/trunk/win/project/Version.cs $";
    }
}
