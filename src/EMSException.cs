using System;

namespace EMSWrapperProject
{
    /// <summary>
    /// contains the data, for example errString passed by Web server. based on this, the user can handle the exception. 
    /// </summary>
    public class EMSException : Exception
    {
        #region Public methods

        public String errorCode { get; private set; }
        public String errorDesc { get; private set; }

        public EMSException(String errorDesc, String errorCode)
        {
            this.errorCode = errorCode;
            this.errorDesc = errorDesc;
        }
        /// <summary>
        /// Leaves errorCode null, so handlers cannot assume a code is present; neither constructor
        /// sets the base Message.
        /// </summary>
        public EMSException(String errorDesc)
        {
            this.errorDesc = errorDesc;
        }
        #endregion
    }
}
