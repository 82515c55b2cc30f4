using System;
using System.Collections;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    /// <summary>
    /// The replace flow: one instance of each replace step that implements T, in the order the
    /// steps run, each told its ActivityOrder.
    /// </summary>
    public class GenericReplaceFlowCollection<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> _steps = new List<T>();

        public GenericReplaceFlowCollection()
        {
            for (int i = 0; i < ReplaceDependency.FlowSteps.Length; i++)
            {
                Type stepType = ReplaceDependency.FlowSteps[i];
                if (typeof(T).IsAssignableFrom(stepType))
                {
                    ReplaceDependency step = (ReplaceDependency)Activator.CreateInstance(stepType);
                    step.ActivityOrder = i + 1;
                    _steps.Add((T)(object)step);
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _steps.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
