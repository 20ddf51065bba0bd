/*
 * Models a component dependency graph in which each node holds a component, an identifier, and
 * lists for its parents, children and root. An extension method walks a node's children. AddChild
 * creates a node whose parent list holds only the caller, appends it to the caller's children and
 * returns it. Trees are therefore grown top-down from a node made with the first constructor.
 * GetFlattenedTreeNodes then yields every descendant of a node lazily, depth-first.
 */
using System.Collections.Generic;

namespace Torritix.CommandUpdate.Compare
{
    public class DependencyTreeNode
    {
        private string _componentID = null;
        private List<DependencyTreeNode> _rootComponentNode = null;
        /// <summary>
        /// Although one parent is meant, it is held as a list; AddChild fills it with exactly one
        /// node.
        /// </summary>
        private List<DependencyTreeNode> _parentDependencyComponent = null;
        private List<DependencyTreeNode> _childDependencyComponents = null;
        private Query.ComponentInfo _component = null;

        private Logging.Logger _logger = new Logging.Logger();
        
        /// <summary>
        /// A root node has no parents, no root list, and an empty child list, so AddChild can be
        /// called on it at once.
        /// </summary>
        public DependencyTreeNode(Query.ComponentInfo component, string identifier)
        {
            Component = component;
            ComponentID = identifier;
            ParentDependencyComponent = null;
            ChildDependencyComponents = new List<DependencyTreeNode>();
        }

        /// <summary>
        /// Each list is stored as given. A null childDependencies leaves the node without a child
        /// list, and AddChild needs that list to be non-null.
        /// </summary>
        public DependencyTreeNode(Query.ComponentInfo component, string identifier, List<DependencyTreeNode> parent,
            List<DependencyTreeNode> root = null, List<DependencyTreeNode> childDependencies = null)
        {
            Component = component;
            ComponentID = identifier;
            ParentDependencyComponent = parent;
            RootComponentNode = root;
            ChildDependencyComponents = childDependencies;
        }

        public string ComponentID
        {
            get { return _componentID; }
            set { _componentID = value; }
        }

        /// <summary>
        /// Gets or sets the root component that has the Reference state as set in the XML file
        /// of that component's details
        /// </summary>
        public List<DependencyTreeNode> RootComponentNode
        {
            get { return _rootComponentNode; }
            set { _rootComponentNode = value; }
        }

        public List<DependencyTreeNode> ParentDependencyComponent
        {
            get { return _parentDependencyComponent; }
            set { _parentDependencyComponent = value; }
        }

        public List<DependencyTreeNode> ChildDependencyComponents
        {
            get { return _childDependencyComponents; }
            set { _childDependencyComponents = value; }
        }

        public Query.ComponentInfo Component
        {
            get { return _component; }
            set { _component = value; }
        }

        /// <summary>
        /// The caller becomes the only entry of the child's parent list. childComponentDependencies
        /// becomes the child's own child list as passed, so pass a list, even an empty one, if the
        /// child will get children. The same rootcomponent list object is shared by reference.
        /// </summary>
        public DependencyTreeNode AddChild(Query.ComponentInfo childComponent, string identifier, List<DependencyTreeNode> childComponentDependencies,
            List<DependencyTreeNode> rootcomponent)
        {
            List<DependencyTreeNode> parentList = new List<DependencyTreeNode>();
            parentList.Add(this);
            DependencyTreeNode childNode = new DependencyTreeNode(childComponent, identifier, parentList, rootcomponent, childComponentDependencies);
            ChildDependencyComponents.Add(childNode);
            return childNode;
        }
    }

    public static class DependencyUtils
    {
        /// <summary>
        /// A pre-order walk that leaves out the starting node: each child is yielded before its own
        /// descendants. For A with children B (which has child D) and C, the order is B, D, C. A
        /// null node or one without children yields nothing. A node found through two child lists
        /// is yielded once per path.
        /// </summary>
        public static IEnumerable<DependencyTreeNode> GetFlattenedTreeNodes(this DependencyTreeNode node)
        {
            if (node != null && node.ChildDependencyComponents != null && node.ChildDependencyComponents.Count > 0)
            {
                foreach (DependencyTreeNode child in node.ChildDependencyComponents) 
                {
                    yield return child;

                    foreach (var subChild in GetFlattenedTreeNodes(child))
                        yield return subChild;
                }
            }
        }
    }
}
