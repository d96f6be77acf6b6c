/*
 * Data source for the help window. It creates a MessageVM and a RegisterVM built from the registry
 * app root and two Rev values. It also exposes the license text from resources, the running
 * assembly's version and the shared LicenseVM instance.
 */
using System;
using System.Reflection;
using ZipItVM;
using ZipItModel;
using ZipItLite.Registry;

namespace ZipItLite.VM
{
    public class HelpVM
    {
        public HelpVM()
        {
            this.MessageVM = new MessageVM();
            this.RegisterVM = new RegisterVM(RegistryService.AppRoot, Rev.MRevision, Rev.K);
        }

        public MessageVM MessageVM { get; private set; }

        public RegisterVM RegisterVM { get; private set; }

        public string LicenseText
        {
            get
            {
                return Properties.Resources.License;
            }
        }

        public string ProductVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public LicenseVM License
        {
            get { return LicenseVM.Instance; }
        }
    }
}
