using System.Collections.Generic;

namespace rage.ToolLib.DataStructures
{
    /// <summary>
    /// A tree node holding data and its children. A new node is not added to the parent's Children;
    /// the caller adds it (the parent is not kept, as nothing reads it).
    /// </summary>
    public class TreeNode<T>
    {
        public TreeNode(TreeNode<T> parent)
        {
            Children = new List<TreeNode<T>>();
        }

        public IList<TreeNode<T>> Children { get; private set; }

        public T Data { get; set; }
    }
}
