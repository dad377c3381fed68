namespace InstallerCommon.Ui
{
    public static class BuildChecker
    {
        /// <summary>
        /// Only the exact text "Production" is a production build.
        /// </summary>
        public static bool IsProduction(string buildType)
        {
            return buildType == "Production";
        }
    }
}
