/*
 * Carries an OK or FAIL outcome with an information string and a failure reason. Implicit
 * conversions let a plain Result be returned where a ResultDetailed is expected and read back as a
 * Result.
 */
namespace Org.Melrotor.MisaTo.API_Firma
{
    public class ResultDetailed
    {
        public enum Result { OK, FAIL }

        public enum FailReason
        {
            None,
            Unknown,
            Revocation
        }

        private Result data;

        /// <summary>
        /// Stays Unknown unless the three-argument constructor sets it, even for OK results.
        /// </summary>
        private FailReason failT = FailReason.Unknown;
        private string _info;

        public FailReason FailT{get{return failT;}}
        public string info { get { return _info; } }

        public ResultDetailed(Result result) 
        {
            this._info = "";
            this.data = result;
        }
        public ResultDetailed(Result result, string information)
        {
            this._info = information;
            this.data = result;
        }

        public ResultDetailed(Result result, string information, FailReason fail) : this(result, information) 
        {
            this.failT = fail;
        }

        public static implicit operator Result(ResultDetailed rd)
        {
            return rd.data;
        }

        /// <summary>
        /// Gives an empty info string and the Unknown fail reason.
        /// </summary>
        public static implicit operator ResultDetailed(Result result) 
        {
            return new ResultDetailed(result);
        }
    }
}
