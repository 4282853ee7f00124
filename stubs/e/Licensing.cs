// Stand-in for the maker's licence library, which cannot be had. There is no licence here: every
// check is refused, and nothing can make one pass.
namespace Obtavio.Licensing
{
	public class Product
	{
		public Product(string name)
		{
		}
	}

	/// <summary>A licensed feature of a product.</summary>
	public class Attribute
	{
		public Attribute(string name)
		{
		}
	}

	public class LicenseManager
	{
		public LicenseManager(Product product)
		{
		}

		public bool CheckAttribute(Attribute attribute)
		{
			return false;
		}
	}
}
