using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// The attachment links of the record whose key is RecordKey (= PrimaryKey); Load() reads them.
	/// Add only puts a link into the collection.
	/// </summary>
	public class AttachmentLinkCollection : ComponentCollection<AttachmentLink>, IAttachmentLinkCollection
	{
		public AttachmentLinkCollection()
		{
			AutoPage = true;
		}

		public object RecordKey
		{
			get { return PrimaryKey; }
			set { PrimaryKey = value; }
		}

		public bool AutoPage { get; set; }

		public Result Add(IAttachmentLink link)
		{
			AddItem(link);
			return Result.Success;
		}

		public override Result Load()
		{
			DBOperativeCollection operatives = new DBOperativeCollection();
			operatives.Add(new IDOperativeByCommonID("Core.Attachments", "AttachmentLink.RecordKey", ComparisonOperator.Equal, RecordKey));
			return Load(operatives);
		}
	}
}
