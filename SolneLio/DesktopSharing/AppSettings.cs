/*
 * Holds the application's fixed identity values, file-system locations and licensing state as
 * static members of a class that cannot be instantiated. The static constructor builds the
 * FenroTixManager over a registry-backed serial store and a TrialTracker before any member is
 * first used. Paths are computed on first read and cached in static fields. CheckTrialStatus must
 * run before IsTrialVersion or IsTrialExpired reflect a license check; until then the version
 * counts as trial and not expired.
 */
using System;

using System.Windows.Forms;
using System.IO;


using FenroTix;

using Microsoft.Win32;

namespace SolneLio.DesktopSharing
{
	public class AppSettings
	{
		private AppSettings() {}

		/// <summary>
		/// Runs once, before the first access to any static member, so every property can rely on
		/// s_fenrotixManager being set. The registry root given to the serial store also goes to
		/// the TrialTracker.
		/// </summary>
		static AppSettings()
		{
	        // Create our fenroTix manager and initialize it.
            // The serial number is kept in a registry key store.
            RegistryKeyFenroTixSerialNumberStore snStore = new RegistryKeyFenroTixSerialNumberStore(c_regKeySoftwareRoot);
			
			s_fenrotixManager = new FenroTixManager(snStore);	
			
			// You must set these properties.
			//
			// You receive them when you set up a Product in your fenroTix
			// account and assign an SKU reference to it.
			s_fenrotixManager.PublisherID           = "YOUR_PUBLISHER_ID";
			s_fenrotixManager.ActivationSetID       = "YOUR_ACTIVATION_SET_ID";
			s_fenrotixManager.WebstoreRefNum        = "YOUR_WEBSTORE_REF_NUM";
			s_fenrotixManager.SkuID                 = "YOUR_SKU_ID";			

			s_fenrotixManager.CompanyName           = "ExampleSoft, L.L.C.";
			s_fenrotixManager.ApplicationUniqueID   = c_applicationUniqueID;			
			        
            s_trialTracker = new TrialTracker(c_regKeySoftwareRoot, c_revisionNumber);
		}

		
        private const string c_regKeySoftwareRoot              = "ExampleSoft\\SolneLio Desktop Sharing";
		private const string c_applicationUniqueID             = "YOUR_APPLICATION_UNIQUE_ID";
		
		private const string c_productLabelID                  = "SOLNELIO-DESKTOP-1";

		private const string c_applicationName			       = "SolneLio Desktop Sharing";

		private const string c_version					       = "2.0.1";
		private const string c_copyrightYear				   = "2005";
		private const int	c_revisionNumber		   		   = 1;

		private static string s_productUrl				       = @"http://examplesoft.example";

		private const string c_userSpecificRelativePath		   = @"ExampleSoft\SolneLio Desktop Sharing";

		private static FenroTixManager s_fenrotixManager   = null;		
		private static TrialTracker s_trialTracker             = null;


		/// <summary>
		/// Starts true and changes only in CheckTrialStatus, after a non-empty serial number passes
		/// or fails validation.
		/// </summary>
		private static bool s_bIsTrialVersion          = true;

		private static bool s_bIsTrialExpired          = false;

		private static string s_applicationPath        = null;
		private static string s_contentBaseDirectory   = null;

		/// <summary>
		/// Returned unchanged by DaysRemainingInTrial, so callers get -1 as the remaining day
		/// count.
		/// </summary>
		private const int c_trialTimeInDays				   = -1;




		public static string ProductLabelID
		{
			get { return c_productLabelID;				  }
		}

		public static string ProductUrl
		{
			get { return s_productUrl;					  }			
		}

		public static string ApplicationUniqueID
		{
			get { return c_applicationUniqueID;			  }
		}

		public static string ApplicationName
		{
			get { return c_applicationName;               }
		}
		
		public static string Version
		{
			get { return c_version;                       }
		}

		public static string CopyrightYear
		{
			get { return c_copyrightYear;                 }
		}

		public static int RevisionNumber
		{
			get { return c_revisionNumber;                }
		}

		public static string HomePage
		{
			get { return @"http://examplesoft.example";   }
		}

		public static FenroTixManager FenroTixManager
		{
			get { return s_fenrotixManager;             }
		}

		
		/// <summary>
		/// This registry key path is relative to HKEY_CURRENT_USER\Software or
		/// internally relative to the HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER picked
		/// by this library.
		/// </summary>
		public static string RegKeySoftwareRoot
		{
			get { return c_regKeySoftwareRoot;            }
		}

