using System;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Attachments
{
	/// <summary>Attachments that pass a filter.</summary>
	public interface IAttachmentCollection : IComponentCollection
	{
		IComponent this[int index] { get; }
		event EventHandler<PagingEventArgs> AfterPage;
	}

	/// <summary>The attachment links of one record (its key is the collection's PrimaryKey).</summary>
	public interface IAttachmentLinkCollection : IComponentCollection
	{
		bool AutoPage { get; set; }
		Result Add(IAttachmentLink link);
	}

	/// <summary>Catalogs.</summary>
	public interface IAttachmentsCatalogCollection : IComponentCollection
	{
	}
}
