/*
 * Declares two enums used by the scheduler: the kind of task a schedule runs and the status of a
 * scheduling run.
 */
using System;
using System.Xml.Serialization;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Schedule.Helpers;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.WorkflowActivities.Scheduler
{
    /// <summary>
    /// Execution Type Enum
    /// </summary>
    public enum ExecutionTypeEnum
    {
        /// <summary>
        /// No explicit values are given, so members number from 0 in declaration order, and
        /// reordering them changes their numeric values.
        /// </summary>
        FileTask,
        WatcherTask,
        FtpTask,
        CompositionTask,
        DistributionTask,
        DatabaseTask
    }

    /// <summary>
    /// Scheduling Run Status Enum
    /// </summary>
    public enum SchedulingRunStatusEnum
    {
        /// <summary>
        /// Also numbered from 0 in declaration order, so Started is 0 and Retry is 3.
        /// </summary>
        Started,
        Completed,
        FirstPass,
        Retry
    }
}
