using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AppvGenWpf.Licensing
{
    /// <summary>
    /// License details.
    /// </summary>
    public class LicenseDetails : INotifyPropertyChanged, ILicenseDetails
    {
        #region public enumerations and fields.
        /// <summary>
        /// Property changed event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Gets or sets a value specifying whether message is displayed on Generator start.
        /// </summary>
        public bool IsShowingOnStart
        {
            // Unlike the setters that follow, this setter and the ResellerId and PurchaseId
            // setters raise PropertyChanged on every assignment, even when the value is unchanged.
            get
            {
                return this.isShowingOnStart;
            }
            set
            {
                this.isShowingOnStart = value;
                this.RaisePropertyChanged("IsShowingOnStart");
            }
        }

        #region public properties.
        /// <summary>
        /// Gets or sets the reseller id.
        /// </summary>
        /// <value>The reseller id.</value>
        public uint ResellerId
        {
            get
            {
                return this.resellerId;
            }
            set
            {
                this.resellerId = value;
                this.RaisePropertyChanged("ResellerId");
            }
        }

        private uint resellerId;

        /// <summary>
        /// Gets or sets the purchase id.
        /// </summary>
        /// <value>The purchase id.</value>
        public uint PurchaseId
        {
            get
            {
                return this.purchaseId;
            }
            set
            {
                this.purchaseId = value;
                this.RaisePropertyChanged("PurchaseId");
            }
        }

        private uint purchaseId;

        /// <summary>
        /// Gets or sets the purchase date.
        /// </summary>
        /// <value>The purchase date.</value>
        public string PurchaseDate
        {
            get
            {
                return this.purchaseDate;
            }
            set
            {
                // A null field is treated as empty so Equals can be called. Assigning an empty
                // string over a null field therefore stores it and raises nothing.
                if (this.purchaseDate == null)
                {
                    this.purchaseDate = string.Empty;
                }
                if (!this.purchaseDate.Equals(value))
                {
                    this.purchaseDate = value;
                    // IsLicensed, DaysLeft and SubscriptionDays are computed from the dates and
                    // have no setters. Bindings on them refresh only through these notifications.
                    this.RaisePropertyChanged("PurchaseDate");
                    this.RaisePropertyChanged("IsLicensed");
                    this.RaisePropertyChanged("DaysLeft");
                    this.RaisePropertyChanged("SubscriptionDays");
                }
            }
        }

        private string purchaseDate;

        /// <summary>
        /// Gets or sets the subscription date.
        /// </summary>
        /// <value>The subscription date.</value>
        public string SubscriptionDate
        {
            get
            {
                return this.subscriptionDate;
            }
            set
            {
                if (this.subscriptionDate == null)
                {
                    this.subscriptionDate = string.Empty;
                }

                if (!this.subscriptionDate.Equals(value))
                {
                    subscriptionDate = value;
                }

                // These notifications are raised on every assignment, even when the date is
                // unchanged.
                this.RaisePropertyChanged("SubscriptionDate");
                this.RaisePropertyChanged("IsLicensed");
                this.RaisePropertyChanged("DaysLeft");
                this.RaisePropertyChanged("SubscriptionDays");
            }
        }

        private string subscriptionDate;

        /// <summary>
        /// Gets or sets the product ids.
        /// </summary>
        /// <value>The product ids.</value>
        public List<uint> ProductIds
        {
            get
            {
                return this.productIds;
            }
            set
            {
                if (this.productIds != value)
                {
                    this.productIds = value;
                    this.RaisePropertyChanged("ProductId");
                }
            }
        }

        private List<uint> productIds;

        /// <summary>
        /// Gets the number of subscription days.
        /// </summary>
        public int SubscriptionDays
        {
            get
            {
                // A null or empty subscription date means there is no end date. int.MaxValue is
                // the marker that DaysLeft and IsLicensed test for.
                if (string.IsNullOrEmpty(this.subscriptionDate))
                {
                    return int.MaxValue;
                }
                else
                {
                    DateTime purchaseDateTime = DateTimeHelper.getInFixedFormat(this.purchaseDate);
                    DateTime subscriptionDateTime = DateTimeHelper.getInFixedFormat(this.subscriptionDate);
                    // Whole days from purchase to end. For example, a purchase on 1 March with an
                    // end on 31 March gives 30.
                    return (subscriptionDateTime - purchaseDateTime).Days;
                }
            }
        }

        /// <summary>
        /// Gets or sets the quantity allowed by the user's subscription.
        /// </summary>
        /// <value>The quantity.</value>
        public uint Quantity
        {
            get
            {
                return this.quantity;
            }
            set
            {
                if (this.quantity != value)
                {
                    this.quantity = value;
                    this.RaisePropertyChanged("Quantity");
                }
            }
        }

        private uint quantity;

        /// <summary>
        /// Gets or sets the registration name.
        /// </summary>
        /// <value>The reg name.</value>
        public string RegName
        {
            get
            {
                return this.regName;
            }
            set
            {
                if (this.regName == null)
                {
                    regName = string.Empty;
                }

                if (!this.regName.Equals(value))
                {
                    regName = value;
                    this.RaisePropertyChanged("RegName");
                }
            }
        }

        private string regName;

        /// <summary>
        /// Gets or sets the software version allowed by user's subscription.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                if (this.version == null)
                {
                    this.version = string.Empty;
                }

                if (!this.version.Equals(value))
                {
                    this.version = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }

        private string version;

        /// <summary>
        /// Determines whether generator instance has a valid license.
        /// </summary>
        public bool IsLicensed
        {
            get
            {
                // Both conditions must hold, and DaysLeft is only evaluated when the key is valid.
                // Without a subscription date DaysLeft is int.MaxValue, so validity then rests on
                // the key alone.
                return KeyValidator.IsKeyValid && this.DaysLeft > 0;
            }
        }

        /// <summary>
        /// The word that goes with DaysLeft.
        /// </summary>
        public string DayLeft
        {
            get { return this.DaysLeft == 1 ? "day" : "days"; }
        }

        /// <summary>
        /// Gets the number of remaining subscription days.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                // Passes the no-end-date marker through so it never reaches the date arithmetic
                // below.
                if (this.SubscriptionDays == int.MaxValue)
                {
                    return int.MaxValue;
                }
                else
                {
                    DateTime subscriptionDateTime = DateTimeHelper.getInFixedFormat(this.subscriptionDate);
                    // DateTime.Now.Date drops the time of day, so the count changes only at
                    // midnight.
                    TimeSpan tsCurrent = subscriptionDateTime - DateTime.Now.Date;
                    // The +1 counts the end date itself. Ending today gives 1, so the licence is
                    // still valid; ending yesterday gives 0 and IsLicensed becomes false.
                    return tsCurrent.Days + 1;
                }
            }
        }
        #endregion

        #region private methods.
        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName"> The property name. </param>
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so raising is skipped.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private bool isShowingOnStart;
    }
}
