using System.Collections.Generic;
using SetupHelper.InstallRequirements;

namespace SetupHelper.Service
{
    /// <summary>
    /// The flags set from the command line and the install requirements that this machine lacks.
    /// </summary>
    public static class InstallerService
    {
        private static bool _initializationComplete;

        public static bool Silent { get; set; }

        public static bool ForcedReinstall { get; set; }

        public static bool StartInstallImmediately { get; set; }

        public static bool UseRandomCodes { get; set; }

        public static bool RestartRequired { get; set; }

        public static List<InstallRequirement> InstallRequirements { get; } = new List<InstallRequirement>();

        /// <summary>
        /// The first call collects, in install order, the requirements that are not installed yet;
        /// later calls return at once.
        /// </summary>
        public static void EnsureInitializationComplete()
        {
            if (_initializationComplete)
            {
                return;
            }

            var allRequirements = new InstallRequirement[]
            {
                new VcRedistributable(),
                new VcRedistributable2015(),
                new DotNetVersion(),
                new DotNet10Version(),
                new WebView(),
                new PelvatoInstaller(),
                new PatchInstaller()
            };

            foreach (var installRequirement in allRequirements)
            {
                if (installRequirement.IsInstalled())
                {
                    continue;
                }

                installRequirement.SetLocalFilePath();
                installRequirement.ForceReinstall = ForcedReinstall;
                InstallRequirements.Add(installRequirement);
            }

            _initializationComplete = true;
        }
    }
}
