/*
 * Where FLibXML.XMLNodeAdd puts a new element: before or after the node that the XPath selects,
 * or appended as its last child.
 */
namespace FuncLib
{
    public enum FLibXMLModes
    {
        InsertBefore,
        Append,
        InsertAfter
    }
}
