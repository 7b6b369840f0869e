/*
 * Stores one rule record as plain get/set properties over private fields with no checks. FlowId,
 * BeginDate and EndDate are nullable, and nothing requires BeginDate to precede EndDate.
 */
using System;
namespace Brasator.FlowCore
{public class FlowRuleData
	{private int ruleId;private System.Nullable<int>flowId;private string userId;private string toId;private System.Nullable<System.DateTime>beginDate;private System.Nullable<System.DateTime>endDate;public int RuleId
		{get{return ruleId;}set{ruleId=value;}}public System.Nullable<int>FlowId
		{get{return flowId;}set{flowId=value;}}public string UserId
		{get{return userId;}set{userId=value;}}public string ToId
		{get{return toId;}set{toId=value;}}public System.Nullable<System.DateTime>BeginDate
		{get{return beginDate;}set{beginDate=value;}}public System.Nullable<System.DateTime>EndDate
		{get{return endDate;}set{endDate=value;}}
			/// <summary>
			/// RuleId starts at 0 and every other field at null.
			/// </summary>
			public FlowRuleData()
			{}}}
