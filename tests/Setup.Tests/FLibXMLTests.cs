/*
 * Checks the static FLibXML helpers, which take an XmlDocument by ref plus an XPath. They report
 * failure through a false, empty or null result rather than an exception. The tests load small
 * documents, add, modify and delete nodes and attributes, and compare the whole OuterXml after
 * each step, confirming that failed calls leave the document unchanged. Attributes are passed as
 * "name=value" strings, and EscapeAttributeValue lets an equals sign sit inside a value. The last
 * tests cover the readers, SplitXPath, and GetXPath, whose positional paths select the original
 * node again.
 */
using System.Xml;
using FuncLib;
using Xunit;

namespace Setup.Tests
{
    public class FLibXMLTests
    {
        /// <summary>
        /// XPath of the single File element that most steps target.
        /// </summary>
        private const string File = "/Config/Files/File";

        private static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void NodeAddPlacesNodeByEachModeAndRefusesBadInput()
        {
            XmlDocument doc = Load("<Config><Files><File name=\"a\">x</File></Files></Config>");
            // The short overload adds an empty element. InsertBefore and InsertAfter place it as a
            // sibling of the matched node; Append places it as the last child.
            Assert.True(FLibXML.XMLNodeAdd(ref doc, File, "Before", FLibXMLModes.InsertBefore));
            Assert.True(FLibXML.XMLNodeAdd(ref doc, File, "After", "v" + FLibXML.EscapeAttributeValue("=") + "w",
                new[] { "id=1", "expr=" + FLibXML.EscapeAttributeValue("a=b") }, false, FLibXMLModes.InsertAfter));
            // The true flag stores the value as a CDATA section, so the angle brackets are kept as
            // text.
            Assert.True(FLibXML.XMLNodeAdd(ref doc, "/Config/Files", "Last", "<c>", true, FLibXMLModes.Append));
            string expected = "<Config><Files><Before /><File name=\"a\">x</File><After id=\"1\" expr=\"a=b\">v=w</After><Last><![CDATA[<c>]]></Last></Files></Config>";
            Assert.Equal(expected, doc.OuterXml);

            // Each of these calls returns false: a sibling of the root element, a path matching
            // nothing, a malformed XPath, and an attribute string without an equals sign. The
            // repeated comparison shows none of them changed the document.
            Assert.False(FLibXML.XMLNodeAdd(ref doc, "/Config", "Root2", FLibXMLModes.InsertAfter));
            Assert.False(FLibXML.XMLNodeAdd(ref doc, "/Nope", "N", FLibXMLModes.Append));
            Assert.False(FLibXML.XMLNodeAdd(ref doc, "/Config[", "N", FLibXMLModes.Append));
            Assert.False(FLibXML.XMLNodeAdd(ref doc, File, "N", new[] { "bad" }, FLibXMLModes.Append));
            Assert.Equal(expected, doc.OuterXml);
        }

        [Fact]
        public void ModifyAttributesAndDelete()
        {
            XmlDocument doc = Load("<Config><Files><File name=\"a\" k=\"1\">x</File><Other /></Files></Config>");
            Assert.True(FLibXML.XMLNodeModify(ref doc, File, "y"));
            Assert.Equal("<File name=\"a\" k=\"1\">y</File>", doc.SelectSingleNode(File).OuterXml);
            // With false, the given attributes replace all existing ones, so k is dropped.
            Assert.True(FLibXML.XMLNodeModify(ref doc, File, "z", new[] { "name=b" }, false));
            // The CDATA form adds a section after the existing text instead of replacing it,
            // giving z followed by c.
            Assert.True(FLibXML.XMLNodeModify(ref doc, File, "c", true));
            Assert.Equal("<File name=\"b\">z<![CDATA[c]]></File>", doc.SelectSingleNode(File).OuterXml);
            // An empty value clears the content, leaving a self-closing element.
            Assert.True(FLibXML.XMLNodeModify(ref doc, File, "", new[] { "k=2" }, false));
            Assert.Equal("<Files><File k=\"2\" /><Other /></Files>", doc.SelectSingleNode("/Config/Files").OuterXml);
            Assert.False(FLibXML.XMLNodeModify(ref doc, "/Nope", "v"));

            XmlDocument other = Load("<x k=\"3\" extra=\"e\" />");
            // Attributes copied from another document overwrite same-named ones, so k changes from
            // 2 to 3.
            Assert.True(FLibXML.XMLNodeAttributeAdd(ref doc, File, other.DocumentElement.Attributes));
            Assert.True(FLibXML.XMLNodeAttributeModify(ref doc, File, new[] { "extra=f", "new=" + FLibXML.EscapeAttributeValue("1=2") }));
            // The call returns false because of "bad", yet k=4, listed before it, has been
            // applied, as the next assertion shows.
            Assert.False(FLibXML.XMLNodeAttributeModify(ref doc, File, new[] { "k=4", "bad" }));
            Assert.Equal("<File k=\"4\" extra=\"f\" new=\"1=2\" />", doc.SelectSingleNode(File).OuterXml);
            Assert.False(FLibXML.XMLNodeAttributeAdd(ref doc, "/Nope", other.DocumentElement.Attributes));

            Assert.True(FLibXML.XMLNodeDelete(ref doc, "/Config/Files", "File"));
            // The second delete finds no File child left and returns false.
            Assert.False(FLibXML.XMLNodeDelete(ref doc, "/Config/Files", "File"));
            Assert.False(FLibXML.XMLNodeDelete(ref doc, "/Nope", "Other"));
            Assert.Equal("<Config><Files><Other /></Files></Config>", doc.OuterXml);

            XmlDocument twins = Load("<Files><File name=\"a\" /><File name=\"b\" /></Files>");
            // Only the node the positional XPath selects is changed; its twin keeps its attribute.
            Assert.True(FLibXML.XMLNodeModify(ref twins, "/Files/File[1]", "", new[] { "k=2" }, false));
            Assert.Equal("<Files><File k=\"2\" /><File name=\"b\" /></Files>", twins.OuterXml);
        }

