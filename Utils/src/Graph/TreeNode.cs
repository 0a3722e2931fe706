using System.Collections.Generic;

namespace Utils.Graph
{
    /// <summary>
    /// A node of a tree holding a value and its child nodes.
    /// </summary>
    public class TreeNode<T>
    {
        private readonly List<TreeNode<T>> children = new();

        public T Value { get; }

        public TreeNode(T value)
        {
            Value = value;
        }

        public void AddChild(TreeNode<T> child)
        {
            children.Add(child);
        }
    }
}
