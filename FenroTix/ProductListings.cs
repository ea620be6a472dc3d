/*
 * Holds a fixed, built-in list of product names paired with application unique IDs, filled once by
 * the static constructor and handed out as arrays.
 */
using System.Collections;

namespace FenroTix
{
	public class ProductListings
	{
		static private ArrayList s_products;

		static ProductListings()
		{
			s_products = new ArrayList();

			s_products.Add(new ProductListing("SolneLio Desktop Sharing", "A812C94D-2F0A-434d-B707-C5062AB1DD61"));
			
			s_products.Add(new ProductListing("ZZ Fare", "8DD45067-52B2-4301-97E6-122035599239"));
		}

		private ProductListings()
		{
			// utility class.
		}

		/// <summary>
		/// Each call returns a new array, so callers can reorder it without touching the list,
		/// though the ProductListing objects themselves are shared and read-only.
		/// </summary>
		public static ProductListing[] GetProductListings()
		{
			return (ProductListing[]) s_products.ToArray(typeof(ProductListing));
		}
	}

	public class ProductListing
	{
		private string name;
		private string applicationUniqueID;

		public ProductListing(string name, string applicationUniqueID)
		{
			this.name = name;
			this.applicationUniqueID = applicationUniqueID;
		}

		public string Name
		{
			get { return this.name; }
		}

		public string ApplicationUniqueID
		{
			get { return this.applicationUniqueID; }
		}
	}
}
