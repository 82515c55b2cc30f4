/*
 * Extends the base exception record with a settable SourceEntity holding the entity object itself.
 */
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    [System.CLSCompliant(false)]
    public class ExceptionBag : GalveVoExceptionCore
    {

        public Entity SourceEntity { get; set; }

    }
}
