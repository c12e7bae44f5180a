using Welririx.Core.Business;

namespace Welririx.MetaData.ProductFamily
{
	/// <summary>A product family: the part of the program a table belongs to ("Core.Attachments").</summary>
	public interface IProductFamily : IComponent
	{
		string Owner { get; }
		string Name { get; set; }
	}

	/// <summary>
	/// A product family; its tables are those of the database schema named after it
	/// (Core.Attachments: core_attachments), their component classes those of the namespace
	/// Owner.Name.
	/// </summary>
	public class ProductFamily : Component, IProductFamily
	{
		public ProductFamily()
		{
			Name = "";
		}

		public string Owner
		{
			get { return "Welririx"; }
		}

		public string Name { get; set; }
	}
}
