/*
 * Decides whether two role lists share at least one role, treating roles as equal when their
 * RoleId matches so labels are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Security;

namespace TALLENEX.GalveVo.Service.Security
{
    public static class RolesHelper
    {
        public static bool HasIntersection(List<Role> rolesA, List<Role> rolesB)
        {
            IEnumerable<Role> intersection = rolesA.Intersect(rolesB, new RoleEqualityComparer());
            // For example ids {1, 3} and {3, 7} intersect in {3}, giving true; an empty list on
            // either side gives false.
            return intersection.Count() > 0;
        }
    }

    public class RoleEqualityComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role r1, Role r2)
        {
            return r1.RoleId == r2.RoleId;
        }

        public int GetHashCode(Role role)
        {
            return role.RoleId.GetHashCode();
        }

    }
}
