/*
 * Holds the state of one column's input field when a new row is created. This includes the
 * column's metadata (required, key, size, type, name), lookup and masked-attribute sources, and
 * the entered Value. Value is a WPF dependency property so it can serve as a binding target.
 * CanUse, ErrorText and Value also raise PropertyChanged through a name-checked OnPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.SoftValidation;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
	public class NewRowViewModel : DependencyObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Value is stored here. WPF bindings write through SetValue directly, so a binding-driven
		/// change does not pass through the CLR setter below and does not raise PropertyChanged.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(NewRowViewModel), new UIPropertyMetadata());

		private string errorText;

		private bool canUse;

		public bool IsRequired { get; set; }

		public bool IsKeyColumn { get; set; }

		public int Size { get; set; }

		public Type Type { get; set; }

		public string ColumnName { get; set; }

		/// <summary>
		/// Raises a notification on every set, even when the value is unchanged.
		/// </summary>
		public bool CanUse
		{
			get
			{
				return this.canUse;
			}
			set
			{
				this.canUse = value;
				OnPropertyChanged("CanUse");
			}
		}

		public string ErrorText
		{
			get { return errorText; }
			set
			{
				errorText = value;
				OnPropertyChanged("ErrorText");
			}
		}

		public object Value
		{
			get { return GetValue(ValueProperty); }
			set
			{
				SetValue(ValueProperty, value);
				OnPropertyChanged("Value");
			}
		}

		public MsiXmlColumnType LookupType { get; set; }

		public ValidationColumnType SoftValidationColumnType { get; set; }

		public SpecialLookupType SpecialLookupType { get; set; }

		public ObservableCollection<SpecialLookupCollectionItem> SpecialLookup { get; set; }

		public ObservableCollection<string> Lookup { get; set; }

		public ObservableCollection<MaskedAttributeCollectionItem> MaskedAttributes { get; set; }

		public ObservableCollection<NewRowViewModel> NewRowViewModels { get; set; }

		public MsiTable Table { get; set; }
		#region INotification
		public event PropertyChangedEventHandler PropertyChanged;
		// Create the OnPropertyChanged method to raise the event
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Checks the name against this object's properties via TypeDescriptor, so a misspelled
			// name throws instead of notifying nothing. For example, "Value" passes, while "Valu"
			// throws.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				throw new Exception("Invalid property name: " + propertyName);
			}

			// Copies the handler into a local so that a subscriber removed between the null check
			// and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
