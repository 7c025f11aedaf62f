/*
 * Defines the bindable contract of an About and registration dialog: every displayed value and
 * command is abstract except PurchaseId, which this base stores itself. Derived classes raise
 * change notifications through the protected OnPropertyChanged, and bindings observe them through
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace VALVINEX.Common.AboutWindow
{
    /// <summary>
    /// What an About and registration window shows: the product, its version and copyright, the
    /// registration state and licence details, the product key entry and the links. Each product
    /// fills it from its own licence and settings.
    /// </summary>
    public abstract class AboutWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for PurchaseId; stays 0 until a derived class assigns it.
        /// </summary>
        private uint purchaseId;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string ProductName { get; protected set; }

        public abstract string ProductVersion { get; protected set; }

        public abstract string CopyrightText { get; protected set; }

        public abstract ImageSource ProductImage { get; set; }

        public abstract string HomepageLink { get; protected set; }

        public abstract string LicenseAgreementLink { get; protected set; }

        public abstract bool IsNewVersionAvailable { get; protected set; }

        public abstract string NewVersion { get; protected set; }

        public abstract bool IsRegistered { get; protected set; }

        public abstract bool IsUnlimited { get; protected set; }

        public abstract bool IsRegKeyNotValid { get; protected set; }

        /// <summary>
        /// SerialKey, ButtonName and ProductImage are the only members with public setters, so code
        /// outside the hierarchy, such as a binding, can write them.
        /// </summary>
        public abstract string SerialKey { get; set; }

        public abstract string ButtonName { get; set; }

        public abstract string RegName { get; protected set; }

        public abstract string PurchaseDate { get; protected set; }

        public abstract string ValidTo { get; protected set; }

        public abstract uint UserLicensesNumber { get; protected set; }

        public uint PurchaseId
        {
            get { return purchaseId; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            protected set
            {
                purchaseId = value;
                OnPropertyChanged("PurchaseId");
            }
        }

        public abstract ICommand EnterRegInfoCommand { get; }

        public abstract ICommand BuyNowCommand { get; }

        public abstract ICommand DownloadNewVersionCommand { get; }

        public abstract ICommand OpenHomepageCommand { get; }

        public abstract ICommand OpenLicenseAgreementCommand { get; }

        public abstract ICommand OpenSupportPortalCommand { get; }

        public abstract ICommand ExitCommand { get; }

        /// <summary>
        /// The name must match the property name exactly, because bindings compare this string; the
        /// name is passed on without any check.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