        [Fact]
        public void GettersReadNodesAndFallBack()
        {
            XmlDocument doc = Load("<Config><Files><File name=\"a\">x<b>y</b></File></Files></Config>");
            // The inner text joins all descendant text, here x and y.
            Assert.Equal("xy", FLibXML.XMLNodeGetInnerText(ref doc, File));
            Assert.Equal("", FLibXML.XMLNodeGetInnerText(ref doc, "/Nope"));
            Assert.Equal("a", FLibXML.XMLNodeGetAttributeValue(ref doc, File, "name"));
            Assert.Equal("", FLibXML.XMLNodeGetAttributeValue(ref doc, File, "none"));
            Assert.Equal("#text", FLibXML.XMLNodeName(ref doc, File + "/text()"));
            Assert.Null(FLibXML.XMLNodeName(ref doc, "/Nope"));
            Assert.Equal("a", FLibXML.XMLGetAttributes(ref doc, File)["name"].Value);
            // A text node has no attribute collection, so null comes back.
            Assert.Null(FLibXML.XMLGetAttributes(ref doc, File + "/text()"));
            Assert.Equal("<File name=\"a\">x<b>y</b></File>", FLibXML.XMLGetXmlDocumentFromXmlDocument(ref doc, File).OuterXml);
            // For an attribute the result is an empty document.
            Assert.Equal("", FLibXML.XMLGetXmlDocumentFromXmlDocument(ref doc, File + "/@name").OuterXml);
            Assert.True(FLibXML.XMLNodeExist(ref doc, "Config/Files"));
            // XMLNodeExist finds the node by this relative path, while CheckXPath is false for it
            // and true for "Files".
            Assert.False(FLibXML.CheckXPath(ref doc, "Config/Files"));
            Assert.True(FLibXML.CheckXPath(ref doc, "Files"));
            Assert.Equal("<Root />", FLibXML.XMLDocumentNew("Root").OuterXml);
            // An invalid element name yields an empty document instead of an exception.
            Assert.Equal("", FLibXML.XMLDocumentNew("bad name").OuterXml);
            Assert.True(FLibXML.XMLElementAdd(ref doc, "/Config/Files", "New", "<a />"));
            // A malformed fragment is refused and nothing is added.
            Assert.False(FLibXML.XMLElementAdd(ref doc, "/Config/Files", "New", "<a>"));
            Assert.Equal("<Files><File name=\"a\">x<b>y</b></File><New><a /></New></Files>", doc.SelectSingleNode("/Config/Files").OuterXml);
        }

        [Fact]
        public void SplitXPathAndGetXPath()
        {
            XmlDocument doc = Load("<Config><Files><File name=\"a\">x<b /></File></Files></Config>");
            // The equals sign inside the predicate is not a split point. The first one after it
            // is, so the value keeps its own "x=y".
            Assert.Equal(new[] { File + "[@name='a']", "x=y" }, FLibXML.SplitXPath(ref doc, File + "[@name='a']=x=y"));
            Assert.Null(FLibXML.SplitXPath(ref doc, "/Config"));
            // For a path that matches nothing, an array still comes back, but its value slot is
            // null.
            Assert.Null(FLibXML.SplitXPath(ref doc, "/Nope=1")[1]);

            XmlNode b = doc.SelectSingleNode(File + "/b");
            // Each step counts every child node, text included: Config, Files and File are each
            // child 1, and b is child 2 because the text x comes first.
            Assert.Equal("/node()[1]/node()[1]/node()[1]/node()[2]", FLibXML.GetXPath(b));
            Assert.Same(b, doc.SelectSingleNode(FLibXML.GetXPath(b)));
            Assert.Equal("/node()[1]/node()[1]/node()[1]/@name", FLibXML.GetXPath(b.ParentNode.Attributes["name"]));

            // A declaration, a doctype and a comment precede the root here, and the generated path
            // must still resolve to b.
            doc = Load("<?xml version=\"1.0\"?><!DOCTYPE Config><!-- c --><Config><b /></Config>");
            b = doc.SelectSingleNode("/Config/b");
            Assert.Same(b, doc.SelectSingleNode(FLibXML.GetXPath(b)));
        }
    }
}
