/*
 * Equality comparer built from two delegates: Equals calls ComparisonStrategy and GetHashCode
 * calls HashStrategy. Both must be set before use, or the call throws NullReferenceException.
 * Items that ComparisonStrategy finds equal must get the same hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Util
{
  public class GenericEqualityComparer<T>: IEqualityComparer<T>
  {
    public Func<T, T, Boolean> ComparisonStrategy { get; set; }
    public Func<T, Int32> HashStrategy { get; set; }
    public Boolean Equals(T x, T y) { return ComparisonStrategy(x, y); }
    public Int32 GetHashCode(T obj) { return HashStrategy(obj); }
  }
}
