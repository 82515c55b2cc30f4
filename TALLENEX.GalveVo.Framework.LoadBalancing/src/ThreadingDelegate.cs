/*
 * Signatures for thread entry points; LoadBalancer.NewThread wraps the parameterless one.
 */
using System;

namespace TALLENEX.GalveVo.Framework.LoadBalancing
{
    public delegate void ThreadingDelegate();
    public delegate void ThreadingDelegateWithParameter(Object value);
}
