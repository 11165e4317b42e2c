using System.Collections.Generic;

namespace rage.ToolLib.DataStructures
{
    /// <summary>
    /// A tree node holding data and its children. A new node knows its parent but is not added to
    /// the parent's Children; the caller adds it.
    /// </summary>
    public class TreeNode<T>
    {
        public TreeNode(TreeNode<T> parent)
        {
            Parent = parent;
            Children = new List<TreeNode<T>>();
        }

        public TreeNode<T> Parent { get; private set; }

        public IList<TreeNode<T>> Children { get; private set; }

        public T Data { get; set; }
    }
}
