using Tordadex.MsiEditor.Lookup.SpecialLookups;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
	/// <summary>
	/// Wizard step that exposes the import settings held in the shared context; every value is read
	/// from and written to that context, so other steps see the same state.
	/// </summary>
	public class SettingsStep : WizardStepViewModelBase
	{
		private readonly ImportFilesWizardContext context;

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsStep"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public SettingsStep(ImportFilesWizardContext context)
		{
			this.context = context;
			// Raises a change for Features whenever the package lookups change, so a feature
			// created through NewFeatureCommand shows up in the list without reopening the step.
			context.CurrentMsi.LookupMaps.LookupsUpdated += (sender, args) => OnPropertyChanged("Features");
		}

		/// <summary>
		/// Gets the accepted compression states.
		/// </summary>
		/// <value>The accepted compression states.</value>
		public List<string> AcceptedCompressionStates
		{
			get
			{
				return context.AcceptedCompressionStates;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="SettingsStep"/> is changeable.
		/// </summary>
		/// <value><c>true</c> if changeable; otherwise, <c>false</c>.</value>
		public bool CanChangeFeature
		{
			get
			{
				// Feature is locked when either a default component or a default feature was given
				// to the wizard.
				return !context.IsDefaultComponent && !context.IsDefaultFeature;
			}
		}

		/// <summary>
		/// Gets the compression.
		/// </summary>
		/// <value>The compression.</value>
		public CompressionType Compression
		{
			get
			{
				return context.Compression;
			}
		}

		/// <summary>
		/// Gets the compression states.
		/// </summary>
		/// <value>The compression states.</value>
		public Dictionary<string, CompressionType> CompressionStates
		{
			get
			{
				return context.CompressionStates;
			}
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public override string DisplayName
		{
			get
			{
				return "Settings";
			}
		}

		/// <summary>
		/// Gets or sets the feature.
		/// </summary>
		/// <value>The feature.</value>
		public string Feature
		{
			get { return context.Feature; }
			set
			{
				context.Feature = value;
				OnPropertyChanged("Feature");
			}
		}

		/// <summary>
		/// Gets the features.
		/// </summary>
		/// <value>The features.</value>
		public string[] Features
		{
			get
			{
				// Built fresh from the feature map on every read, so the list always reflects the
				// current lookups.
				return context.CurrentMsi.LookupMaps.FeatureMap.Select(x => x.Key).ToArray();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is ini files importing  via file table.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is ini files via file table; otherwise, <c>false</c>.
		/// </value>
		public bool IsIniFilesViaFileTable
		{
			get
			{
				return context.IsIniFilesViaFileTable;
			}
			set
			{
				context.IsIniFilesViaFileTable = value;
				// Clearing one INI option sets the other, so at least one import route stays
				// selected; this never recurses, because the other setter is only re-entered with
				// true.
				if (value == false)
				{
					IsIniFilesViaIniFileTable = true; //only one can be checked
				}
				OnPropertyChanged("IsIniFilesViaFileTable");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is ini files  importing via ini file table.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is ini files via ini file table; otherwise, <c>false</c>.
		/// </value>
		public bool IsIniFilesViaIniFileTable
		{
			get
			{
				return context.IsIniFilesViaIniFileTable;
			}
			set
			{
				context.IsIniFilesViaIniFileTable = value;
				if (value == false)
				{
					IsIniFilesViaFileTable = true; //only one can be checked
				}
				OnPropertyChanged("IsIniFilesViaIniFileTable");
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		public override bool IsValid
		{
			get
			{
				// The step can only be left once a feature is chosen; both null and empty count as
				// missing.
				return !string.IsNullOrEmpty(Feature);
			}
		}

		private Command newFeatureCommand;
		/// <summary>
		/// Gets the new feature command.
		/// </summary>
		/// <value>The new feature command.</value>
		public Command NewFeatureCommand
		{
			get
			{
				if (this.newFeatureCommand == null)
				{
					// Created once and cached, so bindings keep the same command instance; its
					// availability follows CanChangeFeature.
					newFeatureCommand = new Command(o => context.NewFeature(), o => CanChangeFeature);

				}
				return this.newFeatureCommand;

			}
		}

		/// <summary>
		/// Gets or sets the selected compression.
		/// </summary>
		/// <value>The selected compression.</value>
		public string SelectedCompression
		{
			get
			{
				return context.SelectedCompression;
			}
			set
			{
				context.SelectedCompression = value;
				OnPropertyChanged("SelectedCompression");
			}
		}

		/// <summary>
		/// Gets the step header.
		/// </summary>
		/// <value>The step header.</value>
		public override string StepHeader
		{
			get
			{
				return "Settings";
			}
		}

		Command updateBindingsCommand;

		//Needed to manage long list from msi file
		/// <summary>
		/// Gets the update compression binding.
		/// </summary>
		/// <value>The update compression binding.</value>
		public Command UpdateCompressionBinding
		{
			get
			{
				// Lazily created on first read; with no can-execute delegate passed, availability
				// is left to the Command class.
				return updateBindingsCommand ?? (updateBindingsCommand = new Command(param => context.UpdateCompressionList(), null));
			}
		}




	}



}
