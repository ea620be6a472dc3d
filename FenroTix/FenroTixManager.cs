/*
 * Wraps a native licensing library behind a registry-backed store for the serial number and
 * preview certificate, and exposes install check, purchase, validation, manual activation and
 * update check. Every operation except CheckInstall runs its native call on a new STA thread
 * through FenroTixThreadWorker and joins it before returning, so callers stay synchronous and the
 * callback reports back through worker.Result. Serial numbers starting with "CSTK:" bypass the
 * native library and are checked by CustomLicense against ApplicationUniqueID. Configuration
 * properties such as PublisherID, SkuID and WebstoreRefNum must be set before the operations that
 * pass them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenroTix
{
	public class RegistryKeyFenroTixSerialNumberStore : IFenroTixSerialNumberStore
	{
		private string softwareKey;

		public RegistryKeyFenroTixSerialNumberStore(string softwareKey)
		{
			this.softwareKey = softwareKey;
		}
		
		/// <summary>
		/// Reads the current user's value first and falls back to the machine-wide one only when
		/// that is missing or unreadable. Any error, including a missing subkey, is swallowed and
		/// yields null.
		/// </summary>
		public string SerialNumber
		{
			get { 
				string serial = null;

				try
				{
					using (Microsoft.Win32.RegistryKey key = 
						Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\" + this.softwareKey))
					{
						serial = key.GetValue("serial") as string;
						
						key.Close();
					}
				}
				catch
				{ }
				
				if (serial != null)
					return serial;
				
				try
				{
					using (Microsoft.Win32.RegistryKey key = 
						Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + this.softwareKey))
					{
						serial = key.GetValue("serial") as string;
						
						key.Close();
					}
				}
				catch
				{ }

				return serial;
			}
			// Writes the same value to both hives independently, so a failure on one (for example,
			// no write access to the machine hive) still leaves the other written.
			set
			{
				try
				{
					using (Microsoft.Win32.RegistryKey key = 
						Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\" + this.softwareKey))
					{
						key.SetValue("serial", value);
						
						key.Close();
					}
				}
				catch
				{ }
				
				try
				{
					using (Microsoft.Win32.RegistryKey key = 
						Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\" + this.softwareKey))
					{
						key.SetValue("serial", value);
						
						key.Close();
					}
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Read only from the current-user hive, with no machine-wide fallback; returns null when
		/// the value is absent.
		/// </summary>
		public string PreviewCertificate
		{
			get
			{
				string previewCertificate = null;

				try
				{
					using (Microsoft.Win32.RegistryKey key = 
						Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\" + this.softwareKey))
					{
						previewCertificate = key.GetValue("previewCert") as string;
	
						key.Close();
					}
				}
				catch
				{ }

				return previewCertificate;
			}
		}
	}

	public class FenroTixManager 
	{

		private IFenroTixSerialNumberStore serialNumberStore;
		private string publisherID;
		private string webstoreRefNum;
		private string skuID;
		private string previewCertificate;

		private string activationSetID;

		private string companyName;

		private string applicationUniqueID;
		
		[DllImport("eLink.dll", EntryPoint = "eSellerInstall")]
		private static extern bool eSellerInstall();
		
		[DllImport("eLink.dll", EntryPoint = "eSellerPurchase")]
		private static extern bool eSellerPurchase([MarshalAs(UnmanagedType.LPStr)] string embeddedWebstoreRefNum, [MarshalAs(UnmanagedType.LPStr)] string skuID, [MarshalAs(UnmanagedType.LPStr)] string previewCertificate, [MarshalAs(UnmanagedType.BStr)] out string serialNumber);

		[DllImport("eLink.dll", EntryPoint = "eSellerValidate")]
		private static extern bool eSellerValidate([MarshalAs(UnmanagedType.LPStr)] string publisherID, [MarshalAs(UnmanagedType.LPStr)] string activationSetID, [MarshalAs(UnmanagedType.LPStr)] string serialNumber);
	
		[DllImport("eLink.dll", EntryPoint = "eSellerCheckForUpdate")]
		private static extern void eSellerCheckForUpdate([MarshalAs(UnmanagedType.LPStr)] string embeddedWebstoreRefNum, [MarshalAs(UnmanagedType.LPStr)] string skuID, [MarshalAs(UnmanagedType.LPStr)] string previewCertificate);

		[DllImport("eLink.dll", EntryPoint = "eSellerManualActivate")]
		private static extern bool eSellerManualActivate([MarshalAs(UnmanagedType.LPStr)] string publisherID, [MarshalAs(UnmanagedType.LPStr)] string activationSetID, [MarshalAs(UnmanagedType.LPStr)] string serialNumber, [MarshalAs(UnmanagedType.LPStr)] string titlePreface); 

		[DllImport("eLink.dll", EntryPoint = "LoadBuyNowImage")]
		private static unsafe extern int LoadBuyNowImage(byte *buffer, int bufferLength); 

		/// <summary>
		/// The preview certificate is copied once here, so later registry changes are not seen
		/// unless PreviewCertificate is set again.
		/// </summary>
		public FenroTixManager(IFenroTixSerialNumberStore serialNumberStore)
		{
			this.serialNumberStore = serialNumberStore;

			this.previewCertificate = serialNumberStore.PreviewCertificate;
		}

		/// <summary>
		/// Passes straight through to the store, so every read hits the registry and every set
		/// persists immediately.
		/// </summary>
		public string SerialNumber
		{
			get { return serialNumberStore.SerialNumber; }
			set { serialNumberStore.SerialNumber = value; }
		}

		public string PublisherID
		{
			get { return publisherID; }
			set { publisherID = value; }
		}

		public string WebstoreRefNum
		{
			get { return webstoreRefNum; }
			set { webstoreRefNum = value; }
		}

		public string SkuID
		{
			get { return skuID; }
			set { skuID = value; }
		}

		public string PreviewCertificate
		{
			get { return previewCertificate; }
			set { previewCertificate = value; }
		}

		public string ActivationSetID
		{
			get { return activationSetID; }
			set { activationSetID = value; }
		}

		public string CompanyName
		{
			get { return companyName; }
			set { companyName = value; }
		}

		public string ApplicationUniqueID
		{
			get { return applicationUniqueID; }
			set { applicationUniqueID = value; }
		}

		public bool CheckInstall()
		{
			return eSellerInstall();
		}

		/// <summary>
		/// The caller blocks until the purchase flow on the worker thread ends; a Result that is
		/// not a bool counts as failure.
		/// </summary>
		public bool Purchase()
		{
			FenroTixThreadWorker worker = new FenroTixThreadWorker(new FenroTixThreadCallback(PurchaseCallback), null);
			
			worker.Start();
			worker.Wait();
			
			if (worker.Result is bool)
				return (bool) worker.Result;
			else
				return false;
		}
		
		private void PurchaseCallback(FenroTixThreadWorker worker)
		{
			string serialNumber;
			
			bool result = eSellerPurchase(this.WebstoreRefNum, this.SkuID, this.PreviewCertificate, out serialNumber);
			
			// Only a successful purchase overwrites the stored serial; a failed one keeps the
			// previous value.
			if (result)
				this.serialNumberStore.SerialNumber = serialNumber;
			
			worker.Result = result;
		}

		public bool Validate()
		{
			FenroTixThreadWorker worker = new FenroTixThreadWorker(new FenroTixThreadCallback(ValidateCallback), null);
			
			worker.Start();
			worker.Wait();	

			if (worker.Result is bool)
				return (bool) worker.Result;
			else
				return false;
		}

		private void ValidateCallback(FenroTixThreadWorker worker)
		{
			string key = SerialNumber;

			// Keys with the custom prefix never reach the native validator.
			if (!IsCustomKey(key))
				worker.Result = eSellerValidate(this.PublisherID, this.ActivationSetID, key);
			else
				worker.Result = ValidateCustomKey(key);
		}

		/// <summary>
		/// Requires a non-null key, since StartsWith is called on it. "CSTK:" alone is not custom
		/// because at least one character must follow the prefix.
		/// </summary>
		private bool IsCustomKey(string key)
		{
			if (key.StartsWith("CSTK:") 
				&& key.Length > "CSTK:".Length)
				return true;
			
			return false;
		}

		/// <summary>
		/// Repeats the prefix test so a direct call with a short key returns false instead of
		/// slicing it; for example, "CSTK:AB12" passes "AB12" to CustomLicense.
		/// </summary>
		private bool ValidateCustomKey(string key)
		{
			if (key.StartsWith("CSTK:") 
				&& key.Length > "CSTK:".Length)
			{
				string customKey = key.Substring("CSTK:".Length);
				
				return CustomLicense.ValidateCustomLicense(this.ApplicationUniqueID, customKey);
			}

			return false;
		}
		
		public void CheckForUpdate()
		{
			FenroTixThreadWorker worker = new FenroTixThreadWorker(new FenroTixThreadCallback(CheckForUpdateCallback), null);
			
			worker.Start();
			worker.Wait();
		}
		
		/// <summary>
		/// Sets no Result, so the worker's Result stays null and CheckForUpdate reports nothing
		/// back.
		/// </summary>
		private void CheckForUpdateCallback(FenroTixThreadWorker worker)
		{
			eSellerCheckForUpdate(this.WebstoreRefNum, this.SkuID, this.PreviewCertificate);
		}

		public bool ManualActivate()
		{
			FenroTixThreadWorker worker = new FenroTixThreadWorker(new FenroTixThreadCallback(ManualActivateCallback), null);
			
			worker.Start();
			worker.Wait();	
			
			if (worker.Result is bool)
				return (bool) worker.Result;
			else
				return false;
		}
		
		/// <summary>
		/// For custom keys, manual activation is the same local check as validation; otherwise
		/// CompanyName is passed as the titlePreface argument.
		/// </summary>
		private void ManualActivateCallback(FenroTixThreadWorker worker)
		{
			if (!IsCustomKey(SerialNumber))
				worker.Result = eSellerManualActivate(this.PublisherID, this.ActivationSetID, this.SerialNumber, this.CompanyName);
			else
				worker.Result = ValidateCustomKey(this.SerialNumber);
		}

		/// <summary>
		/// Uses a two-call pattern: a null buffer asks for the size, then a buffer of that size is
		/// filled. A count that differs on the second call raises an exception, and a size of zero
		/// makes bytes[0] throw.
		/// </summary>
		public static unsafe System.Drawing.Image GetBuyNowImage()
		{
			int count;
			byte [] bytes = null;

			// Find out how big the buffer needs to be.            
			count = LoadBuyNowImage(null, 0);

			bytes = new byte[count];

			fixed (byte *fixedBytes = &bytes[0])
			{
				int newCount = LoadBuyNowImage(fixedBytes, count);

				if (newCount != count)
					throw new Exception("Unable to load 'Buy Now' image.");
			}

			// The stream is left open because Image.FromStream requires its stream to stay open
			// for the image's lifetime.
			MemoryStream stream = new MemoryStream(bytes);
			System.Drawing.Image image = System.Drawing.Image.FromStream(stream);

			return image;
		}
	}

	/// <summary>
	/// Runs one callback on a dedicated thread. Start must precede Wait, since thread is null until
	/// then.
	/// </summary>
	class FenroTixThreadWorker
	{
		private FenroTixThreadCallback callback;
		private object state;
		private object result;
				
		private Thread thread = null;
				
		internal FenroTixThreadWorker(FenroTixThreadCallback callback, object state)
		{
			this.callback = callback;
			this.state = state;
		}
		
		internal void Start()
		{
			ThreadStart start = new ThreadStart(Invoke);

			this.thread = new Thread(start);

			// The apartment must be chosen before Start; it cannot be changed once the thread is
			// running.
			this.thread.ApartmentState = ApartmentState.STA;

			this.thread.Start();
		}

		internal void Wait()
		{
			this.thread.Join();			
		}
		
		private void Invoke()
		{
			// The callback receives the worker itself so it can set Result, which the caller reads
			// only after Join has returned.
			this.callback(this);
		}

		internal object State
		{
			get { return state; }
		}

		internal object Result
		{
			get { return result; }
			set { result = value; }
		}
	}
}
