/*
 * Renders a tree of TreeNodeWeb nodes and keeps it across postbacks: the nodes go into view state,
 * while the action node, the selected node and the expanded ids travel in a hidden input that the
 * client scripts update. LoadPostData rewrites Expanded on every node from that posted list. The
 * tree commands change the nodes between requests through AddNode, ResetNode and DeleteNode.
 * RenderNode then writes nested lists with client handlers for expanding, clicking and context
 * menus.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A tree with one root node (RootId, RootText). Expanding a node whose children are not loaded
	/// raises ExpandRule, clicking a node raises ClickRule, a context menu entry raises its rule; the
	/// node acted on is posted (TreeSelectionState.ActionNodeId). The nodes are kept in view state
	/// and changed by the tree commands.
	/// </summary>
	public class Tree : WebControl, IPostBackDataHandler, IValueControl
	{
		/// <summary>
		/// Built lazily by Root, or replaced whole by LoadViewState.
		/// </summary>
		private TreeNodeWeb _root;
		/// <summary>
		/// Starts as an empty string rather than null, so the joined state text always has both
		/// parts that LoadViewState splits.
		/// </summary>
		private string _actionNodeId = "";
		private string _selectedNodeId = "";

		public Tree() : base(HtmlTextWriterTag.Div)
		{
			RootId = "Root";
			RootText = "Root";
		}

		public string RootId { get; set; }
		public string RootText { get; set; }

		/// <summary>The rule raised to load the children of a node (e.g. LoadChildrenRule).</summary>
		public string ExpandRule { get; set; }

		/// <summary>The rule raised when a node is clicked (e.g. OnClickNodeRule).</summary>
		public string ClickRule { get; set; }

		/// <summary>
		/// The root takes RootId and RootText on its first access, so changing them afterwards does
		/// not rename an existing root.
		/// </summary>
		public TreeNodeWeb Root
		{
			get
			{
				if (_root == null)
					_root = new TreeNodeWeb(RootId, RootText);
				return _root;
			}
		}

		/// <summary>
		/// Gives a new snapshot on each read; IValueControl.Value returns it and ignores any value
		/// that is set.
		/// </summary>
		public TreeSelectionState SelectionState
		{
			get { return new TreeSelectionState(_actionNodeId, _selectedNodeId); }
		}

		object IValueControl.Value
		{
			get { return SelectionState; }
			set { }
		}

		/// <summary>
		/// Searches depth-first from the root. It returns null when no node matches, and the first
		/// match in pre-order when ids repeat.
		/// </summary>
		public TreeNodeWeb FindNode(string id)
		{
			TreeNodeWeb parent;
			return Root.Find(id, out parent);
		}

		internal bool AddNode(string parentId, TreeNodeWeb node)
		{
			TreeNodeWeb parent = FindNode(parentId);
			if (parent == null)
				return false;
			// A direct child with the same id is replaced, not duplicated.
			parent.Nodes.RemoveAll(n => n.Id == node.Id);
			int index = parent.Nodes.Count;
			if (node.IsSortedByText)
			{
				// Inserts before the first sibling whose text sorts after the new one, ignoring
				// case. For example, with siblings "alpha" and "Gamma", adding "beta" gives index
				// 1. When no sibling sorts after it, the search gives -1 and the node is appended.
				index = parent.Nodes.FindIndex(n => string.Compare(n.Text, node.Text, StringComparison.OrdinalIgnoreCase) > 0);
				if (index < 0)
					index = parent.Nodes.Count;
			}
			parent.Nodes.Insert(index, node);
			// Marking the parent as loaded stops the renderer from asking the client to load it
			// again.
			parent.Loaded = true;
			parent.Expanded = true;
			return true;
		}

		internal bool ResetNode(string id)
		{
			TreeNodeWeb node = FindNode(id);
			if (node == null)
				return false;
			// The node is left loaded with no children, so it renders without an active expander
			// until nodes are added.
			node.Nodes.Clear();
			node.Loaded = true;
			node.Expanded = true;
			return true;
		}

		internal bool DeleteNode(string id)
		{
			TreeNodeWeb parent;
			TreeNodeWeb node = Root.Find(id, out parent);
			// The root has no parent, so it can never be deleted.
			if (node == null || parent == null)
				return false;
			parent.Nodes.Remove(node);
			return true;
		}

		protected override object SaveViewState()
		{
			return new Triplet(base.SaveViewState(), _root, _actionNodeId + "\n" + _selectedNodeId);
		}

		protected override void LoadViewState(object savedState)
		{
			Triplet state = (Triplet)savedState;
			base.LoadViewState(state.First);
			_root = (TreeNodeWeb)state.Second;
			// An id containing a newline would shift these parts.
			string[] ids = ((string)state.Third).Split('\n');
			_actionNodeId = ids[0];
			_selectedNodeId = ids[1];
		}

		/// <summary>Posted: action node, selected node, then the expanded node ids, one a line.</summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			// Removes carriage returns so that CRLF posts split the same way; lines[0] always
			// exists.
			string[] lines = posted.Replace("\r", "").Split('\n');
			_actionNodeId = lines[0];
			_selectedNodeId = lines.Length > 1 ? lines[1] : "";
			HashSet<string> expanded = new HashSet<string>();
			for (int i = 2; i < lines.Length; i++)
				expanded.Add(lines[i]);
			SetExpanded(Root, expanded);
			// Returning false means RaisePostDataChangedEvent is never called.
			return false;
		}

		private static void SetExpanded(TreeNodeWeb node, HashSet<string> expanded)
		{
			// Every node not in the posted list is collapsed.
			node.Expanded = expanded.Contains(node.Id);
			foreach (TreeNodeWeb child in node.Nodes)
				SetExpanded(child, expanded);
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "wxTree");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// Uses the same format that LoadPostData reads: action id, selected id, then the
			// expanded ids in pre-order.
			StringBuilder state = new StringBuilder(_actionNodeId + "\n" + _selectedNodeId);
			List<string> expanded = new List<string>();
			CollectExpanded(Root, expanded);
			foreach (string id in expanded)
				state.Append("\n" + id);
			// The name is UniqueID, so the value posts back under this control's postDataKey.
			writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_state\" name=\"" + UniqueID + "\" value=\"" + Binding.Html(state.ToString()) + "\" />");
			writer.Write("<ul>");
			RenderNode(writer, Root);
			writer.Write("</ul>");
		}

		private static void CollectExpanded(TreeNodeWeb node, List<string> expanded)
		{
			if (node.Expanded)
				expanded.Add(node.Id);
			foreach (TreeNodeWeb child in node.Nodes)
				CollectExpanded(child, expanded);
		}

		private void RenderNode(HtmlTextWriter writer, TreeNodeWeb node)
		{
			string id = JSUtils.Quote(node.Id);
			// An unloaded node that is not a leaf gets a "+" expander and data-load="1".
			bool needsLoad = !node.Loaded && !node.NoMore;
			bool hasChildren = node.Nodes.Count > 0;
			writer.Write("<li data-load=\"" + (needsLoad ? "1" : "0") + "\">");
			if (needsLoad || hasChildren)
				writer.Write("<span class=\"wxExpander\" onclick=\"" + Binding.Html("wxTreeToggle(this, " + JSUtils.Quote(ClientID) + ", " + id + ", " + JSUtils.Quote(ExpandRule) + ");") + "\">"
					+ (node.Expanded && hasChildren ? "&minus;" : "+") + "</span>");
			else
				writer.Write("<span class=\"wxExpander\"></span>");
			// "none" turns the icon off; any other value becomes part of a CSS class name.
			if (!string.IsNullOrEmpty(node.IconUrl) && node.IconUrl != "none")
				writer.Write("<span class=\"wxIcon wxIcon-" + Binding.Html(node.IconUrl) + "\"></span>");
			writer.Write("<a href=\"javascript:void(0)\" class=\"wxNode" + (node.Id == _selectedNodeId ? " wxSelected" : "") + "\" data-node=\"" + Binding.Html(node.Id) + "\"");
			writer.Write(" onclick=\"" + Binding.Html("wxTreeClick(" + JSUtils.Quote(ClientID) + ", " + id + ", " + JSUtils.Quote(ClickRule) + ");") + "\"");
			if (node.MenuCommands.Count > 0)
			{
				StringBuilder menu = new StringBuilder("[");
				foreach (MenuCommand command in node.MenuCommands)
					menu.Append((menu.Length > 1 ? ", " : "") + "[" + JSUtils.Quote(command.Text) + ", " + JSUtils.Quote(command.Rule) + "]");
				menu.Append("]");
				writer.Write(" oncontextmenu=\"" + Binding.Html("return wxTreeMenu(event, " + JSUtils.Quote(ClientID) + ", " + id + ", " + menu + ");") + "\"");
			}
			writer.Write(">" + Binding.Html(node.Text) + "</a>");
			if (hasChildren)
			{
				// Collapsed children are still written, only hidden, so the client can toggle them
				// without asking the server.
				writer.Write("<ul" + (node.Expanded ? "" : " style=\"display:none\"") + ">");
				foreach (TreeNodeWeb child in node.Nodes)
					RenderNode(writer, child);
				writer.Write("</ul>");
			}
			writer.Write("</li>");
		}
	}
}
