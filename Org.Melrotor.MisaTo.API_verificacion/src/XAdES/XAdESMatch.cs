using Org.Melrotor.MisaTo.API_verificacion.Common;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// SignMatch of an XML signature, with the state of each group of references and the result
    /// of the SignatureValue check.
    /// </summary>
    public class XAdESMatch : SignMatch
    {
        /// <summary>
        /// Unset: nothing recorded yet (for signatureCoincidence: the value did not verify).
        /// Set: everything recorded was good. Error: at least one failure.
        /// </summary>
        public enum state { Set, Unset, Error }

        public int externalFoundObjects = 0;
        public int externalReferencedObjects = 0;
        public state externalObjects = state.Unset;
        public state otherObjects = state.Unset;
        public state internalObjects = state.Unset;
        public state specialObjects = state.Unset;
        public state signatureCoincidence = state.Unset;
        public bool hasOutReferences = true;

        /// <summary>
        /// One failure turns the state into Error for good; a success only turns Unset into Set.
        /// </summary>
        public static void AddState(ref state st, bool ok)
        {
            if (!ok)
                st = state.Error;
            else if (st == state.Unset)
                st = state.Set;
        }

        /// <summary>
        /// The signed references only count when the SignatureValue itself verified.
        /// </summary>
        public override bool matchAttributes
        {
            get
            {
                return base.matchAttributes && signatureCoincidence == state.Set;
            }
            set
            {
                base.matchAttributes = value;
            }
        }
    }
}