		public static string RegKeySoftwareRootWithSoftwarePath
		{
			// Prefixes the relative root, giving a path of the form Software\<root> to open under
			// a registry hive.
			get { return $"Software\\{c_regKeySoftwareRoot}";    }
		}

		public static string ApplicationExePath
		{
			// Unlike ApplicationPath, this is recomputed on every read and includes the
			// executable's file name.
			get { return Path.GetFullPath(System.Reflection.Assembly.GetEntryAssembly().Location); }
		}

		public static string ApplicationPath
		{
			get 
			{ 
				// Computed once from the entry assembly's location and cached, so later reads
				// return the same directory.
				if(s_applicationPath == null)
				{
					string sExePath = System.Reflection.Assembly.GetEntryAssembly().Location;
                    
					s_applicationPath = Path.GetDirectoryName(sExePath);
				}

				return s_applicationPath; 
			}
		}

        public static string ContentBaseDirectory
        {
            get 
            {
                if (s_contentBaseDirectory == null)
                {
                    string dir = ApplicationPath;
                    // Walks up from the executable's folder, checking each level for a Help
                    // subfolder. For C:\Apps\Tool\bin it tests C:\Apps\Tool\bin\Help, then
                    // C:\Apps\Tool\Help. It stops once the path is 10 characters or shorter, so
                    // C:\Apps and drive roots are never tested.
                    while (dir != null && dir.Length > 10)
                    {
                        string testDir = dir + @"\Help";
                        if (Directory.Exists(testDir))
                        {
                            s_contentBaseDirectory = dir;
                            break;
                        }
                        dir = Path.GetDirectoryName(dir);
                    }

                    // Nothing is cached on failure, so each later read repeats the search and
                    // throws again until a Help folder exists.
                    if (s_contentBaseDirectory == null)
                    {
                        throw new Exception("Content base directory not found.");
                    }                    
                }

                return s_contentBaseDirectory;
            }
        }

        private static string s_userSpecificSettingsPath = null;
		
		/// <summary>
		/// Retrieves a directory where settings pertinent to the current
		/// user will be saved.
		/// </summary>
		public static string UserSpecificSettingsPath
		{
			get
			{
                if (s_userSpecificSettingsPath == null)
                {
                    string resultPath = null;
                    // Stays true if the folder lookup throws, returns null or names a missing
                    // directory. In that case settings go to a LocalSettings folder beside the
                    // executable.
                    bool bUseApplicationSettingsPath = true;

                    try
                    {
                        // This should be the current user's local
                        // application data folder.
                        string winAppSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        if (winAppSettingsPath != null && Directory.Exists(winAppSettingsPath))
                        {
                            resultPath = winAppSettingsPath + @"\" + c_userSpecificRelativePath;
                            bUseApplicationSettingsPath = false;
                        }
                    }
                    catch
                    {}

                    if (bUseApplicationSettingsPath)
                    {
                        resultPath = AppSettings.ApplicationPath + "\\LocalSettings";
                    }
                    
                    // Cached whichever branch was taken. The directory itself is not created here.
                    s_userSpecificSettingsPath  = resultPath;
                }

                return s_userSpecificSettingsPath;
			}
		}


	
		private static bool CheckIsTrialExpired()
		{
			return false;
		}

		public static bool IsTrialExpired
		{
			get
			{
				// Both flags must hold, so once a serial has validated, expiry is never reported.
				return s_bIsTrialExpired && s_bIsTrialVersion;
			}
		}
	

		public static int DaysRemainingInTrial
		{
			get
			{
				return c_trialTimeInDays;
			}
		}
    

 
		public static bool IsTrialVersion
		{
			get
			{
				return s_bIsTrialVersion;
			}
		}


		public static void CheckTrialStatus()
		{
			// CheckIsTrialExpired returns false, so each call sets the expired flag to false.
			s_bIsTrialExpired = CheckIsTrialExpired();
                
		
			// If the Validate returns false, this is the trial version.
			bool serialValid = FenroTixManager.CheckInstall();
			// An empty or missing serial number leaves s_bIsTrialVersion at its previous value.
			// That value is true unless an earlier call validated a serial.
			if (serialValid)
			{
				String rString = FenroTixManager.SerialNumber;
				if (rString != null && rString.Length > 0)
				{
					if (FenroTixManager.Validate())
					{
						// Not trial version, order was found!
						s_bIsTrialVersion = false;
					}
					else
					{
						// Mark as trial version.
						s_bIsTrialVersion = true;
					}
				}
			}
			else
			{
				// The trial flag is left unchanged here, so a failed install check keeps the
				// earlier status.
				MessageBox.Show("Unable to load fenroTix purchase engine.", "Error");
			}
		}
	}
}
