using System;
using Microsoft.Win32;

namespace FenroTix
{
	public class TrialTracker
	{
		/// <summary>
		/// Registry value name holding the serialized settings. Changing it orphans existing data,
		/// so every user starts a new trial.
		/// </summary>
		private const string c_trialDataKey = "tkx";

		private string regSoftwareKey;
		private int revisionNumber;
		private TrialSettings trialSettings;
		
		/// <summary>
		/// Create a new TrialTracker.
		/// </summary>
		/// <param name="regSoftwareKey">Name of the registry key used to store the trial information.
		/// It is going to be CurrentUser/Software/regSoftwareKey, and we will create the key if needed.</param>
		/// <param name="revisionNumber">Revision number of the software.  When the revision number changes we consider it a new version of the software, so the trial start date is reset.</param>
		public TrialTracker(string regSoftwareKey, int revisionNumber)
		{
			this.regSoftwareKey = regSoftwareKey;
			this.revisionNumber = revisionNumber;

			// Settings are loaded eagerly, so trialSettings is never null after construction.
			LoadSettings();
		}

		/// <summary>
		/// Load the trial settings from the current user's registry.
		/// </summary>
		private void LoadSettings()
		{
			// Throughout the first try..catch block, we try to load the trial settings from the registry.
			// We also recognize changes to the revision number, and reset the start date.
			bool needToSave = false;
			try
			{

				using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\" + regSoftwareKey))
				{
					string value = k.GetValue(c_trialDataKey) as string;
					if (value != null)
					{
						this.trialSettings = TrialSettings.Deserialize(value);
						// A different revision, higher or lower, restarts the trial from today.
						if (trialSettings.RevisionNumber != revisionNumber)
						{
							trialSettings.StartDate = DateTime.Today;
							trialSettings.RevisionNumber = revisionNumber;
							needToSave = true;
						}
					}
					else
					{
						trialSettings = new TrialSettings();
						trialSettings.StartDate = DateTime.Today;
						trialSettings.RevisionNumber = revisionNumber;
						needToSave = true;
					}
					k.Close();
				}
			}
			catch
			{
				// Any registry or deserialization failure falls back to a trial starting today.
				// This is not written back, so an unreadable key restarts the trial on every run.
				trialSettings = new TrialSettings();
				trialSettings.StartDate = DateTime.Today;
				trialSettings.RevisionNumber = revisionNumber;
			}

			// In this try..catch block we save the settings if needed to the registry.
			try
			{
				// Only new or reset settings are written, so an unchanged start date is never
				// rewritten.
				if ( needToSave )
				{
					using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\" + regSoftwareKey))
					{
						string newValue = trialSettings.Serialize();
						k.SetValue(c_trialDataKey, newValue);
					}
				}
			}
			catch 
			{

			}
		}

		public DateTime StartTime
		{
			get
			{
				// Always a date with midnight time, because it comes from DateTime.Today.
				return trialSettings.StartDate;
			}
		}

	}
}
