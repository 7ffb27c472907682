/*
 * Static helpers that read and edit an XmlDocument addressed by XPath strings. Every method
 * catches its own exceptions and reports failure as false, null, an empty string or an empty
 * XmlDocument, so callers must check results rather than expect exceptions. The add and modify
 * methods take attributes as "name=value" strings; an '=' inside a value must first go through
 * EscapeAttributeValue and is restored by UnEscapeAttributeValue when the attribute is written.
 * SplitXPath separates an XPath joined to a value by '=', testing candidate prefixes against the
 * document with CheckXPath. GetXPath and GetNodePosition build a purely positional path for any
 * node.
 */
using System;
using System.Xml;

namespace FuncLib
{
    public static class FLibXML
    {
        /// <summary>
        /// Character that replaces '=' inside attribute values so a "name=value" string holds
        /// exactly one '='. It is the non-breaking space, so a real non-breaking space in a value
        /// also comes back as '=' after UnEscapeAttributeValue.
        /// </summary>
        public const string AttributeValueEscapeSequence = "\u00A0";
		
		/// <summary>
		/// Evaluates xPath from the document element and reports whether it selects a node. An
		/// XPath syntax error, a null document or a document without a root element all give false
		/// instead of throwing.
		/// </summary>
		public static Boolean CheckXPath(ref XmlDocument xDoc, String xPath)
        {
            try
            {
                XmlElement xRoot = xDoc.DocumentElement;
                XmlNode xNode = xRoot.SelectSingleNode(xPath);

                if (xNode != null)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces every '=' so the value can sit inside a "name=value" attribute string;
        /// UnEscapeAttributeValue reverses it, and a null argument throws.
        /// </summary>
        public static String EscapeAttributeValue(String AttributeValue)
        {
            return AttributeValue.Replace("=", AttributeValueEscapeSequence);
        }
        public static String UnEscapeAttributeValue(String AttributeValue)
        {
            return AttributeValue.Replace(AttributeValueEscapeSequence, "=");
        }

        /// <summary>
        /// Builds an XPath that addresses the node by position alone by recursing up to the
        /// document. Each level adds /node()[n], where n is the 1-based index among all child
        /// nodes, including text and comment nodes. For example, the second child node of a root
        /// element that is the document's only child gives "/node()[1]/node()[2]".
        /// </summary>
        public static String GetXPath(XmlNode xmlNode)
        {
            // Attributes are not children of their element and have no ParentNode, so they are
            // handled before the ParentNode check and reached through OwnerElement, adding /@name.
            if (xmlNode.NodeType == XmlNodeType.Attribute)
                return String.Format("{0}/@{1}", GetXPath(((XmlAttribute)xmlNode).OwnerElement), xmlNode.Name);
			// The document node, or a detached node, ends the recursion with an empty prefix,
			// which is why every result begins with '/'.
			if (xmlNode.ParentNode == null)
                return "";
            return String.Format("{0}/node()[{1}]", GetXPath(xmlNode.ParentNode), GetNodePosition(xmlNode));
        }
        /// <summary>
        /// Scans the parent's ChildNodes for this exact node by reference and returns a 1-based
        /// index to match XPath positions, not counting an XML declaration or document type, which
        /// XPath does not see; the cost grows with the number of siblings at each level.
        /// </summary>
        private static Int32 GetNodePosition(XmlNode xmlNode)
        {
            Int32 skipped = 0;
            for (Int32 i = 0; i < xmlNode.ParentNode.ChildNodes.Count; i++)
            {
                if (xmlNode.ParentNode.ChildNodes[i] is XmlDeclaration || xmlNode.ParentNode.ChildNodes[i] is XmlDocumentType)
                    skipped++;
                if (xmlNode.ParentNode.ChildNodes[i] == xmlNode)
                    return i + 1 - skipped;
            }
            throw new System.InvalidOperationException("Child xmlNode somehow not found in its parent's ChildNodes property.");
        }

        /// <summary>
        /// Splits a string of the form "xpath=value" back into its two parts when the XPath itself
        /// may contain '=', for example inside a predicate. It returns null when there is no '='.
        /// Otherwise it grows the left part one '='-separated piece at a time until CheckXPath
        /// finds a node, then rejoins the rest as the right part. For "/a/b=5" with /a/b present,
        /// the first piece matches at once and the result is {"/a/b", "5"}. If no prefix matches,
        /// the right element stays null.
        /// </summary>
        public static String[] SplitXPath(ref XmlDocument xDoc, String xpath)
        {
            String[] xPathSplit = null;
            if (xpath.IndexOf("=") == -1)
                return xPathSplit;

            String[] xParameters = xpath.Split('=');
            if (xParameters.Length < 2)
                return xPathSplit;

            xPathSplit = new string[2];
            Boolean mBoolFound = false;

            int I;
            for (I = 0; ((!mBoolFound) && (I <= xParameters.GetUpperBound(0))); I++)
            {
                xPathSplit[0] += xParameters[I];
                mBoolFound = CheckXPath(ref xDoc, xPathSplit[0]);

                if ((!mBoolFound) && (I < xParameters.GetUpperBound(0) - 1))
                    xPathSplit[0] += '=';
            }

            if (mBoolFound)
            {
                // Rejoins the remaining pieces with '=' so a value that itself contains '=' stays
                // intact; for example, "/a/b=x=y" gives "/a/b" and "x=y" when /a/b exists.
                for (int J = I; J <= xParameters.GetUpperBound(0); J++)
                {
                    xPathSplit[1] += xParameters[J];
                    if (J < xParameters.GetUpperBound(0))
                        xPathSplit[1] += '=';
                }
            }

            return xPathSplit;
        }

        /// <summary>
        /// Creates a document whose only node is an empty root element with the given name. An
        /// invalid name makes CreateElement throw, and a completely empty document is returned
        /// instead.
        /// </summary>
        public static XmlDocument XMLDocumentNew(String xRootNode)
        {
            try
            {
                XmlDocument xDocument = new XmlDocument();
                xDocument.AppendChild(xDocument.CreateElement(xRootNode));
                return xDocument;
            }
            catch
            {
                return new XmlDocument();
            }
        }
        /// <summary>
        /// Appends a new element named xNodeName under the first node matched by xPath and parses
        /// xElement as its inner markup. The element is attached only after its content parses, so
        /// markup that is not well-formed returns false and leaves the document unchanged, as does
        /// a path that is invalid or selects nothing.
        /// </summary>
        public static Boolean XMLElementAdd(ref XmlDocument xDoc, String xPath, String xNodeName, String xElement)
        {
            try
            {
                XmlElement xRoot = null;
				XmlNode xNode = null;

                try
                {
                    xNode = xDoc.SelectSingleNode(xPath);
                    if (xNode == null)
                        return false;
                }
                catch
                {
                    return false;
                }

                xRoot = xDoc.CreateElement(xNodeName);
                xRoot.InnerXml = xElement;
                xNode.AppendChild(xRoot);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for a missing node or an invalid path, and also for a node that is not an
        /// element, whose Attributes is null. Existence is tested from the document node but the
        /// node is fetched from the document element, so only absolute paths resolve the same way
        /// in both lookups.
        /// </summary>
        public static XmlAttributeCollection XMLGetAttributes(ref XmlDocument xDoc, String xPath)
        {
            try
            {
                if (XMLNodeExist(ref xDoc, xPath))
                {
                    XmlNode xNode = xDoc.DocumentElement.SelectSingleNode(xPath);
                    return xNode.Attributes;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Copies the selected node and its subtree into a new standalone document by parsing its
        /// OuterXml. An attribute or text node does not serialize to a single element, so LoadXml
        /// throws and an empty document is returned, the same as for a missing node.
        /// </summary>
        public static XmlDocument XMLGetXmlDocumentFromXmlDocument(ref XmlDocument xDoc, String xPath)
        {
            try
            {
                if (XMLNodeExist(ref xDoc, xPath))
                {
                    XmlNode xNode = xDoc.DocumentElement.SelectSingleNode(xPath);
                    XmlDocument xDocument = new XmlDocument();
                    xDocument.LoadXml(xDoc.ImportNode(xNode, true).OuterXml);
                    return xDocument;
                }
                else
                    return new XmlDocument();
            }
            catch
            {
                return new XmlDocument();
            }
        }

        /// <summary>
        /// These overloads fill in defaults (empty value, no attributes, no CDATA) and forward to
        /// the full XMLNodeAdd.
        /// </summary>
        public static Boolean XMLNodeAdd(ref XmlDocument xDoc, String xPath, String xNodeName, FLibXMLModes xMode)
        {
            return XMLNodeAdd(ref xDoc, xPath, xNodeName, String.Empty, new String[0], false, xMode);
        }
        public static Boolean XMLNodeAdd(ref XmlDocument xDoc, String xPath, String xNodeName, String[] xNodeAttributes, FLibXMLModes xMode)
        {
            return XMLNodeAdd(ref xDoc, xPath, xNodeName, String.Empty, xNodeAttributes, false, xMode);
        }
        public static Boolean XMLNodeAdd(ref XmlDocument xDoc, String xPath, String xNodeName, String[] xNodeAttributes, Boolean CData, FLibXMLModes xMode)
        {
            return XMLNodeAdd(ref xDoc, xPath, xNodeName, String.Empty, xNodeAttributes, CData, xMode);
        }
        public static Boolean XMLNodeAdd(ref XmlDocument xDoc, String xPath, String xNodeName, String xNodeValue, FLibXMLModes xMode)
        {
            return XMLNodeAdd(ref xDoc, xPath, xNodeName, xNodeValue, new String[0], false, xMode);
        }
        public static Boolean XMLNodeAdd(ref XmlDocument xDoc, String xPath, String xNodeName, String xNodeValue, Boolean CData, FLibXMLModes xMode)
        {
            return XMLNodeAdd(ref xDoc, xPath, xNodeName, xNodeValue, new String[0], CData, xMode);
        }
        /// <summary>
        /// Creates element xNodeName and places it relative to the first node matched by xPath
        /// according to xMode: as its previous sibling, its last child or its next sibling. Each
        /// attribute string is split on '=', with the first piece as the name and the second,
        /// unescaped, as the value. When CData is true, the value goes into a CDATA section instead
        /// of plain text.
        /// </summary>
        public static Boolean XMLNodeAdd(ref XmlDocument xDoc, String xPath, String xNodeName, String xNodeValue, String[] xNodeAttributes, Boolean CData, FLibXMLModes xMode)
        {
            try
            {
                XmlElement xRoot = null;
                XmlNode xNode = null;
                XmlNode xNewNode = null;
				Char xChar = '=';

                try
                {
                    xNode = xDoc.SelectSingleNode(xPath);
                    if (xNode == null)
                        return false;
                }
                catch
                {
                    return false;
                }

                xChar = '=';
                xRoot = xDoc.CreateElement(xNodeName);
                // Element text is unescaped as well, so an escaped '=' in the value also comes
                // back as '='.
                if (!CData)
                    xRoot.InnerText = UnEscapeAttributeValue(xNodeValue);

                if (xNodeAttributes != null)
                {
                    for (int I = 0; I <= xNodeAttributes.GetUpperBound(0); I++)
                    {
                        // A string without '=' yields a single piece, so index 1 throws and the
                        // call returns false; attributes are built before insertion, so the
                        // document is then unchanged.
                        String[] xNodeAttributeValues = xNodeAttributes[I].Split(xChar);
                        XmlAttribute xAttribute = xDoc.CreateAttribute(xNodeAttributeValues[0]);
                        xAttribute.Value = UnEscapeAttributeValue(xNodeAttributeValues[1]);
                        xRoot.Attributes.Append(xAttribute);
                    }
                }

                switch (xMode)
                {
                    // Sibling insertion goes through the matched node's parent. Matching the root
                    // element would therefore create a second top-level element, which XmlDocument
                    // rejects, and the call returns false.
                    case FLibXMLModes.InsertBefore:
                        xNewNode = xNode.ParentNode;
                        xNewNode.InsertBefore(xRoot, xNode);
                        break;
                    case FLibXMLModes.Append:
                        xNode.AppendChild(xRoot);
                        break;
                    case FLibXMLModes.InsertAfter:
                        xNewNode = xNode.ParentNode;
                        xNewNode.InsertAfter(xRoot, xNode);
                        break;
                }

                if (CData)
                    xRoot.AppendChild(xDoc.CreateCDataSection(UnEscapeAttributeValue(xNodeValue)));

                // A blank or whitespace-only value sets IsEmpty, which removes any child content,
                // including a CDATA section just added, and serializes the element as a
                // self-closing tag such as <Name />.
                if (xNodeValue.Trim().Length == 0)
                    xRoot.IsEmpty = true;
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// These overloads forward to the full XMLNodeModify with an empty value or an empty
        /// attribute array, and with CDATA off unless it is given.
        /// </summary>
        public static Boolean XMLNodeModify(ref XmlDocument xDoc, String xPath, String[] xNodeAttributes)
        {
            return XMLNodeModify(ref xDoc, xPath, String.Empty, xNodeAttributes, false);
        }
        public static Boolean XMLNodeModify(ref XmlDocument xDoc, String xPath, String[] xNodeAttributes, Boolean CData)
        {
            return XMLNodeModify(ref xDoc, xPath, String.Empty, xNodeAttributes, CData);
        }
        public static Boolean XMLNodeModify(ref XmlDocument xDoc, String xPath, String xNodeValue)
        {
            return XMLNodeModify(ref xDoc, xPath, xNodeValue, new String[0], false);
        }
        public static Boolean XMLNodeModify(ref XmlDocument xDoc, String xPath, String xNodeValue, Boolean CData)
        {
            return XMLNodeModify(ref xDoc, xPath, xNodeValue, new String[0], CData);
        }
        /// <summary>
        /// Rewrites the first node matched by xPath. Without CData, a null or empty value replaces
        /// the node in place with a new empty element of the same name, which drops its children
        /// and attributes. Any other value replaces the node's content with that text. With CData,
        /// the value is appended as a CDATA section after the existing content. Unlike XMLNodeAdd,
        /// only attribute values are unescaped here.
        /// </summary>
        public static Boolean XMLNodeModify(ref XmlDocument xDoc, String xPath, String xNodeValue, String[] xNodeAttributes, Boolean CData)
        {
            try
            {
                XmlNode xNode = null;
				Char xChar = '=';

                if (!XMLNodeExist(ref xDoc, xPath))
                    return false;

                try
                {
                    xNode = xDoc.SelectSingleNode(xPath);
                    if (xNode == null)
                        return false;
                }
                catch
                {
                    return false;
                }
                
                xChar = '=';
                if (!CData)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(xNodeValue))
                        {
                            // The old node is detached by ReplaceChild, so xNode is set to the
                            // replacement element that takes its place.
                            XmlNode _targetNode = xDoc.SelectSingleNode(xPath);
                            XmlNode _parentNode = _targetNode.ParentNode;

                            xNode = xDoc.CreateElement(_targetNode.Name);
                            _parentNode.ReplaceChild(xNode, _targetNode);
                        }
                        else
                        {
                            xNode.InnerText = xNodeValue;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }

                if (xNodeAttributes != null && xNodeAttributes.Length > 0)
                {
                    // All existing attributes are removed first, so the array must list every
                    // attribute the node should keep.
                    xNode.Attributes.RemoveAll();

                    for (int I = 0; I <= xNodeAttributes.GetUpperBound(0); I++)
                    {
                        String[] xNodeAttributeValues = xNodeAttributes[I].Split(xChar);
                        XmlAttribute xAttribute = xDoc.CreateAttribute(xNodeAttributeValues[0]);
                        xAttribute.Value = UnEscapeAttributeValue(xNodeAttributeValues[1]);
                        xNode.Attributes.Append(xAttribute);
                    }
                }
                
                if (CData)
                    xNode.AppendChild(xDoc.CreateCDataSection(xNodeValue));
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies each attribute in xNodeAttributes onto the matched node as a new attribute
        /// created by this document, so the collection may come from another document. Appending an
        /// attribute whose name already exists on the node replaces that attribute rather than
        /// adding a duplicate.
        /// </summary>
        public static Boolean XMLNodeAttributeAdd(ref XmlDocument xDoc, String xPath, XmlAttributeCollection xNodeAttributes)
        {
            try
            {
                XmlNode xNode = null;

                if (!XMLNodeExist(ref xDoc, xPath))
                    return false;

                try
                {
                    xNode = xDoc.SelectSingleNode(xPath);
                    if (xNode == null)
                        return false;
                }
                catch
                {
                    return false;
                }
                
                if (xNodeAttributes != null && xNodeAttributes.Count > 0)
                {
                    foreach (XmlAttribute xAttrib in xNodeAttributes)
                    {
                        XmlNode xCurrent = xAttrib.Clone();

                        XmlAttribute xAttribute = xDoc.CreateAttribute(xCurrent.Name);
                        xAttribute.Value = xCurrent.Value;
                        xNode.Attributes.Append(xAttribute);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Sets each "name=value" attribute on the matched node: it updates an attribute with the
        /// same qualified name or appends a missing one, and leaves unlisted attributes alone,
        /// unlike XMLNodeModify. A string without '=' throws at index 1, and the call returns false
        /// with the earlier entries already applied.
        /// </summary>
        public static Boolean XMLNodeAttributeModify(ref XmlDocument xDoc, String xPath, String[] xNodeAttributes)
        {
            try
            {
                XmlNode xNode = null;
                Char xChar = '=';

                if (!XMLNodeExist(ref xDoc, xPath))
                    return false;

                try
                {
                    xNode = xDoc.SelectSingleNode(xPath);
                    if (xNode == null)
                        return false;
                }
                catch
                {
                    return false;
                }

                xChar = '=';
                if (xNodeAttributes != null && xNodeAttributes.Length > 0)
                {
                    for (int I = 0; I <= xNodeAttributes.GetUpperBound(0); I++)
                    {
                        String[] xNodeAttributeValues = xNodeAttributes[I].Split(xChar);
                        XmlAttribute xAttribute = xDoc.CreateAttribute(xNodeAttributeValues[0]);
                        xAttribute.Value = UnEscapeAttributeValue(xNodeAttributeValues[1]);
                        Boolean xAttributeExists = false;

                        for (int J = 0; J < xNode.Attributes.Count; J++)
                        {
                            if (xNode.Attributes[J].Name == xAttribute.Name)
                            {
                                xNode.Attributes[J].Value = xAttribute.Value;
                                xAttributeExists = true;
                                break;
                            }
                        }

                        if (!xAttributeExists)
                            xNode.Attributes.Append(xAttribute);
                    }
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the first element named xNodeName under the node matched by xPath. The child is
        /// searched as xPath + "/" + xNodeName from the parent node, which finds it when xPath is
        /// absolute. A null parent throws inside the inner try and returns false. RemoveChild
        /// throws if the match is not a direct child, for example when xNodeName contains '/', and
        /// the method then returns false.
        /// </summary>
        public static Boolean XMLNodeDelete(ref XmlDocument xDoc, String xPath, String xNodeName)
        {
            try
            {
                XmlNode xParentNode = null;
                XmlNode xChildNode = null;

                try
                {
                    xParentNode = xDoc.SelectSingleNode(xPath);
                    xChildNode = xParentNode.SelectSingleNode(xPath + "/" + xNodeName);

                    if (xParentNode == null || xChildNode == null)
                        return false;
                }
                catch
                {
                    return false;
                }

                xParentNode.RemoveChild(xChildNode);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Evaluates from the document node, while CheckXPath starts at the root element. For a
        /// root &lt;Config&gt;, the relative path "Config/Files" works here, whereas CheckXPath
        /// needs "Files".
        /// </summary>
        public static Boolean XMLNodeExist(ref XmlDocument xDoc, String xPath)
        {
            try
            {
                XmlNode xNode = xDoc.SelectSingleNode(xPath);

                if (xNode != null)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the concatenated text of the node and all its descendants. A missing node and a
        /// node with no text both give an empty string, so the two cases cannot be told apart here.
        /// </summary>
        public static String XMLNodeGetInnerText(ref XmlDocument xDoc, String xPath)
        {
            String xValue = String.Empty;

            try
            {
                if (!XMLNodeExist(ref xDoc, xPath))
                    return xValue;

                return xDoc.SelectSingleNode(xPath).InnerText;
            }
            catch
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// A missing attribute makes the indexer return null and the resulting exception is caught,
        /// so the result is an empty string, just as for a missing node.
        /// </summary>
        public static String XMLNodeGetAttributeValue(ref XmlDocument xDoc, String xPath, String xAttribute)
        {
            String xValue = String.Empty;

            try
            {
                if (!XMLNodeExist(ref xDoc, xPath))
                    return xValue;

                return xDoc.SelectSingleNode(xPath).Attributes[xAttribute].Value;
            }
            catch
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Returns the qualified name of the matched node, such as "#text" for a text node, and
        /// null when nothing matches or the path is invalid.
        /// </summary>
        public static String XMLNodeName(ref XmlDocument xDoc, String xPath)
        {
            try
            {
                XmlNode xNode = xDoc.SelectSingleNode(xPath);

                if (xNode != null)
                    return xNode.Name;
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        
    }
}
