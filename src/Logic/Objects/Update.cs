/*
 * A downloadable update version with its URL, labelled against the installed version.
 */
namespace WeltaVan.Logic.Objects
{
    public class Update
    {
        public int Version { get; set; }

		public string Url { get; set; }

        public string GetStatus()
        {
            // With current version 5, version 7 gives "New version", and ToString gives "7 New
            // version".
            if (Version > Program.AdminSettings.CurrentVersion)
            {
                return "New version";
            }
            if (Version < Program.AdminSettings.CurrentVersion)
            {
                return "Old version";
            }
            return "Current version";
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Version, GetStatus());
        }
    }
}
