/*
 * Holds a flat, mutable record of values for one flow process entry. Each public property reads
 * and writes its own private field directly, with no validation, conversion or side effects, so
 * any value a caller assigns comes back unchanged. FormsId and TimeOut are nullable integers and
 * can therefore record an absent value, while the other integer members cannot tell zero apart
 * from unset. No member depends on another, so properties can be set in any order, and nothing
 * here keeps related strings, such as a condition and its formula, consistent with each other.
 */
using System;
namespace Brasator.FlowCore
{public class FlowProcessData
	{private int processId;private int flowId;private int prcsId;private string prcsName;private string prcsGuid;private string formsTitle;private System.Nullable<int>formsId;private string formsVerifyType;private string formsBeginUser;private string formsRandom;private bool formsAttach;private string approvalField;private string prcsItem;private string autoItem;private string hiddenItem;private string prcsUser;private string prcsDept;private string prcsTo;private int setLeft;private int setTop;private string conditionIn;private string conditionInFormula;private string conditionOut;private string conditionOutFormula;private string conditionDesc;private int comment;private int turnPriv;private int userFilter;private int autoType;private int userLock;private bool topDefault;private string autoUserOp;private string autoUser;private System.Nullable<int>timeOut;private int allowBack;private string attachPriv;public int ProcessId
		{get{return processId;}set{processId=value;}}public int FlowId
		{get{return flowId;}set{flowId=value;}}public int PrcsId
		{get{return prcsId;}set{prcsId=value;}}public string PrcsName
		{get{return prcsName;}set{prcsName=value;}}public string PrcsGuid
		{get{return prcsGuid;}set{prcsGuid=value;}}public string FormsTitle
		{get{return formsTitle;}set{formsTitle=value;}}public System.Nullable<int>FormsId
		{get{return formsId;}set{formsId=value;}}public string FormsVerifyType
		{get{return formsVerifyType;}set{formsVerifyType=value;}}public string FormsBeginUser
		{get{return formsBeginUser;}set{formsBeginUser=value;}}public string FormsRandom
		{get{return formsRandom;}set{formsRandom=value;}}public bool FormsAttach
		{get{return formsAttach;}set{formsAttach=value;}}public string ApprovalField
		{get{return approvalField;}set{approvalField=value;}}public string PrcsItem
		{get{return prcsItem;}set{prcsItem=value;}}public string AutoItem
		{get{return autoItem;}set{autoItem=value;}}public string HiddenItem
		{get{return hiddenItem;}set{hiddenItem=value;}}public string PrcsUser
		{get{return prcsUser;}set{prcsUser=value;}}public string PrcsDept
		{get{return prcsDept;}set{prcsDept=value;}}public string PrcsTo
		{get{return prcsTo;}set{prcsTo=value;}}public int SetLeft
		{get{return setLeft;}set{setLeft=value;}}public int SetTop
		{get{return setTop;}set{setTop=value;}}public string ConditionIn
		{get{return conditionIn;}set{conditionIn=value;}}public string ConditionInFormula
		{get{return conditionInFormula;}set{conditionInFormula=value;}}public string ConditionOut
		{get{return conditionOut;}set{conditionOut=value;}}public string ConditionOutFormula
		{get{return conditionOutFormula;}set{conditionOutFormula=value;}}public string ConditionDesc
		{get{return conditionDesc;}set{conditionDesc=value;}}public int Comment
		{get{return comment;}set{comment=value;}}public int TurnPriv
		{get{return turnPriv;}set{turnPriv=value;}}public int UserFilter
		{get{return userFilter;}set{userFilter=value;}}public int AutoType
		{get{return autoType;}set{autoType=value;}}public int UserLock
		{get{return userLock;}set{userLock=value;}}public bool TopDefault
		{get{return topDefault;}set{topDefault=value;}}public string AutoUserOp
		{get{return autoUserOp;}set{autoUserOp=value;}}public string AutoUser
		{get{return autoUser;}set{autoUser=value;}}public System.Nullable<int>TimeOut
		{get{return timeOut;}set{timeOut=value;}}public int AllowBack
		{get{return allowBack;}set{allowBack=value;}}public string AttachPriv
		{get{return attachPriv;}set{attachPriv=value;}}
			/// <summary>
			/// Leaves every field at its language default: integers at 0, booleans at false, and
			/// strings and the two nullable integers at null. A caller reading PrcsName or FormsId
			/// before assigning them therefore gets null, and SetLeft and SetTop start at 0 and 0.
			/// Since there are no parameters, values are filled in afterwards through object
			/// initializers or one setter call per property.
			/// </summary>
			public FlowProcessData()
			{}}}
