using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Base of the commands that change a node of a Tree.
	/// </summary>
	public abstract class TreeCommand : Command
	{
		private readonly string _treeId;

		protected TreeCommand(string treeId)
		{
			_treeId = treeId;
		}

		public override Result Execute(Page page)
		{
			Tree tree = page.FindControlDeep(_treeId) as Tree;
			if (tree == null)
				return Missing(_treeId);
			return Apply(tree) ? Result.Success : new Result(0, ResultSeverity.Recoverable, "No such node in " + _treeId);
		}

		protected abstract bool Apply(Tree tree);
	}

	/// <summary>Adds a node under a parent (which then counts as loaded and expanded).</summary>
	public class CmdAddTreeNode : TreeCommand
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
	public class CmdResetNode : TreeCommand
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
	public class CmdNoMoreTreeNodes : TreeCommand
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
	public class CmdTreeDeleteNode : TreeCommand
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
	public class CmdAddTreeContextMenuCommands : TreeCommand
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
