using System.Collections;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace ObjectDiffLib
{
    public static class MetadataDiff
    {
        /// <summary>
        /// Writes one HTML table row per difference into sb and returns the number of rows written.
        /// Every value is HTML-encoded before being appended.
        /// </summary>
        public static int CompareXmlObjects(XmlNode oldNode, XmlNode newNode, StringBuilder sb, string fieldBase)
        {
            // Counts one per reported row across all nesting levels; zero means no differences
            // were found.
            var result = 0;
            var lstProcessedNodes = new ArrayList(); //Used for keeping matched new nodes from being matched again or reported as added
            // Attribute rows for this node come before its child rows, and their count is part of
            // the total returned.
            result += CompareAttributes(oldNode, newNode, sb);

            //1. Dealing with old and new nodes
            foreach (XmlNode oldNodeChild in oldNode.ChildNodes)
            {
                var fieldName = fieldBase + oldNodeChild.Name;
                //Dealing with changed and removed xml nodes. Set node(new node) to null initially each loop
                XmlNode newNodeMatch = null;
                foreach (XmlNode newNodeChild in newNode.ChildNodes)
                {
                    // Children pair by name in document order: the first unclaimed new child with
                    // the same name matches, so the second old "item" pairs with the second new
                    // "item". An extra or missing sibling shifts every later pairing of that name.
                    if (newNodeChild.Name == oldNodeChild.Name)
                    {
                        // Without this check two old siblings with the same name would both claim
                        // the first new one, and the later new siblings would be reported as
                        // added.
                        if (!lstProcessedNodes.Contains(newNodeChild))
                        {
                            newNodeMatch = newNodeChild;
                            //Bread crumb to ensure we are not iterating through the same nodes
                            break;
                        }
                    }
                }
                //2. Check if the nodes have a match
                if (newNodeMatch != null)
                {
                    // Claim the match before comparing, so the added-node pass below skips it even
                    // when it is unchanged.
                    lstProcessedNodes.Add(newNodeMatch);
                    //Check if new node has reference to the old node based on the name of the node
                    //Check if the outer xml of the new node of that given number is not identical(changed node). Check for changed node
                    if (newNodeMatch.OuterXml != oldNodeChild.OuterXml)
                        if (newNodeMatch.ChildNodes.OfType<XmlElement>().Any() ||
                            oldNodeChild.ChildNodes.OfType<XmlElement>().Any() ||
                            newNodeMatch.InnerText == oldNodeChild.InnerText)
                            //= condition to check for node depth
                            result += CompareXmlObjects(oldNodeChild, newNodeMatch, sb, fieldName + @"/");
                        else
                        {
                            sb.Append("<tr><td>");
                            sb.Append(WebUtility.HtmlEncode(fieldName));
                            sb.Append("</td><td>");
                            sb.Append(WebUtility.HtmlEncode(oldNodeChild.InnerText));
                            sb.Append("</td><td>");
                            sb.Append(WebUtility.HtmlEncode(newNodeMatch.InnerText));
                            sb.Append("</td></tr>");
                            result++;
                        }
                }
                else
                {
                    // Removed rows have two cells; the label carries " removed" and the old text
                    // sits in the second cell.
                    sb.Append("<tr><td>");
                    sb.Append(WebUtility.HtmlEncode(fieldName));
                    sb.Append(" removed");
                    sb.Append("</td><td>");
                    sb.Append(WebUtility.HtmlEncode(oldNodeChild.InnerText));
                    sb.Append("</td></tr>");
                    result++;
                }
            }

            // Runs after all old children are matched, so any new child still unclaimed has no
            // counterpart and is reported as added, with "Not Available" in the old column.
            foreach (XmlNode newNodeChild in newNode.ChildNodes)
            {
                var fieldName = fieldBase + newNodeChild.Name;
                //Check for new addition to the row using the list containing old and new nodes
                if (!lstProcessedNodes.Contains(newNodeChild))
                {
                    sb.Append("<tr><td>");
                    sb.Append(WebUtility.HtmlEncode(fieldName));
                    sb.Append("</td><td>");
                    sb.Append("Not Available");
                    sb.Append("</td><td>");
                    sb.Append(WebUtility.HtmlEncode(newNodeChild.InnerText));
                    sb.Append("</td></tr>");
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Used to validate any attribute changes/atributes missing from new node
        /// </summary>
        /// <param name="oldNode"></param>
        /// <param name="newNode"></param>
        /// <param name="sb"></param>
        /// <returns>Returns the number of attribute differences found</returns>
        public static int CompareAttributes(XmlNode oldNode, XmlNode newNode, StringBuilder sb)
        {
            var result = 0;
            var oldNodeAttributes = oldNode.Attributes;
            if (oldNodeAttributes != null)
                foreach (XmlAttribute oldNodeAttribute in oldNodeAttributes)
                {
                    var attrName = oldNodeAttribute.LocalName;
                    // Attributes are looked up by local name and namespace, so the same attribute
                    // under different prefixes counts as one. Text and comment nodes have no
                    // attribute collection, which the null-conditional lookup absorbs.
                    var newNodeAttribute = newNode.Attributes?[attrName, oldNodeAttribute.NamespaceURI];
                    if (newNodeAttribute != null)
                    {
                        if (newNodeAttribute.Value != oldNodeAttribute.Value)
                        {
                            sb.Append("<tr><td>");
                            sb.Append(WebUtility.HtmlEncode(attrName));
                            sb.Append("</td><td>");
                            sb.Append(WebUtility.HtmlEncode(oldNodeAttribute.InnerText));
                            sb.Append("</td><td>");
                            sb.Append(WebUtility.HtmlEncode(newNodeAttribute.InnerText));
                            sb.Append("</td></tr>");
                            result++;
                        }
                    }
                    else
                    {
                        sb.Append("<tr><td>");
                        sb.Append(WebUtility.HtmlEncode(attrName));
                        sb.Append(" removed");
                        sb.Append("</td><td>");
                        sb.Append(WebUtility.HtmlEncode(oldNodeAttribute.InnerText));
                        sb.Append("</td></tr>");
                        result++;
                    }
                }

            // check for the remaining attributes in the new node that werent added for the old node
            var newAttributes = newNode.Attributes;
            if (newAttributes != null)
                foreach (XmlAttribute newAttribute in newAttributes)
                {
                    var attrName = newAttribute.LocalName;
                    // Attributes present on both sides were already compared in the first loop, so
                    // skipping them here keeps each one from being counted twice.
                    if (oldNode.Attributes?[attrName, newAttribute.NamespaceURI] != null) //Skip attributes already present in the old node
                        continue;
                    // Added attribute rows, like added element rows, show "Not Available" as the
                    // old value.
                    sb.Append("<tr><td>");
                    sb.Append(WebUtility.HtmlEncode(attrName));
                    sb.Append("</td><td>");
                    sb.Append("Not Available");
                    sb.Append("</td><td>");
                    sb.Append(WebUtility.HtmlEncode(newAttribute.Value));
                    sb.Append("</td></tr>");
                    result++;
                }

            return result;
        }
        /// <summary>
        /// Used to identify the changed elements and write them as lines with their latest value
        /// </summary>
        /// <param name="oldNode"></param>
        /// <param name="newNode"></param>
        /// <param name="parentNode"></param>
        /// <returns>Returns as string containing of elements, change values, etc.</returns>
        public static string GetChangedValues(XmlNode oldNode, XmlNode newNode, ref XmlNode parentNode)
        {
            var sb = new StringBuilder();
            var lstProcessedNodes = new ArrayList();

            foreach (XmlNode oldNodeChild in oldNode.ChildNodes)
            {
                var fieldName = oldNodeChild.Name;
                //Dealing with changed and removed xml nodes. Set node(new node) to null initially each loop
                XmlNode newNodeMatch = null;
                foreach (XmlNode newNodeChild in newNode.ChildNodes)
                {
                    if (newNodeChild.Name == oldNodeChild.Name)
                    {
                        if (!lstProcessedNodes.Contains(newNodeChild))
                        {
                            newNodeMatch = newNodeChild;
                            //Bread crumb to ensure we are not iterating through the same nodes
                            break;
                        }
                    }
                }
                if (newNodeMatch != null)
                {
                    lstProcessedNodes.Add(newNodeMatch);
                    //Check if new node has reference to the old node based on the name of the node
                    //Next thing is to check if the outer xml of the new node of that given number is not identical
                    if (newNodeMatch.OuterXml != oldNodeChild.OuterXml)
                    {
                        if (newNodeMatch.ChildNodes.OfType<XmlElement>().Any() ||
                            oldNodeChild.ChildNodes.OfType<XmlElement>().Any())
                            sb.AppendLine(GetChangedValues(oldNodeChild, newNodeMatch, ref parentNode));
                        else
                        {
                            // parentNode is left as the parent of the last changed leaf written,
                            // which can be at any nesting depth. It stays unchanged when only
                            // added or removed nodes are found.
                            if (newNodeMatch.ParentNode != null) parentNode = newNodeMatch.ParentNode;
                            sb.AppendLine($"{fieldName} = {newNodeMatch.InnerText}");
                        }
                    }
                }
                else
                {
                    sb.AppendLine($"{fieldName} removed");
                }
            }

            foreach (XmlNode newNodeChild in newNode.ChildNodes)
            {
                var fieldName = newNodeChild.Name;
                //Check for new addition to the row using the list containing old and new nodes
                if (!lstProcessedNodes.Contains(newNodeChild))
                {
                    sb.AppendLine($"{fieldName} = {newNodeChild.InnerText}");
                }
            }

            return sb.ToString();
        }
    }
}
