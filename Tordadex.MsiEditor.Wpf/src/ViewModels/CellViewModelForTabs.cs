using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.UndoRedo;
using System.Windows;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
	/// <summary>
	/// Represents a business entity for a MSI file database table cell.
	/// </summary>
    public class CellViewModelForTabs : DependencyObject, INotifyPropertyChanged
	{
		#region Members

		private string errorText;
		
		private bool canUse;

		#endregion

        #region DependenceProperties

        /// <summary>
        /// Backs Value with a dependency property that defaults to null. As a DependencyObject, it
        /// must be read and written on the thread that created it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object),
        typeof(CellViewModelForTabs), new UIPropertyMetadata(null));

        #endregion
		#region Properties

		public bool IsRequired { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is key column.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is key column; otherwise, <c>false</c>.
		/// </value>
		public bool IsKeyColumn { get; set; }

		/// <summary>
		/// Gets or sets the size of the column.
		/// </summary>
		public int Size { get; set; }

		/// <summary>
		/// Gets or sets the type of the row.
		/// </summary>
		/// <value>
		/// The type of the row.
		/// </value>
		public Type Type { get; set; }

		/// <summary>
		/// Gets or sets the column name.
		/// </summary>
		public string ColumnName { get; set; }

        /// <summary>
        /// A flag indication that use column in interface
        /// </summary>
        public bool CanUse
        {
            get { return this.canUse; }
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged.
                this.canUse = value;
                this.OnPropertyChanged("CanUse");
            }
        }

		/// <summary>
		/// Gets or sets the error text.
		/// </summary>
		public string ErrorText
		{
			get { return this.errorText; }
			set
			{
				this.errorText = value;
				this.OnPropertyChanged("ErrorText");
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
        public Object Value
        {
            get { return GetValue(ValueProperty); }
            set
            {
                // Writes that reach ValueProperty through SetValue directly, such as bindings,
                // skip this setter. PropertyChanged is raised only for writes through Value.
                SetValue(ValueProperty, value);
                this.OnPropertyChanged("Value");
            }
        }

		/// <summary>
		/// Gets or sets the old value.this is used to check if value has been changed.
		/// </summary>
		public object OldValue { get; set; }

		/// <summary>
		/// Gets or sets the lookup type of the column.
		/// </summary>
		public MsiXmlColumnType LookupType { get; set; }

		/// <summary>
		/// Gets or sets the soft validation type of the column.
		/// </summary>
		public ValidationColumnType SoftValidationColumnType { get; set; }

        /// <summary>
        /// Gets or sets the special lookup type.
        /// </summary>
        public SpecialLookupType SpecialLookupType { get; set; }

		public ObservableCollection<SpecialLookupCollectionItem> SpecialLookup { get; set; }

		public ObservableCollection<string> Lookup { get; set; }

		public ObservableCollection<MaskedAttributeCollectionItem> MaskedAttributes { get; set; }

		public ObservableCollection<NewRowViewModel> NewRowViewModels { get; set; }

		#endregion

		#region Support INotifyPropertyChanged

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Helpers

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// A name that is not a property of this type throws. The check runs even when nothing
			// is subscribed.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
				throw new Exception("Invalid property name: " + propertyName);

			// Copied to a local so that a handler unsubscribing between the check and the call
			// cannot cause a null invocation.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the table the value belongs to.
		/// </summary>
		public MsiTable Table { get; set; }

		/// <summary>
		/// Gets or sets the row.
		/// </summary>
		public MsiRow CurrentRow { get; set; }
	}
}
