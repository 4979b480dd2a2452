/*
 * Adds a TreeNode under the node whose Value matches a given ID, searching a subtree depth-first.
 */
using System.Web.UI.WebControls;

namespace Caltenix.Web.ControlHelper
{
    public class TreeView
    {
        /// <summary>
        /// 增加树形节点
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="childNode">子节点</param>
        /// <param name="parentID">父节点ID</param>
        public static bool IncreaseNode(TreeNode parentNode, TreeNode childNode, string parentID)
        {
            // The node itself is checked before its children, and the search stops at the first
            // match. With duplicate values, only the first node in pre-order gets the child; false
            // means no node matched.
            if (parentNode.Value == parentID)
            {
                parentNode.ChildNodes.Add(childNode);
                return true;
            }
            else
            {
                bool result;
                for (int i = 0; i < parentNode.ChildNodes.Count; i++)
                {
                    result = IncreaseNode(parentNode.ChildNodes[i], childNode, parentID);
                    if (result)
                    {
                       return true;
                    }
                }
                return false;
            }
        }//---End---
    }//---End Class---
}
