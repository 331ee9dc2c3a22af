/*
 * Keeps a list of XmlNode objects in an ArrayList and exposes it both as an XmlNodeList and as a
 * non-generic IList, so callers can build node sets by hand. Add, Insert and the IList setter all
 * reject values that are not XmlNode, which keeps the cast in Item valid. Reads, removals and the
 * collection properties pass straight through to the inner ArrayList. GetBytes serializes a whole
 * document rather than only the listed nodes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS
{
    internal class CanonicalXmlNodeListAlt : XmlNodeList, IList, ICollection, IEnumerable
    {
        /// <summary>
        /// Holds only XmlNode instances, because every insertion path checks the type first.
        /// </summary>
        private ArrayList m_nodeArray = new ArrayList();

        internal CanonicalXmlNodeListAlt() { }

        public int Add(Object value)
        {
            if (!(value is XmlNode))
                throw new ArgumentException("Type of input object is invalid.", "node");

            return m_nodeArray.Add(value);
        }

        public void Clear()
        {
            m_nodeArray.Clear();
        }

        public bool Contains(Object value)
        {
            return m_nodeArray.Contains(value);
        }

        public void CopyTo(Array array, int index)
        {
            m_nodeArray.CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return m_nodeArray.GetEnumerator();
        }

        public int IndexOf(Object value)
        {
            return m_nodeArray.IndexOf(value);
        }

        public void Insert(int index, Object value)
        {
            if (!(value is XmlNode))
                throw new ArgumentException("Type of input object is invalid.", "value");
            m_nodeArray.Insert(index, value);
        }

        /// <summary>
        /// An index outside 0..Count-1 makes the ArrayList throw ArgumentOutOfRangeException
        /// instead of returning null.
        /// </summary>
        public override XmlNode Item(int index)
        {
            return (XmlNode)m_nodeArray[index];
        }


        public void Remove(Object value)
        {
            m_nodeArray.Remove(value);
        }

        public void RemoveAt(int index)
        {
            m_nodeArray.RemoveAt(index);
        }

        public override int Count
        {
            get
            {
                return m_nodeArray.Count;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return m_nodeArray.IsFixedSize;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return m_nodeArray.IsReadOnly;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return m_nodeArray.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return m_nodeArray.SyncRoot;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return m_nodeArray[index];
            }
            set
            {
                if (!(value is XmlNode))
                    throw new ArgumentException("Type of input object is invalid.", "value");
                m_nodeArray[index] = value;
            }
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise it saves the entire owner document of the
        /// first node, not just the nodes in this list, and encodes the text as UTF-8 without a
        /// byte-order mark.
        /// </summary>
        internal byte[] GetBytes()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Count == 0)
            {
                return null;
            }

            XmlWriter wr = XmlWriter.Create(sb);

            this[0].OwnerDocument.Save(wr);
            return new UTF8Encoding(false).GetBytes(sb.ToString());
        }
    }
}
