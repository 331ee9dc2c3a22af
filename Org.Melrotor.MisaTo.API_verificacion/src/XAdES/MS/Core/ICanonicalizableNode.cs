using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS.Core {
    /// <summary>
    /// This interface defines the interface that is supposed to be implemented by Xml Nodes that 
    /// can provide their own Canonicalization methods. If this interface is not implemented by an Xml Node
    /// it is forced to use the canonicalization model provided by this library. Since Xml Canonicalization is 
    /// different for Xml Nodes which are inside different sections of the Xml Tree (like OutsideElementdoc elements and 
    /// InsideElementdoc elements etc..) we need to allow some customization in serialization.
    /// This membership flag defined the Nodes membership. If it is in the Nodeset and this membership flag is false
    /// the node is not serialized.
    /// Also, this defines the canonicalization methods for comments and processing instructions. 
    /// Processing instructions will be placed after the XmlDecl is read and will be serialized only if they are
    /// OutsideElementdoc the Root Node. Processing instructions are serialized from the reader itself since the
    /// PI is the last node construct that is read.
    /// XmlNode defines Canonicalization methods only of the XmlNode (attribute axis is not included)
    /// </summary>
    internal interface ICanonicalizableNode {
        /// <summary>
        /// This property returns the membership flag. If this node is in an Xml Nodeset representing a signed Xml subtree
        /// this flag will be true. The caller can defines a custom serialization method for this node that is in
        /// the Xml Nodeset. Custom because this method should not define any xml namespace declarationsthat
        /// are scoped and in the subset Xml namespaces that lie outside the Xml Nodeset.
        /// </summary>
        bool IsInNodeSet
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the canonical form of the node. docPos controls how nodes outside the root
        /// element are serialized.
        /// </summary>
        void Write(StringBuilder strBuilder, DocPosition docPos, AncestralNamespaceContextManager anc);
        /// <summary>
        /// Same as Write, but sends the canonical bytes into the hash instead of building a string.
        /// </summary>
        void WriteHash(HashAlgorithm hash, DocPosition docPos, AncestralNamespaceContextManager anc);
    }


    /// <summary>
    /// This enumeration gives the position of an Xml Element relative to the DocumentElement for the document.
    /// </summary>
    internal enum DocPosition {
        BeforeRootElement, //before the document element
        InRootElement,     //in the document element
        AfterRootElement  //after the document element
    }


}
