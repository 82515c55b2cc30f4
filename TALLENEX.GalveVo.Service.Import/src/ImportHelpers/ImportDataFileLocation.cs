/*
 * Carries one import file location (its id, name and enabled flag), each bound by DataField to a
 * column so the location procedures can fill or read it.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    [Serializable]
    public class ImportDataFileLocation
    {
        private long location_id;
        private string location_name;
        private bool enabled;

        [DataField("location_id", true)]
        public long LocationId
        {
            get { return location_id; }
            set { location_id = value; }
        }

        [DataField("location_name", true)]
        public string LocationName
        {
            get { return location_name; }
            set { location_name = value; }
        }

        [DataField("enabled", true)]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
