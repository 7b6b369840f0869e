/*
 * Holds the settings of one step in a flow, identified by FlowId, PrcsId and a Guid. It covers
 * form options, field lists, users and departments, entry and exit conditions with their formulas,
 * and integer switches such as TurnPriv and AllowBack. Every property is a plain get/set with no
 * checks. Of the bool properties, FormsAttach and TopDefault both start true.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brasator.FlowCore.Developer;

public class FlowStepItem
{
    /// <summary>
    /// Sets nothing itself, so string properties start null unless a caller assigns them.
    /// </summary>
    public FlowStepItem()
    {
    }

    public int FlowId { get; set; }

    public int PrcsId { get; set; }

    public string PrcsName { get; set; }

    public Guid PrcsGuid { get; set; }

    public string? FormsTitle { get; set; }

    /// <summary>
    /// Nullable, so a step may have no form id; null is distinct from 0.
    /// </summary>
    public int? FormsId { get; set; }

    public string FormsVerifyType { get; set; }

    public string FormsBeginUser { get; set; }

    public string FormsRandom { get; set; }

    public string FormsPassword { get; set; }

    public bool FormsAttach { get; set; } = true;

    public string FormsEmail { get; set; }

    public string FormsLanguage { get; set; }

    public string PrcsItem { get; set; }

    public string AutoItem { get; set; }

    public string HiddenItem { get; set; }

    public string PrcsUser { get; set; }

    public string PrcsDept { get; set; }

    public string PrcsTo { get; set; }

    public string ConditionIn { get; set; }

    public string ConditionInFormula { get; set; }

    public string ConditionOut { get; set; }

    public string ConditionOutFormula { get; set; }

    public string ConditionDesc { get; set; }

    public int Comment { get; set; }

    public int TurnPriv { get; set; }

    public int UserFilter { get; set; }

    public int AutoType { get; set; }

    /// <summary>
    /// The 0 initializer equals the int default, so a new instance starts with this switch off
    /// either way.
    /// </summary>
    public int UserLock { get; set; } = 0;

    public bool TopDefault { get; set; } = true;

    public string AutoUserOp { get; set; }

    public string AutoUser { get; set; }

    public int AllowBack { get; set; } = 0;

    /// <summary>
    /// Null means no timeout was set, which is distinct from a value of 0.
    /// </summary>
    public int? TimeOut { get; set; }

    public string AttachPriv { get; set; }
}
