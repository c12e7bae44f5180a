namespace Welririx.UI.Web.Controls
{
	/// <summary>Adds a node under a parent (which then counts as loaded and expanded).</summary>
	public class CmdAddTreeNode : ControlCommand<Tree>
	{
		private readonly string _parentNodeId;
		private readonly TreeNodeWeb _node;

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node) : base(treeId)
		{
			_parentNodeId = parentNodeId;
			_node = node;
		}

		protected override bool Apply(Tree tree)
		{
			return tree.AddNode(_parentNodeId, _node);
		}
	}

	/// <summary>Removes the children of a node, before they are loaded again.</summary>
	public class CmdResetNode : ControlCommand<Tree>
	{
		private readonly string _nodeId;

		public CmdResetNode(string treeId, string nodeId) : base(treeId)
		{
			_nodeId = nodeId;
		}

		protected override bool Apply(Tree tree)
		{
			return tree.ResetNode(_nodeId);
		}
	}

	/// <summary>Marks a node as a leaf: it has no children to load.</summary>
	public class CmdNoMoreTreeNodes : ControlCommand<Tree>
	{
		private readonly string _nodeId;

		public CmdNoMoreTreeNodes(string treeId, string nodeId) : base(treeId)
		{
			_nodeId = nodeId;
		}

		protected override bool Apply(Tree tree)
		{
			TreeNodeWeb node = tree.FindNode(_nodeId);
			if (node != null)
				node.NoMore = true;
			return node != null;
		}
	}

	/// <summary>Removes a node and its children.</summary>
	public class CmdTreeDeleteNode : ControlCommand<Tree>
	{
		private readonly string _nodeId;

		public CmdTreeDeleteNode(string treeId, string nodeId) : base(treeId)
		{
			_nodeId = nodeId;
		}

		protected override bool Apply(Tree tree)
		{
			return tree.DeleteNode(_nodeId);
		}
	}

	/// <summary>Gives a node its context menu (replacing the one it has, or adding to it).</summary>
	public class CmdAddTreeContextMenuCommands : ControlCommand<Tree>
	{
		private readonly string _nodeId;
		private readonly bool _replace;
		private readonly MenuCommandCollection _commands;

		public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool replace, MenuCommandCollection commands) : base(treeId)
		{
			_nodeId = nodeId;
			_replace = replace;
			_commands = commands;
		}

		protected override bool Apply(Tree tree)
		{
			TreeNodeWeb node = tree.FindNode(_nodeId);
			if (node == null)
				return false;
			if (_replace)
				node.MenuCommands.Clear();
			node.MenuCommands.AddRange(_commands);
			return true;
		}
	}
}
