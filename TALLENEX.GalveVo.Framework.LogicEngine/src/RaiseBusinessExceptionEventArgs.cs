using System;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Represents the arguments to be delivered with the RaiseBusinessExceptionEventArgs event. 
    /// <para>To make use of this event, clients should subscribe to the LogicEngineScope
    /// static event called OnRaiseBusinessException.</para>
    /// </summary>
    [CLSCompliant(false)]
    public class RaiseBusinessExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// An exception that was raised by GalveVo components.
        /// </summary>
        [CLSCompliant(false)]
        public GalveVoExceptionCore GalveVoException { get; private set; }

        /// <summary>
        /// RaiseBusinessExceptionEventArgs constructor.
        /// </summary>
        /// <param name="galveVoException">The exception details.</param>
        public RaiseBusinessExceptionEventArgs(GalveVoExceptionCore galveVoException)
            : base()
        {
            // The exception is kept as given, and a null value is accepted.
            GalveVoException = galveVoException;
        }
    }
}
