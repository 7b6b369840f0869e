/*
 * Data shapes for a result that carries a return code, an error message, an elapsed time as text
 * and a list of workflow runs. Each run names its workflow, starter, department, flow, flow type,
 * optional run time and status. FlowRecentResultV1 and FlowRecentResult have identical members.
 */
using System;
using System.Collections.Generic;

namespace Brasator.FlowCore.Developer;
public class FlowRecentResultV1
{
    public string ReturnCode { get; set; }

    public List<FlowRunBase> FlowRecentList { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// Stored as a string, not a number, so any parsing or formatting is left to the code that
    /// reads or fills it.
    /// </summary>
    public string TotalMilliseconds { get; set; }
}

public class FlowRecentResult
{
    public string ReturnCode { get; set; }

    public List<FlowRunBase> FlowRecentList { get; set; }

    public string ErrorMessage { get; set; }

    public string TotalMilliseconds { get; set; }
}

public class FlowRunBase
{
    public long WorkflowId { get; set; }

    public string WorkflowName { get; set; }

    public string BeginUser { get; set; }

    public string BeginUserName { get; set; }

    public string BeginDeptName { get; set; }

    public int FlowId { get; set; }

    public string FlowName { get; set; }

    public int FlowType { get; set; }

    /// <summary>
    /// Nullable, so a run may carry no time at all.
    /// </summary>
    public DateTime? RunTime { get; set; }

    public int Status { get; set; }
}
