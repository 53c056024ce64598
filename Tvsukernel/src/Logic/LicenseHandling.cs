using System.Linq;
using Tvsu.Beans;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Asks for the license of each update to install or defer whose package has one, and drops
    /// the updates whose license was declined.
    /// </summary>
    public class LicenseHandling
    {
        private readonly Update[] install;
        private readonly Update[] defer;
        private readonly GUIController controller;

        /// <param name="all">Every update of the review; only those to install or defer are asked for.</param>
        public LicenseHandling(Update[] install, Update[] defer, Update[] all, GUIController controller)
        {
            this.install = install;
            this.defer = defer;
            this.controller = controller;
        }

        public Update[] InstallDetails { get; private set; }

        public Update[] DeferDetails { get; private set; }

        public void ProcessUpdates()
        {
            InstallDetails = Accepted(install);
            DeferDetails = Accepted(defer);
        }

        private Update[] Accepted(Update[] updates)
        {
            return updates.Where(u => string.IsNullOrEmpty(u.Package.License) || controller.AskForLicenseAgreement(u)).ToArray();
        }
    }
}
