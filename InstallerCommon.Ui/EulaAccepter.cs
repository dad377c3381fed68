using Pelreria.VisualInstaller;

namespace InstallerCommon.Ui
{
    public static class EulaAccepter
    {
        /// <summary>
        /// Records in the bundle that the user accepted the licence.
        /// </summary>
        public static void AcceptEula(PageViewModelBase viewModel)
        {
            viewModel.WriteVariableToBundle("EulaAccepted", "1");
        }
    }
}
