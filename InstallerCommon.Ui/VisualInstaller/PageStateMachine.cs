using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller.Status;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// Moves between the pages of the sequence detect chose (InstallerConfiguration.xml).
    /// </summary>
    public class PageStateMachine
    {
        private readonly MainWindowViewModel mainViewModel;
        private readonly List<IBootstrapperPage> pages;
        private IList<string> sequence = new List<string>();

        /// <summary>
        /// Counts SetPage calls, so a page that moves elsewhere while it is being shown is seen.
        /// </summary>
        private int navigations;

        public PageStateMachine(MainWindowViewModel mainViewModel, IEnumerable<IBootstrapperPage> pages)
        {
            this.mainViewModel = mainViewModel;
            this.pages = pages.ToList();
        }

        /// <summary>
        /// Takes the named sequence and shows its first page; silent, embedded and passive runs
        /// walk it instead, an embedded run as a silent one.
        /// </summary>
        public void Start(string sequenceName)
        {
            sequence = mainViewModel.Model.Configuration.UI.Sequences.First(s => s.Name == sequenceName).Pages;

            if (mainViewModel.Silent || mainViewModel.Bootstrapper.Command.Display == Display.Passive)
            {
                WalkUnattended(mainViewModel.Silent);
            }
            else
            {
                SetPage(sequence[0], null);
            }
        }

        /// <summary>
        /// Initializes the page and shows it when its OnBeforeShowPage agrees. A page that
        /// declines is skipped for the next one of the sequence, unless it moved to another page
        /// itself. Progress with nothing planned plans the action of the installation mode.
        /// </summary>
        public void SetPage(string pageName, string transition)
        {
            if (pageName == "Progress" && !mainViewModel.Planned)
            {
                mainViewModel.PlanAction(ActionOf(mainViewModel.InstallationMode));
                return;
            }

            int navigation = ++navigations;
            IBootstrapperPage page = Find(pageName);
            if (page != null)
            {
                page.Initialize(mainViewModel);
                if (page.OnBeforeShowPage())
                {
                    mainViewModel.Transition = transition;
                    mainViewModel.CurrentPage = page;
                    return;
                }
            }

            int index = sequence.IndexOf(pageName);
            if (navigation == navigations && index >= 0 && index + 1 < sequence.Count)
            {
                SetPage(sequence[index + 1], transition);
            }
        }

        /// <summary>
        /// Shows the page after the current one.
        /// </summary>
        public void NextPage()
        {
            int index = sequence.IndexOf(mainViewModel.CurrentPage.PageName);
            if (index >= 0 && index + 1 < sequence.Count)
            {
                SetPage(sequence[index + 1], "Normal");
            }
        }

        /// <summary>
        /// Every page before Progress is initialized and asked whether the run may go on; then
        /// the action Burn was started with is planned.
        /// </summary>
        private void WalkUnattended(bool silent)
        {
            foreach (string pageName in sequence.TakeWhile(name => name != "Progress"))
            {
                IBootstrapperPage page = Find(pageName);
                if (page == null)
                {
                    continue;
                }

                page.Initialize(mainViewModel);
                if (!(silent ? page.OnSilentInstall() : page.OnPassiveInstall()))
                {
                    mainViewModel.Model.Logger.Log("Page " + pageName + " stopped the unattended run.");
                    mainViewModel.Quit();
                    return;
                }
            }

            mainViewModel.PlanAction(mainViewModel.Bootstrapper.Command.Action);
        }

        private IBootstrapperPage Find(string pageName)
        {
            return pages.FirstOrDefault(page => page.PageName == pageName);
        }

        private static LaunchAction ActionOf(InstallationMode mode)
        {
            return mode == InstallationMode.Uninstall ? LaunchAction.Uninstall
                 : mode == InstallationMode.Repair ? LaunchAction.Repair
                 : LaunchAction.Install;
        }
    }
}
